namespace Fentevia.VCAppBase.Audio.PortAudio
{
    /// <summary>
    /// Bit flags combined with OR into PaWasapiStreamInfo.flags; each member below only takes
    /// effect when its flag is set.
    /// </summary>
    public enum PaWasapiFlags : uint
    {
        //    If set, the WASAPI (Shared) backend will use the AUDCLNT_SHAREMODE_EXCLUSIVE ShareMode when opening the stream
        paWinWasapiExclusive = (1 << 0),

        //    include/pa_win_wasapi.h API Reference File - paWinWasapiRedirectHostProcessor
        paWinWasapiRedirectHostProcessor = (1 << 1),

        //    Structure is valid, and flags should use the preset channel mask rather than a default derived from the channel count.
        paWinWasapiUseChannelMask = (1 << 2),

        //    If set, the WASAPI backend will use the polling mode
        paWinWasapiPolling = (1 << 3),

        //    usePriority
        paWinWasapiThreadPriority = (1 << 4)
    }
}
