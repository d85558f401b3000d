/*
 * Native-callable hook that receives the raw WASAPI input and output buffers with their frame
 * counts.
 */
using System;
using System.Runtime.InteropServices;

namespace Fentevia.VCAppBase.Audio.PortAudio
{
    /// <summary>
    /// Cdecl must match the native caller, and the delegate must stay referenced for as long as
    /// native code holds it.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void PaWasapiHostProcessorCallbackDelegate(IntPtr inputBuffer,
                                    int inputFrames,
                                    IntPtr outputBuffer,
                                    int outputFrames,
                                    IntPtr userData);
}
