/*
 * Holds a square matrix of doubles in a jagged array. The array is either full (dim×dim) or
 * diagonal, in which case only the diagonal is kept as a dim×1 column, and IsDiagonal tells which
 * layout is in use. The constructors create an empty matrix, copy another instance or read a flat
 * row-major array, and ToArray writes the values back in that same order. The arithmetic operators
 * and Transpose check the layout flag and use cheaper loops for diagonal operands. Inverse handles
 * full matrices through MathUtility.GetDetCovInvert and also returns the log determinant.
 */
using UnityEngine;
using System.Linq;
using System;

namespace Fentevia.VCAppBase.SP
{
    public class CovarianceMatrix
    {
        /// <summary>
        /// One array per row; in the diagonal layout each row holds a single element, the diagonal
        /// entry.
        /// </summary>
        protected double[][] m_data;
        public bool IsDiagonal { get; protected set; }
        public int Row { get; protected set; }
        public int Col { get; protected set; }

        /// <summary>
        /// 対象行列作成
        /// </summary>
        /// <param name="dim"></param>
        /// <param name="isDiagonal"></param>
        public CovarianceMatrix(int dim, bool isDiagonal = false)
        {
            // A diagonal matrix stores dim rows of one column, so its entries are read as [i][0].
            if (isDiagonal)
            {
                m_data = MathUtility.CreateMat(dim, 1);
                Row = dim;
                Col = 1;
            }
            else
            {
                m_data = MathUtility.CreateMat(dim, dim);
                Row = dim;
                Col = dim;
            }
            IsDiagonal = isDiagonal;
        }

        public CovarianceMatrix(CovarianceMatrix org)
        {
            m_data = MathUtility.CreateMat(org.Row, org.Col);
            Row = org.Row;
            Col = org.Col;
            IsDiagonal = org.IsDiagonal;
            for (int i = 0; i < Row; i++)
            {
                for (int j = 0; j < Col; j++)
                {
                    this[i][j] = org[i][j];
                }
            }
        }

        /// <summary>
        /// Copies Row*Col values row by row, starting at offset. For example, a full matrix with
        /// dim 2 and offset 3 reads org[3], org[4] into row 0 and org[5], org[6] into row 1, while
        /// a diagonal one reads only org[3] and org[4]. The array must hold at least offset +
        /// Row*Col values.
        /// </summary>
        public CovarianceMatrix(double[] org,int offset, int dim, bool isDiagonall = false)
        {
            int tmp = isDiagonall ? 1 : dim;
            m_data = MathUtility.CreateMat(dim, tmp);
            Row = dim;
            Col = tmp;
            IsDiagonal = isDiagonall;
            for (int row = 0; row < Row; row++)
            {
                for (int col = 0; col < Col; col++)
                {
                    this[row][col] = org[row * Col + col + offset];
                }
            }
        }

        /// <summary>
        /// Returns the stored row array itself, so writing through it changes this matrix; the
        /// operators and Inverse fill their results this way.
        /// </summary>
        public double[] this[int i]
        {
            get { return m_data[i]; }
        }

        public double this[int i, int j]
        {
            get
            {
                return m_data[i][j];
            }
        }

        /// <summary>
        /// Copies the argument, not this instance.
        /// </summary>
        public CovarianceMatrix Copy(CovarianceMatrix org)
        {
            return new CovarianceMatrix(org);
        }

        public double[] ToArray()
        {
            double[] ret = new double[Col * Row];
            int idx = 0;
            for (int row = 0; row < Row; row++)
            {
                for (int col = 0; col < Col; col++)
                {
                    ret[idx++] = m_data[row][col];
                }
            }
            return ret;
        }

        /// <summary>
        /// Scans stored values only, so for a diagonal matrix the implied off-diagonal zeros are
        /// not counted.
        /// </summary>
        public double Max()
        {
            return m_data.Select(x => x.Max()).Max();
        }

        public double Min()
        {
            return m_data.Select(x => x.Min()).Min();
        }

        /// <summary>
        /// 逆行列を計算する(コレスキー分解使用)
        /// </summary>
        /// <param name="logDet">行列式のログ</param>
        /// <returns>逆行列</returns>
        public CovarianceMatrix Inverse(out double logDet)
        {
            // Works on a copy, so this matrix is left unchanged.
            var ret = new CovarianceMatrix(this);
            logDet = 0.0;
            if (IsDiagonal)
            {
                for (int row = 0; row < ret.Row; row++)
                {
                    // logDet is a running sum of the logs of the diagonal entries, and the test
                    // below checks that running sum, not the single entry.
                    logDet += Math.Log(ret[row][0]);
                    if (logDet > -1e38)
                    {
                        ret[row][0] = 1.0 / ret[row][0];
                    }
                    else
                    {
                        ret[row][0] = 1e20;
                    }
                }
            }
            else
            {
                // GetDetCovInvert overwrites ret.m_data with the inverse and outputs the plain
                // determinant, which the next line turns into its log.
                MathUtility.GetDetCovInvert(ref ret.m_data, out logDet);
                logDet = Math.Log(logDet);
            }
            return ret;
        }

