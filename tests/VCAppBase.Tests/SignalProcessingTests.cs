/*
 * Unit tests that need no scene. They filter a sine through Lowpass, run a KissFFT forward and
 * back, invert a full and a diagonal CovarianceMatrix, take MathUtility.MinMax of a ragged array
 * and do Vector arithmetic on offset views.
 */
using System;
using System.Linq;
using Fentevia;
using Fentevia.VCAppBase.SP;
using Fentevia.VCAppBase.SP.KissFFT;
using Xunit;

namespace VCAppBase.Tests
{
    public class SignalProcessingTests
    {
        [Fact]
        public void LowpassPassesBelowItsCutoffAndStopsAbove()
        {
            // Feeds 2400 samples, 0.1 s at 24000 Hz, through one filter in blocks of 240 that are
            // filtered in place. It returns the RMS of the last block over the sine's RMS of √0.5,
            // so the earlier blocks let the filter settle.
            double Gain(double frequency)
            {
                var lowpass = new Lowpass(12000, 4000, 1000, 240);
                float[] sine = Enumerable.Range(0, 2400).Select(i => (float)Math.Sin(2 * Math.PI * frequency * i / 24000)).ToArray();
                float[] block = null;
                for (int i = 0; i < sine.Length; i += 240)
                {
                    block = sine[i..(i + 240)];
                    lowpass.FilterProcess(block);
                }
                return Math.Sqrt(block.Average(x => x * x)) / Math.Sqrt(0.5);
            }

            Assert.InRange(Gain(1000), 0.95, 1.05);
            Assert.InRange(Gain(8000), 0, 0.05);
        }

        [Fact]
        public void FftOfACosineHasItsTwoBinsAndTheInverseGivesItBack()
        {
            const int L = 16;
            // Three cycles over 16 points put magnitude L/2 = 8 in bins 3 and 13 and zero
            // elsewhere. The forward transform is therefore unscaled, and the inverse must divide
            // by L to give the input back.
            Complex[] input = Enumerable.Range(0, L).Select(n => new Complex { Real = Math.Cos(2 * Math.PI * 3 * n / L) }).ToArray();
            Complex[] spectrum = Enumerable.Range(0, L).Select(_ => new Complex()).ToArray();
            Complex[] back = Enumerable.Range(0, L).Select(_ => new Complex()).ToArray();

            new KissFFT(L, false).Run(input, spectrum);
            new KissFFT(L, true).Run(spectrum, back);

            for (int k = 0; k < L; k++)
            {
                Assert.Equal(k == 3 || k == L - 3 ? L / 2 : 0, spectrum[k].GetAbs(), 9);
                Assert.Equal(input[k].Real, back[k].Real, 9);
                Assert.Equal(0, back[k].Imag, 9);
            }
        }

        [Fact]
        public void CovarianceMatrixInverseAndLogDeterminant()
        {
            // Row-major symmetric 3 by 3 data from offset 0. Times its inverse it must give the
            // identity to nine places, the log-determinant is ln 11.6, and the source matrix is
            // left unchanged.
            var full = new CovarianceMatrix(new[] { 4, 2, 0.6, 2, 2, 0.4, 0.6, 0.4, 3 }, 0, 3);
            CovarianceMatrix inverse = full.Inverse(out double logDet);
            CovarianceMatrix identity = full * inverse;
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++) Assert.Equal(i == j ? 1 : 0, identity[i, j], 9);
            }
            // det = 4(6 - 0.16) - 2(6 - 0.24) + 0.6(0.8 - 1.2)
            Assert.Equal(Math.Log(23.36 - 11.52 - 0.24), logDet, 9);
            Assert.Equal(4, full[0, 0]);

            // The flag makes the two values the diagonal, so the inverse is 1/2 and 1/5 and the
            // log-determinant is ln(2·5).
            var diagonal = new CovarianceMatrix(new double[] { 2, 5 }, 0, 2, true);
            Assert.Equal(new[] { 0.5, 0.2 }, diagonal.Inverse(out double diagonalLogDet).ToArray());
            Assert.Equal(Math.Log(10), diagonalLogDet, 9);
        }

        [Fact]
        public void MinMaxOfAJaggedArrayReadsEveryInnerArray()
        {
            // The inner arrays differ in length, and the minimum and maximum both sit in the
            // longest one.
            double[][][] mat = { new[] { new[] { 1.0 }, new[] { 2.0 }, new[] { -7.0, 9.0 } } };
            MathUtility.MinMax(ref mat, out double min, out double max);
            Assert.Equal((-7.0, 9.0), (min, max));
        }

        [Fact]
        public void VectorsAddSubtractDotAndMultiplyElementwise()
        {
            // b views 3 and 4 from offset 1, so the dot product is 1·3 + 2·4 = 11. Copy is
            // independent of the original.
            var a = new Vector(new double[] { 1, 2 }, 0, 2);
            var b = new Vector(new double[] { 9, 3, 4 }, 1, 2);

            Assert.Equal(11, a * b);
            Assert.Equal(new double[] { 4, 6 }, (a + b).ToArray());
            Assert.Equal(new double[] { -2, -2 }, (a - b).ToArray());
            Assert.Equal(new double[] { 3, 8 }, a.multiply(b).ToArray());
            Vector copy = a.Copy();
            copy[0] = 7;
            Assert.Equal(1, a[0]);
            Assert.Equal(7, copy.Max());
        }
    }
}
