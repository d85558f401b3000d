namespace Fentevia.VCAppBase.Audio.PortAudio
{
    /// <summary>
    /// Error codes returned by the native PortAudio calls; the values are PortAudio's own.
    /// </summary>
    public enum PaError
    {
        /// <summary>
        /// No error; the files name it in three ways.
        /// </summary>
        NoError = 0,
        OK = 0,
        paNoError = 0,

        /// <summary>
        /// Pa_IsStreamActive answers 1 for an active stream.
        /// </summary>
        StreamIsActive = 1,

        InvalidDevice = -9996,
    }
}
