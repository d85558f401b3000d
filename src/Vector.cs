/*
 * Fixed-length vector of doubles. It offers copy constructors, indexed access, element-wise add,
 * subtract and multiply, a dot product through the * operator, and Max and Min. Binary operations
 * size their result and loop by the length of the left operand or this vector, so the other
 * operand must be at least that long. Copies and ToArray make new arrays, so changing them does
 * not change the source.
 */
using System.Linq;
using UnityEngine;

namespace Fentevia
{
    public class Vector
    {
        public int Length { get; }
        double[] m_data;

        public Vector(int length)
        {
            this.m_data = new double[length];
            Length = length;
        }

        public Vector(Vector org)
        {
            this.m_data = new double[org.Length];
            Length = m_data.Length;
            for (int i = 0; i < Length; ++i)
            {
                this.m_data[i] = org[i];
            }
        }

        /// <summary>
        /// Copies org[offset] through org[offset + length - 1]. For example, offset 2 and length 3
        /// take org[2], org[3] and org[4].
        /// </summary>
        public Vector(double[] org, int offset, int length)
        {
            this.m_data = new double[length];
            Length = m_data.Length;
            for (int i = 0; i < Length; i++)
            {
                m_data[i] = org[offset + i];
            }
        }

        /// <summary>
        /// Leaves m_data null and Length at 0.
        /// </summary>
        Vector() { }


        #region arrayOperator
        /// Get or set the i-th item value.
        public double this[int i]
        {
            // There is no bounds check of its own; an index outside 0..Length-1 throws from the
            // array.
            get { return m_data[i]; }
            set { m_data[i] = value; }
        }
        #endregion

        #region Methods
        public Vector Copy()
        {
            return new Vector(this);
        }

        public double[] ToArray()
        {
            // LINQ ToArray returns a new array, so callers cannot change the vector through it.
            return m_data.ToArray();
        }

        #endregion

        #region Operator Overloads

        public static Vector operator +(Vector left, Vector right)
        {
            Vector result = new Vector(left.Length);
            for (int i = 0; i < left.Length; ++i)
                result[i] = left[i] + right[i];

            return result;
        }


        public static Vector operator -(Vector left, Vector right)
        {
            Vector result = new Vector(left.Length);
            for (int i = 0; i < left.Length; ++i)
                result[i] = left[i] - right[i];

            return result;
        }

        /// <summary>
        /// Dot product, returning a scalar: (1,2,3)*(4,5,6) = 4+10+18 = 32.
        /// </summary>
        public static double operator *(Vector left, Vector right)
        {
            double result = 0.0;
            for (int i = 0; i < left.Length; ++i)
                result += left[i] * right[i];

            return result;
        }

        public double Max()
        {
            // LINQ Max and Min throw InvalidOperationException on an empty array, so they throw
            // for a zero-length vector.
            return m_data.Max();
        }

        public double Min()
        {
            return m_data.Min();
        }

        /// <summary>
        /// Element-wise product, unlike the * operator: (1,2,3).multiply((4,5,6)) = (4,10,18).
        /// </summary>
        public Vector multiply(Vector vec)
        {
            var v = new Vector(Length);
            for (int i = 0; i < Length; ++i)
            {
                v[i] = m_data[i] * vec[i];
            }
            return v;
        }
        #endregion
    }
}
