/*
 * Mixed-radix FFT of a fixed length. The constructor builds a table of twiddle angles and splits
 * Length into radix stages. Run stores the input and output arrays, and work recursively reorders
 * the input into the output, then combines each stage in place with a radix-2, 3, 4 or 5 butterfly
 * or a generic one. The inverse uses angles of the opposite sign and is scaled by 1/Length, so a
 * forward then an inverse transform gives back the input.
 */
using System;
using System.Threading.Tasks;

namespace Fentevia.VCAppBase.SP.KissFFT
{

    /// <summary>
    /// Actual FFT class. Supports non-in-place FFT only. Won't change inData.
    /// </summary>
    public class KissFFT
    {
        public int Length { get; private set; }

        public bool Inverse { get; private set; }

        /// <summary>
        /// たぶん原変数名は，rotate angles tableからとったst～。
        /// </summary>
        private Complex[] _twiddles;

        private Complex[] _in;

        /// <summary>
        /// Output array of the current Run; the butterflies read and write it in place.
        /// </summary>
        private Complex[] _out;

        private const int _maxFactors = 32;
        /// <summary>
        /// Holds (radix, remaining length) pairs produced by factor, up to 32 pairs.
        /// </summary>
        private int[] _factors = new int[_maxFactors * 2];
        
        private ParallelOptions _option;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="length">FFT length</param>
        /// <param name="inverse">Inverse?</param>
        public KissFFT(int length, bool inverse)
        {
            Length = length;
            Inverse = inverse;
            
            _twiddles = new Complex[length];
            for (int i = 0; i < Length; i++)
            {
                // The angle for entry i is -2π·i/Length forward and +2π·i/Length inverse; for
                // Length 8, entry 2 gives -π/2.
                double angle = Math.PI * i / Length;
                angle *= Inverse ? 2 : -2;

                _twiddles[i] = new Complex(angle);
            }

            factor(Length, _factors);

            _option = new ParallelOptions();
            _option.MaxDegreeOfParallelism = Environment.ProcessorCount;
        }

        /// <summary>
        /// Run fft calculation
        /// </summary>
        /// <param name="inData"></param>
        /// <param name="outData"></param>
        /// <remarks>注意：入力をそのまま出力で上書きすることはできない点に注意！！</remarks>
        public void Run(Complex[] inData, Complex[] outData)
        {
            _in = inData;
            _out = outData;
            
            // Begins at the first factor pair with stride 1 over the whole input.
            work(0, 0, 1, 1, 0);

            if (Inverse)
            {
                for (int i = 0; i < Length; i++)
                {
                    // Scaling only the inverse makes a forward-inverse pair return the original
                    // values.
                    outData[i].Real /= Length;
                    outData[i].Imag /= Length;
                }
            }
        }

        private void work(int inOffset, int outOffset, int fstride, int in_stride, int factorOffset)
        {
            // At every level fstride·p·m equals Length, so the twiddle at index fstride·m is the
            // p-th root of unity that the butterflies use.
            int p = _factors[factorOffset++];       /* the radix  */
            int m = _factors[factorOffset++];       /* stage's fft length/p */
            int outStart = outOffset;
            int outEnd = outOffset + p * m;

            if (m == 1)
            {
                // Leaf stage: copies p inputs spaced fstride·in_stride apart into consecutive
                // outputs, which is the decimation-in-time reordering.
                while (outOffset < outEnd)
                {
                    _out[outOffset++] = new Complex(_in[inOffset]);
                    inOffset += fstride * in_stride;
                }
            }
            else
            {
                // Runs p sub-transforms of length m. Each starts one input step further on and
                // writes its m results to the next output block.
                while (outOffset < outEnd)
                {
                    work(inOffset, outOffset, fstride * p, in_stride, factorOffset);
                    inOffset += fstride * in_stride;
                    outOffset += m;
                }
            }
            // Once the sub-results are in place, the butterfly for this radix combines the p
            // blocks of m.
            outOffset = outStart;

            switch (p)
            {
                case 2: bfly2(outOffset, fstride, m); break;
                case 3: bfly3(outOffset, fstride, m); break;
                case 4: bfly4(outOffset, fstride, m); break;
                case 5: bfly5(outOffset, fstride, m); break;
                default: bflyGeneric(outOffset, fstride, m, p); break;
            }
        }

        void bfly2(int idx, int fstride, int m)
        {
            Complex t = new Complex();

            int fo1 = idx;
            int fo2 = idx + m;    //twiddle is fstride
            int twOf = 0;

            for (; m != 0; --m)
            {
                // t is the second value times its twiddle. The difference is written before the
                // sum so both use the unchanged first value.
                Complex.Mul(t, _out[fo2], _twiddles[twOf]);
                twOf += fstride;
                Complex.Sub(_out[fo2], _out[fo1], t);
                Complex.Add(_out[fo1], _out[fo1], t);
                fo2++; fo1++;
            }

        }

