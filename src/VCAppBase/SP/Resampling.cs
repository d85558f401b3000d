/*
 * Converts a stream of float samples from one sample rate to another. Each Run low-pass filters
 * the block in place at the lower of the two Nyquist frequencies and appends it to the
 * original-rate ring buffer. It then linearly interpolates output samples at multiples of the
 * target period into the target ring buffer, which GetResampledData drains. The target index and
 * the original buffer are moved back together by one second's worth of samples, so the time values
 * stay small.
 */
using System.Linq;
using UnityEngine;

namespace Fentevia.VCAppBase.SP
{
    public class Resampling
    {
        Lowpass _lowpass;
        Fentevia.Collections.RingBuffer<float> _orgBuffer;
        Fentevia.Collections.RingBuffer<float> _tarBuffer;

        public int ResampledBufferLength { get { return _tarBuffer.Count; } }

        public int OriginalBufferLength { get { return _orgBuffer.Count; } }

        int _tarIndex;

        int _orgSampleRate;
        int _tarSampleRate;
        double _orgDelta;
        double _tarDelta;

        public Resampling(int orgSampleRate, int tarSampleRate, float transitionBand, int orgShiftLength)
        {
            // The cutoff is half the lower rate, so when downsampling, content above the new
            // Nyquist is removed before interpolation.
            float cutoff = System.Math.Min(orgSampleRate, tarSampleRate) / 2.0f;
            _lowpass = new Lowpass(orgSampleRate / 2.0f, cutoff, transitionBand, orgShiftLength);
            // Each ring buffer is sized for two seconds at its own rate.
            _orgBuffer = new Collections.RingBuffer<float>(orgSampleRate * 2);
            _tarBuffer = new Collections.RingBuffer<float>(tarSampleRate * 2);
            _orgSampleRate = orgSampleRate;
            _tarSampleRate = tarSampleRate;
            _orgDelta = 1.0 / _orgSampleRate;
            _tarDelta = 1.0 / _tarSampleRate;
        }

        public void Run(float[] data)
        {
            _lowpass.FilterProcess(data);
            _orgBuffer.InsertLast(data);
            int idx = 0;
            double fraction = 0;
            double sample = 0;

            // The time in seconds of the next target sample, measured from the start of
            // _orgBuffer.
            double count = _tarIndex * _tarDelta;
            // Output time, in original samples, stays before the last original sample, because
            // interpolation also reads idx+1.
            double limit = _orgBuffer.Count - 1;
            while (count * _orgSampleRate < limit)
            {
                // Example: 16000 Hz in and 48000 Hz out with _tarIndex 1 gives count·16000 ≈
                // 0.333. That makes idx 0 and fraction ≈ 0.333, so the sample is two thirds of
                // buffer[0] plus one third of buffer[1].
                idx = (int)System.Math.Floor(count * _orgSampleRate);
                fraction = (count - idx * _orgDelta) * _orgSampleRate;
                //線形補間な状態
                //高周波に折り返しノイズがあまり気にならないのでこれでいいかなぁ
                sample = (_orgBuffer[idx] * (1.0 - fraction) + _orgBuffer[idx + 1] * fraction);
                
                _tarBuffer.InsertLast((float)sample);
                count += _tarDelta;
                _tarIndex++;
            }
            // Once more than one second plus 10 samples has been produced, one second is dropped
            // on both sides. _tarIndex falls by the target rate and the same span of original
            // samples is erased, so output times stay aligned with _orgBuffer positions.
            if (_tarIndex > _tarSampleRate + 10)
            {
                _tarIndex -= _tarSampleRate;
                _orgBuffer.EraseFirst(_orgSampleRate);
            }
        }

        public int GetResampledData(float[] data)
        {
            // Moves samples from the front of the output buffer into data and returns what
            // ExtractFirst reports.
            return _tarBuffer.ExtractFirst(data);
        }
    }
}
