/*
 * Exposes entry points of the native PitchShiftDLL library to C#. One call sets up the shifter,
 * Run processes a float sample buffer with a scale, and the setters change pitch ratio, frequency
 * coefficient, synthesis order and spectrum ratio.
 */
using System.Runtime.InteropServices;

namespace Fentevia.PitchShift
{
    public static class PitchShiftDLL
    {
        [DllImport("PitchShiftDLL", EntryPoint = "InitializePitchShift")]
        public extern static void InitializePitchShift(int order, int shiftl, double sample_rate, double pitch_ratio, float correlation_shift_msec, uint step_size);

        /// <summary>
        /// The array's length is passed separately. PitchShiftFilter always passes the whole buffer
        /// and a scale of 1, and ignores the returned int.
        /// </summary>
        [DllImport("PitchShiftDLL", EntryPoint = "Run")]
        public extern static int Run(float[] input, int length, double scale);

        [DllImport("PitchShiftDLL", EntryPoint = "SetPitchRatio")]
        public extern static void SetPitchRatio(float ratio);

        [DllImport("PitchShiftDLL", EntryPoint = "SetFreqCoef")]
        public extern static void SetFreqCoef(double alpha);

        [DllImport("PitchShiftDLL", EntryPoint = "SetSynthesisOrder")]
        public extern static void SetSynthesisOrder(uint order_syn);
        [DllImport("PitchShiftDLL", EntryPoint = "SetSpectrumRatio")]
        public extern static void SetSpectrumRatio(double ratio);
    }
}
