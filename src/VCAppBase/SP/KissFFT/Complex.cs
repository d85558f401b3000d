/*
 * A mutable complex number used by the FFT-based filter design. It can turn itself into its
 * magnitude or its exponential, and the static add, subtract and multiply methods write into a
 * result object the caller supplies. The array helpers apply these per element or copy out the
 * real or imaginary parts into new arrays.
 */
namespace Fentevia.VCAppBase.SP.KissFFT
{
    public class Complex
    {
        public double Real { get; set; }
        public double Imag { get; set; }
        public Complex() { }
        /// <summary>
        /// Builds the unit-magnitude value cos(phase) + i·sin(phase); for example, phase π/2 gives
        /// 0 + 1i.
        /// </summary>
        public Complex(double phase)
        {
            Real = System.Math.Cos(phase);
            Imag = System.Math.Sin(phase);
        }

        public Complex(Complex x)
        {
            Real = x.Real;
            Imag = x.Imag;

        }

        /// <summary>
        /// Replaces the value with its magnitude, leaving a real number; for example, 3 + 4i
        /// becomes 5 + 0i.
        /// </summary>
        public void DoAbs()
        {
            Real = System.Math.Sqrt( Real*Real+Imag*Imag);
            Imag = 0;
        }

        public double GetAbs()
        {
            return System.Math.Sqrt(Real * Real + Imag * Imag);
        }

        public void DoExp()
        {
            // Real is saved first because it is overwritten before Imag is computed; the formula
            // is exp(a + ib) = e^a(cos b + i sin b).
            var r = Real;
            Real = System.Math.Exp(Real) * System.Math.Cos(Imag);
            Imag = System.Math.Exp(r) * System.Math.Sin(Imag);
        }

        public static void Mul(Complex res, Complex left, Complex right)
        {
            // Both parts are computed into locals before res is written, so res may be the same
            // object as left or right; Sub and Add work the same way.
            double r = left.Real * right.Real - left.Imag * right.Imag;
            double i = left.Real * right.Imag + left.Imag * right.Real;
            res.Real = r;
            res.Imag = i;
        }

        public static void Mul(Complex res, Complex left, double right)
        {
            res.Real = left.Real * right;
            res.Imag = left.Imag * right;
        }

        public static void Sub(Complex res, Complex left, Complex right)
        {
            double r = left.Real - right.Real;
            double i = left.Imag - right.Imag;
            res.Real = r;
            res.Imag = i;
        }

        public static void Add(Complex res, Complex left, Complex right)
        {
            double r = left.Real + right.Real;
            double i = left.Imag + right.Imag;
            res.Real = r;
            res.Imag = i;
        }

        /// <summary>
        /// Returns a new array; the Complex objects themselves are not changed.
        /// </summary>
        public static double[] GetReal(Complex[] data)
        {
            double[] ret = new double[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                ret[i] = data[i].Real;
            }
            return ret;
        }

        public static double[] GetImag(Complex[] data)
        {
            double[] ret = new double[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                ret[i] = data[i].Imag;
            }
            return ret;
        }

        public static void DoAbs(Complex[] data)
        {
            for (int i = 0; i < data.Length; i++)
            {
                data[i].DoAbs();
            }
        }

        public static void DoExp(Complex[] data)
        {
            for (int i = 0; i < data.Length; i++)
            {
                data[i].DoExp();
            }
        }

        public static void ClearImag(Complex[] data)
        {
            for (int i = 0; i < data.Length; i++)
            {
                data[i].Imag = 0;
            }
        }
    }
}
