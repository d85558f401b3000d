/*
 * Bit flags PortAudio passes to a stream callback to report overflow, underflow and output
 * priming; several can be set together.
 */
namespace Fentevia.VCAppBase.Audio.PortAudio
{
    public enum PaStreamCallbackFlags : uint
    {
        InputUnderflow = 0x00000001,
        InputOverflow = 0x00000002,
        OutputUnderflow = 0x00000004,
        OutputOverflow = 0x00000008,
        PrimingOutput = 0x00000010,
    }
}
