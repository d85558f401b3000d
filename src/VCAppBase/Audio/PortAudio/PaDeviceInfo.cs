/*
 * Sequential-layout struct that receives PortAudio's per-device record. Field order and types must
 * match the native layout for marshaling, with the name read as a wide-character string pointer.
 */
using System.Runtime.InteropServices;

namespace Fentevia.VCAppBase.Audio.PortAudio
{
    [StructLayout(LayoutKind.Sequential)]
    public struct PaDeviceInfo
    {
        public int structVersion;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string name;
        public int hostApi;
        public int maxInputChannels;
        public int maxOutputChannels;
        public double defaultLowInputLatency;
        public double defaultLowOutputLatency;
        public double defaultHighInputLatency;
        public double defaultHighOutputLatency;
        public double defaultSampleRate;
    }
}
