namespace Fentevia.VCAppBase.Audio.PortAudio
{
    /// <summary>
    /// Returned from the stream callback; the uint values must match the native constants.
    /// </summary>
    public enum PaStreamCallbackResult : uint
    {
        Continue = 0,   //Signal that the stream should continue invoking the callback and processing audio.

        Complete = 1,   //Signal that the stream should stop invoking the callback and finish once all output samples have played.

        Abort = 2   //Signal that the stream should stop invoking the callback immediately and finish as soon as possible.
    }
}
