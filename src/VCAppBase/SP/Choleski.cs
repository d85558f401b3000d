using System;

namespace Fentevia.VCAppBase.SP
{
    /// <summary>
    /// コレスキー分解クラス
    /// </summary>
    public class Choleski
    {
        /// <summary>
        /// 正定値対称行列(dimX*dim)のコレスキー分解
        /// Cp＝LpTLp　Lp：下三角,対称
        /// |⊿0|a01...|
        /// |04|⊿1...|
        /// |...|...|..|
        /// Lmat[i][j]:i≠j　{0:i＞j, a:i＜j}<-元配列
        /// Lmat[i][j]:i＝j  {a:i＞j, 0:i＜j}<-行列式に使われる配列
        /// Lmat[0][0]=sqrt(mat[0][0])
        /// Lmat[0][i]=mat[0][i]/Lmat[0][0] : i≠0
        /// Lmat[i][0]=Lmat[0][i] : i≠0
        /// Lmat[i][i]=sqrt(mat[i][i] - SUM[j=0-i-1]Lmat[j][i]^2)
        /// Lmat 1<i : Lmat[i][j]=[mat[i][j]-SUM[k=0-j-1]Lmat[k][i]*Lmat[k][j]]/Lmat[j][j] : i<j
        /// Lmat 1<i : Lmat[j][i]=Lmat[i][j] : i<j
        /// </summary>
        /// <param name="mat">正定値（半）対象フルバンド行列（入力）</param>
        /// <param name="Lmat">下三角行列（出力＆作業領域）</param>
        /// <param name="dim">配列の次元数</param>
        /// <returns>正定値行列のコレスキー分解の結果判定は成功=true:エラー=false</returns>
        public static bool Decomposition(ref double[][] mat, ref double[][] Lmat, int dim)
        {
            // Only a negative pivot is rejected; a zero pivot passes and later divisions by it
            // give infinities or NaN.
            if (mat[0][0] < 0)
                return false;
            Lmat[0][0] = Math.Sqrt(mat[0][0]);
            for (int i = 1; i < dim; i++)
            {
                // First row of the factor is the first row of mat scaled by the root pivot,
                // mirrored into column 0.
                Lmat[0][i] = mat[0][i] / Lmat[0][0];
                Lmat[i][0] = Lmat[0][i];
            }
            // Row i must be finished before row i+1, because each diagonal uses every earlier
            // row's entries in column i.
            for (int i = 1; i < dim; ++i)
            {
                Lmat[i][i] = mat[i][i];
                for (int j = i - 1; j >= 0; --j)
                {
                    Lmat[i][i] -= Lmat[j][i] * Lmat[j][i];
                }
                // A negative remainder means mat is not positive definite, so the factorisation
                // stops and reports failure.
                if (Lmat[i][i] < 0)
                    return false;
                Lmat[i][i] = Math.Sqrt(Lmat[i][i]);
                for (int j = i + 1; j < dim; ++j)
                {
                    Lmat[i][j] = mat[i][j];
                    for (int k = i - 1; k >= 0; --k)
                    {
                        Lmat[i][j] -= Lmat[k][i] * Lmat[k][j];
                    }
                    Lmat[i][j] /= Lmat[i][i];
                    // The factor is kept mirrored, so Lmat[j][i] equals Lmat[i][j] and the
                    // substitutions can read either half.
                    Lmat[j][i] = Lmat[i][j];
                }
            }
            return true;
        }

        /// <summary>
        /// 正定値対称行列のコレスキー分解を用いた逆行列計算（逆方向代入）
        /// 正定値対称行列Lmatが与えられたときの、Lmatx=fxの逆方向代入の実行
        /// |L00 0...|    |0|     |0|
        /// |L10 L11 |    |...|←  |0|
        /// |L20 L21 |    |0|         |0|
        /// |...      |    |1|j行   |fx[0]|
        /// |Ln0 Ln1 |    |0|      |fx[1]|
        /// |...      |    |...|    |...|
        /// |Ln0 Ln1 |    |0|      |fx[n-2]|
        /// //L00*fx[0]=fx[i](1)
        /// //L10*fx[0]+L11*fx[1]=0
        /// //...
        /// //Lk0*fx[0]+Lk1*fx[1]...Lkk*fx[k]=0
        /// //...
        /// //L00*fx[0]+L10*fx[1]...Ln*fx[n]=0
        /// </summary>
        /// <param name="Lmat">正定値対称行列の分解後の行列（入力）</param>
        /// <param name="fx">正定値対象行列Lmatの値（出力）を配列化したもの</param>
        /// <param name="dim">配列の次元数</param>
        /// <param name="didx">逆行列の正定値＝１の部分の配列のindex</param>
        public static void ForwardSubstitution(ref double[][] Lmat, ref double[] fx, int dim, int didx)
        {
            // Entries before didx are zero because the right-hand side is the unit vector at didx.
            for (uint i = 0; i < didx; ++i)
                fx[i] = 0;
            fx[didx] = 1.0 / Lmat[didx][didx];
            for (int i = didx + 1; i < dim; ++i)
            {
                double s = 0.0;
                for (int j = didx; j < i; ++j)
                    s += Lmat[i][j] * fx[j];
                // Solves row i for fx[i], using only the entries from didx up to i-1.
                fx[i] = -s / Lmat[i][i];
            }
        }

        /// <summary>
        /// 正定値対称行列のコレスキー分解を用いた逆行列計算（ 後退代入）
        /// 正定値対称行列Lmat[dim][dim]、初期状態fx[dim]が与えられたときに
        /// Lmat^T*bx=fxの後退代入（係数が[n -  n-1の順)を実行
        /// ..........jrow
        /// |L00 0...|    |0|    |0|
        /// |L10 L11 |    |...| ← |0|
        /// |L20 L21 |    |0|      |0|
        /// |...      |    |1|      |fx[0]|
        /// |Ln0 Ln1 |    |0|      |fx[1]|
        /// |...      |    |...|    |...|
        /// |Ln0 Ln1 |    |0|      |fx[n-2]|
        /// |Ln0 Ln1 |    |0|      |fx[n-1]|
        /// //Lnn*bx[n]=fx[n](1)
        /// //...
        /// //Ln0*bx[0]+Ln1*bx[1]+ ... +Lnn-1*bx[n-1]+Lnn*bx[n]=0(n;dim-1)
        /// //...
        /// //L00*bx[0]+L10*bx[1]+ ... +Ln0*bx[n]=0(n;dim-1)
        /// </summary>
        /// <param name="Lmat">正定値対象行列の分解後の行列（入力）</param>
        /// <param name="fx">正定値対象行列Lmatの前進代入（入力）</param>
        /// <param name="bx">逆ベクトル（出力）</param>
        /// <param name="dim">配列の次元数</param>
        /// <param name="didx">逆行列の正定値＝１の部分の配列のindex</param>
        public static void BackSubstitution(ref double[][] Lmat, ref double[] fx, ref double[] bx, int dim, int didx)
        {
            // Starts from the last row and walks back only to didx; entries of bx below didx are
            // left untouched.
            bx[dim - 1] = fx[dim - 1] / Lmat[dim - 1][dim - 1];
            for (int i = dim - 2; i >= didx; --i)
            {
                double s = 0.0;
                for (int j = dim - 1; j > i; j--)
                    s += Lmat[i][j] * bx[j];
                // Example: with dim 2 and didx 1, bx[1] is fx[1] divided by Lmat[1][1], and the
                // loop body does not run.
                bx[i] = (fx[i] - s) / Lmat[i][i];
            }
        }
    }
}