        public CovarianceMatrix Transpose()
        {
            // The result keeps the same dimension and layout; a diagonal matrix is its own
            // transpose, so its column is copied as it is.
            var ret = new CovarianceMatrix(Row, IsDiagonal);
            if (IsDiagonal)
            {
                for (int row = 0; row < ret.Row; row++)
                {
                    ret[row][0] = this[row][0];
                }
            }
            else
            {
                for (int row = 0; row < ret.Row; row++)
                {
                    for (int col = 0; col < ret.Col; col++)
                    {
                        ret[col][row] = this[row][col];
                    }
                }
            }
            return ret;
        }

        public static CovarianceMatrix operator +(CovarianceMatrix left, CovarianceMatrix right)
        {
            // The result takes left's dimension and layout and the loop runs over its Col, so
            // right must have at least that shape; the same holds for subtraction.
            CovarianceMatrix res = new CovarianceMatrix(left.Row, left.IsDiagonal);
            for (int row = 0; row < res.Row; row++)
            {
                for (int col = 0; col < res.Col; col++)
                {
                    res[row][col] = left[row][col] + right[row][col];
                }
            }
            return res;
        }

        public static CovarianceMatrix operator -(CovarianceMatrix left, CovarianceMatrix right)
        {
            CovarianceMatrix res = new CovarianceMatrix(left.Row, left.IsDiagonal);
            for (int row = 0; row < res.Row; row++)
            {
                for (int col = 0; col < res.Col; col++)
                {
                    res[row][col] = left[row][col] - right[row][col];
                }
            }
            return res;
        }

        public static CovarianceMatrix operator *(CovarianceMatrix left, CovarianceMatrix right)
        {
            // The result is diagonal only when both operands are; a diagonal times a full matrix
            // gives a full matrix.
            CovarianceMatrix res = new CovarianceMatrix(left.Row, left.IsDiagonal && right.IsDiagonal);
            if (left.IsDiagonal && right.IsDiagonal)
            {
                for (int i = 0; i < left.Row; i++)
                {
                    res[i][0] = left[i][0] * right[i][0];
                }
            }
            else if (left.IsDiagonal)
            {
                // A diagonal left operand scales each row of right by left's entry for that row.
                for (int row = 0; row < res.Row; row++)
                {
                    for (int col = 0; col < res.Col; col++)
                    {
                        res[row][col] = left[row][0] * right[row][col];
                    }
                }
            }
            else if (right.IsDiagonal)
            {
                // A diagonal right operand scales each column of left by right's entry for that
                // column.
                for (int row = 0; row < res.Row; row++)
                {
                    for (int col = 0; col < res.Col; col++)
                    {
                        res[row][col] = left[row][col] * right[col][0];
                    }
                }
            }
            else
            {
                // General case: each entry is the dot product of a row of left with a column of
                // right.
                for (int row = 0; row < res.Row; row++)
                {
                    for (int col = 0; col < res.Col; col++)
                    {
                        res[row][col] = 0;
                        for (int i = 0; i < left.Col; i++)
                        {
                            res[row][col] += left[row][i] * right[i][col];
                        }
                    }
                }
            }
            return res;
        }

        public static Vector operator *(CovarianceMatrix left, Vector right)
        {
            // In the diagonal case entries are multiplied one by one; otherwise each result entry
            // is the dot product of a row of left with right.
            Vector res = new Vector(left.Row);
            if (left.IsDiagonal)
            {
                for (int i = 0; i < left.Row; i++)
                {
                    res[i] = left[i][0] * right[i];
                }
            }
            else
            {
                for (int i = 0; i < left.Row; i++)
                {
                    res[i] = 0;
                    for (int j = 0; j < left.Col; j++)
                    {
                        res[i] += left[i][j] * right[j];
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Row vector times matrix: result entry i is the sum of left[j] times row j, column i of
        /// right, which equals right's transpose times left.
        /// </summary>
        public static Vector operator *(Vector left, CovarianceMatrix right)
        {
            Vector res = new Vector(right.Row);
            if (right.IsDiagonal)
            {
                for (int i = 0; i < right.Row; i++)
                {
                    res[i] = left[i] * right[i][0];
                }
            }
            else
            {
                // For a full square matrix Col equals Row, so the result length Row matches this
                // loop bound.
                for (int i = 0; i < right.Col; i++)
                {
                    res[i] = 0;
                    for (int j = 0; j < right.Row; j++)
                    {
                        res[i] += left[j] * right[j][i];
                    }
                }
            }
            return res;
        }
    }
}