        void bfly3(int idx, int fstride, int m)
        {
            int k = m;
            int m2, ia;
            Complex epi3;
            Complex[] scratch = new Complex[5];
            for (int i = 0; i < 5; i++) scratch[i] = new Complex();
            
            // Because fstride·m·3 = Length, this is the twiddle one third of the way round; its
            // imaginary part scales the difference term.
            epi3 = _twiddles[fstride * m];
            m2 = 2 * m;
            ia = 0;
            while (k-- != 0)
            {

                int outIndex1 = idx + m;
                int outIndex2 = idx + m2;
                // scratch = Fout[] * twiddle[]
                Complex.Mul(scratch[1], _out[outIndex1], _twiddles[ia]);
                Complex.Mul(scratch[2], _out[outIndex2], _twiddles[2 * ia]);

                // scratch[3] = scratch[1] + scratch[2]
                Complex.Add(scratch[3], scratch[1], scratch[2]);
                Complex.Sub(scratch[0], scratch[1], scratch[2]);
                ia += fstride;
                // out1 is first set to x0 minus half the twiddled sum. out2 is built from that
                // value before out1 gets its own correction.
                _out[outIndex1].Real = _out[idx].Real - scratch[3].Real * 0.5f;
                _out[outIndex1].Imag = _out[idx].Imag - scratch[3].Imag * 0.5f;
                Complex.Mul(scratch[0], scratch[0], epi3.Imag);
                Complex.Add(_out[idx], _out[idx], scratch[3]);
                _out[outIndex2].Real = _out[outIndex1].Real + scratch[0].Imag;
                _out[outIndex2].Imag = _out[outIndex1].Imag - scratch[0].Real;
                _out[outIndex1].Real -= scratch[0].Imag;
                _out[outIndex1].Imag += scratch[0].Real;
                ++idx;
            }
        }

        void bfly4(int idx, int fstride, int m)
        {

            int k = m;
            int m2 = 2 * m;
            int m3 = 3 * m;

            int tw1 = 0;
            int tw2 = 0;
            int tw3 = 0;
            Complex[] scratch = new Complex[6];
            for (int i = 0; i < 6; i++) scratch[i] = new Complex();

            // tw1, tw2 and tw3 step by fstride, 2·fstride and 3·fstride for each k, giving twiddle
            // powers 1, 2 and 3 of each index.
            while (k-- > 0)
            {
                Complex.Mul(scratch[0], _out[idx + m], _twiddles[tw1]);
                Complex.Mul(scratch[1], _out[idx + m2], _twiddles[tw2]);
                Complex.Mul(scratch[2], _out[idx + m3], _twiddles[tw3]);

                // scratch[5] = x0 - x2' is taken before x0 is overwritten with x0 + x2'.
                Complex.Sub(scratch[5], _out[idx], scratch[1]);
                Complex.Add(_out[idx], _out[idx], scratch[1]);
                Complex.Add(scratch[3], scratch[0], scratch[2]);
                Complex.Sub(scratch[4], scratch[0], scratch[2]);
                Complex.Sub(_out[idx + m2], _out[idx], scratch[3]);
                tw1 += fstride;
                tw2 += fstride * 2;
                tw3 += fstride * 3;
                Complex.Add(_out[idx], _out[idx], scratch[3]);

                // The rotation by ±i in the odd outputs needs no twiddle, so its sign flips here
                // with the transform direction.
                if (Inverse)
                {
                    _out[idx + m].Real = scratch[5].Real - scratch[4].Imag;
                    _out[idx + m].Imag = scratch[5].Imag + scratch[4].Real;
                    _out[idx + m3].Real = scratch[5].Real + scratch[4].Imag;
                    _out[idx + m3].Imag = scratch[5].Imag - scratch[4].Real;
                }
                else
                {
                    _out[idx + m].Real = scratch[5].Real + scratch[4].Imag;
                    _out[idx + m].Imag = scratch[5].Imag - scratch[4].Real;
                    _out[idx + m3].Real = scratch[5].Real - scratch[4].Imag;
                    _out[idx + m3].Imag = scratch[5].Imag + scratch[4].Real;
                }
                ++idx;
            }
        }

