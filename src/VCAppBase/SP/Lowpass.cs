/*
 * Designs a low-pass FIR filter and applies it block by block to audio samples. CreateFilter
 * builds a Hanning-windowed sinc of odd length. It then reshapes the filter to minimum phase
 * through the real cepstrum: FFT, log magnitude, inverse FFT, fold onto the causal half, FFT,
 * exponential, inverse FFT. FilterProcess keeps the last samples of earlier blocks in _buffer, so
 * the convolution continues without a break across calls. The buffer starts at zero, so the first
 * block is filtered as if silence came before it.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;

namespace Fentevia.VCAppBase.SP
{
    /// <summary>
    /// ローパスフィルタ。
    /// 理想ローパスフィルタフィルター係数通りにたたみ込みフィルタを行う
    /// </summary>
    public class Lowpass
    {
        double[] _filter;
        double[] _buffer;
        double[] _tmpBuffer;

        public Lowpass(float nyquist, float cutoff, float transitionBand, int shiftLength)
        {
            CreateFilter(nyquist, cutoff, transitionBand, shiftLength);
        }

        /// <summary>
        /// フィルタ処理を実行する
        /// </summary>
        /// <param name="data"></param>
        public void FilterProcess(float[] data)
        {
            int dataLength = data.Length;
            // invariableLength counts the history samples kept from earlier calls; old samples
            // move left by dataLength and the new block fills the tail.
            int invariableLength = _buffer.Length - dataLength;
            for (int i = 0; i < invariableLength; i++)
                _buffer[i] = _buffer[i + dataLength];
            for (int i = 0; i < dataLength; i++)
                _buffer[i + invariableLength] = data[i];
            // Each output reads only _buffer and writes only its own data[i], so the iterations
            // are independent; data is overwritten in place.
            Parallel.For(0, dataLength, i =>
            {
                double sum = 0;
                int idx = invariableLength + i;
                for (int j = 0; j < _filter.Length; j++)
                {
                    // idx - j goes down to invariableLength - (fftLength - 1), so data.Length must
                    // not exceed shiftLength + 1 or the index becomes negative.
                    sum += _filter[j] * _buffer[idx - j];
                }
                data[i] = (float)sum;
            });
        }

        /// <summary>
        /// フィルタ係数を作成する
        /// </summary>
        /// <param name="nyquist"></param>
        /// <param name="cutoff"></param>
        /// <param name="transitionBand"></param>
        /// <param name="shiftLength"></param>
        public void CreateFilter(float nyquist, float cutoff, float transitionBand, int shiftLength)
        {
            //ナイキスト/カットオフで正規化！
            float _normalizedCutoffFrequency = cutoff / nyquist;
            float _normalizedTransitionBandFrequency = transitionBand / nyquist;
            // The filter gets longer as the transition band gets narrower. For example,
            // transitionBand/nyquist = 0.1 gives round(31) - 1 = 30; 30 + 1 = 31 is odd, so it
            // stays, giving shift 15 and fftLength 31.
            int filterLength = (Mathf.RoundToInt(3.1f / _normalizedTransitionBandFrequency)) - 1;
            // Makes filterLength + 1 odd, so the taps sit symmetrically around the centre index
            // shift.
            if ((filterLength + 1) % 2 == 0)
                filterLength++;
            int shift = filterLength / 2;
            int fftLength = filterLength + 1;
            var fft = new KissFFT.Complex[fftLength];
            var fft2 = new KissFFT.Complex[fftLength];
            //理想ローパスフィルター
            var window = MathUtility.createHanningWindow(fftLength);
            for (int i = 0; i < fft.Length; i++)
            {
                fft[i] = new KissFFT.Complex();
                fft2[i] = new KissFFT.Complex();
                // The ideal response for a cutoff normalised to Nyquist is fc·sinc(fc·n), centred
                // on shift and tapered by the window. Its coefficients add up to about 1, so the
                // gain at zero frequency is close to 1.
                fft[i].Real = _normalizedCutoffFrequency * MathUtility.Sinc((i - shift) * _normalizedCutoffFrequency) * window[i];
                fft[i].Imag = 0;
            }
            var fftf = new KissFFT.KissFFT(fftLength, false);
            var fftr = new KissFFT.KissFFT(fftLength, true);
            fftf.Run(fft, fft2);
            //最小位相最小音響遅延特性
            for (int i = 0; i < fft2.Length; i++)
            {
                // Log of the magnitude spectrum; its inverse transform below is the real cepstrum.
                // A bin with zero magnitude would give negative infinity here.
                fft[i].Real = Math.Log(fft2[i].GetAbs());
                fft[i].Imag = 0;
            }
            fftr.Run(fft, fft2);
            // Folds the cepstrum: index 0 is kept, indices 1..shift are doubled and the rest are
            // set to zero. This gives the cepstrum of a minimum-phase filter with the same
            // magnitude response.
            fft[0].Real = fft2[0].Real;
            for (int i = 1; i <= shift; i++)
            {
                fft[i].Real = fft2[i].Real * 2;
            }
            for (int i = shift + 1; i < fft.Length; i++)
            {
                fft[i].Real = 0;
            }
            KissFFT.Complex.ClearImag(fft);
            fftf.Run(fft, fft2);
            // Taking the exponential of the folded cepstrum's spectrum gives a spectrum again, and
            // the inverse transform yields the minimum-phase taps, taken from the real parts.
            KissFFT.Complex.DoExp(fft2);
            fftr.Run(fft2, fft);
            _filter = KissFFT.Complex.GetReal(fft);
            // The history buffer is one filter length plus shiftLength long, sized for blocks of
            // up to shiftLength samples.
            _buffer = new double[fftLength + shiftLength];
            _tmpBuffer = new double[fftLength];
        }
    }
}
