namespace Fentevia.VCAppBase.Audio.PortAudio
{
    /// <summary>
    /// Numeric values are sent to the native backend unchanged.
    /// </summary>
    public enum PaWasapiStreamOption : uint
    {
        eStreamOptionNone = 0,
        eStreamOptionRaw = 1,   //Audio stream will be a raw stream (bypassing some signal processing). The caller has requested a raw stream with no signal processing. This setting overrides all other signal processing requests but may be rejected due to lack of driver support.
        eStreamOptionMatchFormat = 2    //Stream is being re-created to match an audio format. (Usually to match mix format during auto-convert.)
    }
}
