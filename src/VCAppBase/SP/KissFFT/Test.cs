/*
 * Times one forward FFT of length _fftL on a sinc pulse and logs the elapsed milliseconds.
 */
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Fentevia.VCAppBase.SP.KissFFT
{
    public class Test : MonoBehaviour
    {
        [SerializeField]
        private int _fftL;

        private void Start()
        {
            int L = _fftL;

            Complex[] inData = new Complex[L];
            Complex[] outFFTData = new Complex[L];

            for (int i = 0; i < inData.Length; i++)
            {
                inData[i] = new Complex();
                outFFTData[i] = new Complex();
                // Integer L/2 sets the centre of the pulse; for odd L such as 5 the centre is
                // index 2, and samples are spaced 0.5 apart.
                inData[i].Real = MathUtility.Sinc((i - L / 2) * 0.5);
                inData[i].Imag = 0;
            }

            KissFFT fft = new KissFFT(L, false);

            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            sw.Start();
            // Only Run is inside the stopwatch, so building the twiddle table and factors in the
            // constructor is not timed.
            fft.Run(inData, outFFTData);
            sw.Stop();
            Debug.Log(sw.ElapsedMilliseconds);
        }

        // Update is called once per frame
        void Update()
        {
        }
    }
}
