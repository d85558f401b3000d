namespace Fentevia.VCAppBase.Audio.PortAudio.WavIO
{
    /// <summary>
    /// The 44-byte header of a 16-bit PCM WAV file, field by field in file order.
    /// </summary>
    public struct Header
    {
        public byte[] RiffID;
        public uint Size;
        public byte[] WavID;

        public byte[] FmtID;
        public uint FmtSize;
        public ushort Format;
        public ushort Channels;
        public uint SampleRate;
        public uint BytePerSec;
        public ushort BlockSize;
        public ushort Bit;

        public byte[] DataID;
        public uint DataSize;
    }
}
