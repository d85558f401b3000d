/*
 * Mirrors PortAudio's native host API record for marshalling, so the field order must match the
 * native layout.
 */
using System.Runtime.InteropServices;

namespace Fentevia.VCAppBase.Audio.PortAudio
{
    public struct PaHostApiInfo
    {
        public int structVersion;

        public PaHostApiTypeId type;

        /// <summary>
        /// Marshalled from a native ANSI C string pointer.
        /// </summary>
        [MarshalAs(UnmanagedType.LPStr)]
        public string name;

        public int defaultInputDevice;

        public int defaultOutputDevice;
    }
}
