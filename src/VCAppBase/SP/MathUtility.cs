/*
 * Static numeric helpers for the signal-processing code: creating and copying jagged matrices, a
 * dot product over native arrays, min/max scans, the normalised sinc and a Hanning window.
 * GetDetCovInvert uses the Choleski routines. It factors a symmetric positive-definite matrix,
 * then solves one unit-vector system per column, overwriting the matrix with its inverse while
 * multiplying up the determinant.
 */
using System;
using UnityEngine;
using Unity.Collections;
using System.Linq;

namespace Fentevia.VCAppBase.SP
{
    public static class MathUtility
    {
        public const double PI = Math.PI;

        /// <summary>
        /// ２配列の内積
        /// </summary>
        /// <param name="left">左</param>
        /// <param name="right">右</param>
        /// <returns>内積</returns>
        public static double Dot(ref NativeArray<double> left, ref NativeArray<double> right)
        {
            double s = 0.0;
            // The length comes from left, so right must be at least as long.
            for (int i = 0; i < left.Length; i++)
                s += left[i] * right[i];
            return s;
        }

        public static double[][] CreateMat(int row, int col)
        {
            var ret = new double[row][];
            for (uint i = 0; i < row; i++)
            {
                ret[i] = new double[col];
            }
            return ret;
        }

        public static double[][] CopyMat(ref double[][] mat)
        {
            // Every row is assumed to be as long as row 0, and mat must have at least one row.
            var ret = CreateMat(mat.Length, mat[0].Length);
            for (int i = 0; i < mat.Length; i++)
            {
                for (int j = 0; j < mat[0].Length; j++)
                {
                    ret[i][j] = mat[i][j];
                }
            }
            return ret;
        }

        /// <summary>
        /// 行列式と逆行列を求める
        /// </summary>
        /// <param name="mat">行列（入力&amp;出力）使われた時点の結果が出ます</param>
        /// <param name="det">行列式（出力）</param>
        /// <returns></returns>
        public static bool GetDetCovInvert(ref double[][] mat, out double det)
        {
            det = 1.0;
            if (mat.Length != mat[0].Length)
                return false;
            // Decomposition stores the upper factor above the diagonal and mirrors it below, so
            // lMat holds both the lower factor and its transpose.
            var lMat = CreateMat(mat.Length, mat.Length);
            //コレスキー分解
            if (Choleski.Decomposition(ref mat, ref lMat, mat.Length))
            {
                double[] fx = new double[mat.Length];
                double[] bx = new double[mat.Length];
                // For column i, forward substitution solves L·f = e_i and back substitution solves
                // Lᵀ·b = f, so b is column i of the inverse. mat is not read again after the
                // factorisation, so writing the inverse into it in place does not disturb later
                // columns.
                for (int i = 0; i < mat.Length; i++)
                {
                    // The product of the factor's diagonal is the square root of the determinant,
                    // and it is squared after the loop. For example, diagonal entries 2 and 3 give
                    // 6, then det = 36.
                    det *= lMat[i][i];
                    //前進代入
                    Choleski.ForwardSubstitution(ref lMat, ref fx, mat.Length, i);
                    //後退代入
                    Choleski.BackSubstitution(ref lMat, ref fx, ref bx, mat.Length, i);
                    // Back substitution fills only entries i and above. The entries below i in
                    // this column were already written, by symmetry, while earlier columns were
                    // processed.
                    mat[i][i] = bx[i];
                    for (int j = i + 1; j < mat.Length; j++)
                    {
                        mat[i][j] = bx[j];
                        mat[j][i] = bx[j];
                    }
                }
                det *= det;
                return true;
            }
            else
            {
                return false;
            }
        }

        public static void MinMax(Vector[] mat, out double min, out double max)
        {
            // Both bounds start at zero, so the result always includes zero; for example, values
            // all between 2 and 5 give min 0 and max 5.
            max = min = 0;
            for (int i = 0; i < mat.Length; i++)
            {
                var tmp = mat[i].Max();
                if (max < tmp)
                    max = tmp;
                tmp = mat[i].Min();
                if (min > tmp)
                    min = tmp;
            }
        }

        public static void MinMax(ref double[][][] mat, out double min, out double max)
        {
            // Starts at zero like the overload above; every innermost array must be non-empty,
            // because Max and Min throw on an empty sequence.
            max = min = 0;
            for (int i = 0; i < mat.Length; i++)
            {
                for (int j = 0; j < mat[i].Length; j++)
                {
                    var tmp = mat[i][j].Max();
                    if (max < tmp)
                        max = tmp;
                    tmp = mat[i][j].Min();
                    if (min > tmp)
                        min = tmp;
                }
            }
        }

        /// <summary>
        /// S関数(-∞,∞)
        /// </summary>
        /// <param name="x">入力値</param>
        /// <returns>sinc(x)=sin(pi*x)/(pi*x) if x!=0, sinc(x) = 1 if x==0  </returns>
        public static double Sinc(double x)
        {
            if (x == 0)     // avoiding 0 divide
                return 1.0;
            else
            {
                // Normalised sinc: its zeros fall at every non-zero integer.
                double v = PI * x;
                return Math.Sin(v) / v;
            }
        }

        /// <summary>
        /// ハニング窓を作成する
        /// </summary>
        /// <param name="length">ハニング窓の長さ</param>
        /// <returns>ハニング窓</returns>
        public static double[] createHanningWindow(int length)
        {
            var ret = new double[length];
            // The spacing uses length + 1 and the index is shifted by one, so neither end of the
            // window is zero; for example, length 3 gives 0.5, 1, 0.5.
            double v = (2 * PI) / (length + 1);
            for (int i = 0; i < length; i++)
                ret[i] = 0.5 - 0.5 * Math.Cos(v * (i + 1));
            return ret;
        }
    }
}
