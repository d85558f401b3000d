namespace Fentevia.VCAppBase.Audio.PortAudio
{
    /// <summary>
    /// Sample format bits; unsigned long in PortAudio, so its size follows the native type.
    /// </summary>
    public enum PaSampleFormat : ulong
    {
        Int16 = 0x00000008,
    }
}
