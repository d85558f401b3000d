namespace Fentevia.VCAppBase.Audio.PortAudio
{
    /// <summary>
    /// Bit flags combined with OR when opening a stream; values must match the native constants.
    /// </summary>
    public enum PaStreamFlags : uint
    {
        /// <summary>
        /// Zero requests the default behaviour, with clipping and the other defaults left on.
        /// </summary>
        NoFlag = 0,

        //  Disable default clipping of out of range samples.
        //  Only applies to non-fixed point (i.e., 32 bit / floating point) sample formats.       
        ClipOff = 0x00000001,

        //  Disable default dithering.
        //  Currently not relevant, dithering is never applied.
        DitherOff = 0x00000002,

        //  Flag requests that where possible a full duplex stream will not discard
        //  overflowed input samples without calling the stream callback. This flag is
        //  only valid for full duplex callback streams and only when used in combination
        //  with the paFramesPerBufferUnspecified (0) framesPerBuffer parameter. Using
        //  this flag incorrectly results in a paInvalidFlag error being returned from
        //  Pa_OpenStream and Pa_OpenDefaultStream.
        NeverDropInput = 0x00000004,

        // Call the stream callback to fill initial output buffers, rather than the
        // default behavior of priming the buffers with zeros (silence). This flag has
        // no effect for input-only and blocking read/write streams.
        PrimeOutputBuffersUsingStreamCallback = 0x00000008,

        //  Bits used to request the host processor to modtify its settings to accomplish
        //  the stream.  Subject to availability on the returned PaDevice/PaHostApi.
        PlatformSpecificFlags = 0xFFFF0000
    }
}