        void bfly5(int idx, int fstride, int m)
        {
            Complex ya, yb;
            // ya and yb are the one-fifth and two-fifths turn twiddles, because fstride·m·5 =
            // Length.
            ya = _twiddles[fstride * m];
            yb = _twiddles[fstride * m * 2];

            Complex[] scratch = new Complex[13];
            for (int i = 0; i < 13; i++) scratch[i] = new Complex();

            int kd;

            for (int u = 0; u < m; ++u)
            {
                kd = idx + u;
                Complex Fout0 = _out[kd];
                Complex Fout1 = _out[kd + m];
                Complex Fout2 = _out[kd + (2 * m)];
                Complex Fout3 = _out[kd + (3 * m)];
                Complex Fout4 = _out[kd + (4 * m)];
                // Copies the first element so the sums below use its value from before Fout0 is
                // accumulated into.
                scratch[0] = new Complex(Fout0);

                Complex.Mul(scratch[1], Fout1, _twiddles[u * fstride]);
                Complex.Mul(scratch[2], Fout2, _twiddles[2 * u * fstride]);
                Complex.Mul(scratch[3], Fout3, _twiddles[3 * u * fstride]);
                Complex.Mul(scratch[4], Fout4, _twiddles[4 * u * fstride]);

                // Pairs input 1 with 4 and input 2 with 3. The sums feed the cosine terms and the
                // differences feed the sine terms of the five-point DFT.
                Complex.Add(scratch[7], scratch[1], scratch[4]);
                Complex.Sub(scratch[10], scratch[1], scratch[4]);
                Complex.Add(scratch[8], scratch[2], scratch[3]);
                Complex.Sub(scratch[9], scratch[2], scratch[3]);

                Fout0.Real += scratch[7].Real + scratch[8].Real;
                Fout0.Imag += scratch[7].Imag + scratch[8].Imag;

                scratch[5].Real = scratch[0].Real + scratch[7].Real * ya.Real + scratch[8].Real * yb.Real;
                scratch[5].Imag = scratch[0].Imag + scratch[7].Imag * ya.Real + scratch[8].Imag * yb.Real;

                scratch[6].Real = scratch[10].Imag * ya.Imag + scratch[9].Imag * yb.Imag;
                scratch[6].Imag = -scratch[10].Real * ya.Imag - scratch[9].Real * yb.Imag;

                Complex.Sub(Fout1, scratch[5], scratch[6]);
                Complex.Add(Fout4, scratch[5], scratch[6]);

                scratch[11].Real = scratch[0].Real + scratch[7].Real * yb.Real + scratch[8].Real * ya.Real;
                scratch[11].Imag = scratch[0].Imag + scratch[7].Imag * yb.Real + scratch[8].Imag * ya.Real;

                scratch[12].Real = -scratch[10].Imag * yb.Imag + scratch[9].Imag * ya.Imag;
                scratch[12].Imag = scratch[10].Real * yb.Imag - scratch[9].Real * ya.Imag;

                Complex.Add(Fout2, scratch[11], scratch[12]);
                Complex.Sub(Fout3, scratch[11], scratch[12]);
            }
        }

        void bflyGeneric(int idx, int fstride, int m, int p)
        {
            int u, k, q1, q, twOf;
            Complex[] scratch = new Complex[p];
            for(int i=0; i<p; ++i )
            {
                scratch[i] = new Complex();
            }
            Complex t = new Complex();

            for (u = 0; u < m; ++u)
            {
                k = u;
                // Copies this column's p inputs first, because each output written below
                // overwrites one of them.
                for (q1 = 0; q1 < p; ++q1)
                {
                    scratch[q1] = new Complex(_out[idx + k]);
                    k += m;
                }

                k = u;
                for (q1 = 0; q1 < p; ++q1)
                {
                    twOf = 0;
                    _out[idx + k] = new Complex(scratch[0]);

                    // Sums scratch[q] times the twiddle at fstride·k·q mod Length, the q-th term
                    // of a p-point DFT for output k.
                    for (q = 1; q < p; ++q)
                    {
                        twOf += fstride * k;
                        // fstride·k is below Length, so each step keeps twOf below 2·Length and
                        // one subtraction brings it back into the table.
                        if (twOf >= Length)
                        {
                            twOf -= Length;
                        }
                        Complex.Mul(t, scratch[q], _twiddles[twOf]);
                        Complex.Add(_out[idx + k], _out[idx + k], t);
                    }
                    k += m;
                }
            }
        }

        /// <summary>
        /// Factor length value into facbuf.
        /// </summary>
        private void factor(int n, int[] facbuf)
        {
            int p = 4;

            /*factor out powers of 4, powers of 2, then any remaining primes */
            double floor_sqrt = Math.Floor(Math.Sqrt(n));
            // The trace gives 12 → (4,3),(3,1); 8 → (4,2),(2,1); 7 → (7,1). floor_sqrt comes from
            // the starting length, not the shrinking n.
            int buf = 0;
            do
            {
                // Tries 4, then 2, then the odd numbers 3, 5, 7 and so on. Once a candidate passes
                // the square root of the starting length, the rest of n is taken as one final
                // radix.
                while (n % p != 0)
                {
                    switch (p)
                    {
                        case 4: p = 2; break;
                        case 2: p = 3; break;
                        default: p += 2; break;
                    }
                    if (p > floor_sqrt)
                        p = n;          /* no more factors, skip to end */
                }
                n /= p;
                facbuf[buf++] = p;
                // Each pair records the radix and the length left for the next stage, which work
                // reads two at a time.
                facbuf[buf++] = n;
            } while (n > 1);
        }
    }
}
