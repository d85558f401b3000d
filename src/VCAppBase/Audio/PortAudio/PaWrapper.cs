/*
 * Binds the native PortAudio functions in portaudio_x64 and adds managed helpers on top of them.
 * Two helpers copy the device and host API structs out of native memory. Two others pick one of
 * three Pa_OpenStream overloads, passing a null pointer for the direction that is not used. The
 * usual call order is Pa_Initialize, then device queries, open, start, then stop or abort, close,
 * and finally Pa_Terminate.
 */
using System;
using System.Runtime.InteropServices;

namespace Fentevia.VCAppBase.Audio.PortAudio
{
    /// <summary>
    /// unmanagedのportaudioを呼び出すlib

    /// </summary>
    public static class PaWrapper
    {
        /// <summary>
        /// Audio callback signature called from PortAudio's audio thread; the caller must keep the
        /// delegate instance referenced while the stream is open, because native code holds only a
        /// function pointer to it.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate PaStreamCallbackResult PaStreamCallbackDelegate(IntPtr input, IntPtr output, uint frameCount, ref PaStreamCallbackTimeInfo timeInfo, PaStreamCallbackFlags statusFlags, IntPtr userData);

        /// <summary>
        /// Signature for the callback PortAudio invokes once a stream has stopped; it is registered
        /// with Pa_SetStreamFinishedCallback.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate PaError PaStreamFinishedCallbackDelegate(IntPtr userData);


        [DllImport("portaudio_x64")]
        public static extern int Pa_GetDeviceCount();

        [DllImport("portaudio_x64")]
        public static extern PaError Pa_Initialize();

        /// <summary>
        /// Returns a pointer to a struct owned by PortAudio; GetDeviceInfo copies it into a managed
        /// value.
        /// </summary>
        [DllImport("portaudio_x64")]
        private static extern IntPtr Pa_GetDeviceInfo(int deviceIndex);
        [DllImport("portaudio_x64")]
        private static extern IntPtr Pa_GetHostApiInfo(int hostApiIndex);

        [DllImport("portaudio_x64")]
        public static extern PaError Pa_IsFormatSupported(ref PaStreamParameters inputParameters, ref PaStreamParameters outputParameters, double sampleRate);

        /// <summary>
        /// Same native entry as Pa_IsFormatSupported, but the output side is passed as a pointer so
        /// IntPtr.Zero can stand for no output; a ref parameter cannot carry null.
        /// </summary>
        [DllImport("portaudio_x64", EntryPoint = "Pa_IsFormatSupported")]
        public static extern PaError Pa_IsFormatSupportedIn(ref PaStreamParameters inputParameters, IntPtr zero, double sampleRate);

        /// <summary>
        /// Mirror of the input-only variant: IntPtr.Zero passes no input parameters and the output
        /// parameters are checked alone.
        /// </summary>
        [DllImport("portaudio_x64", EntryPoint = "Pa_IsFormatSupported")]
        public static extern PaError Pa_IsFormatSupportedOut(IntPtr zero, ref PaStreamParameters outputParameters, double sampleRate);

        [DllImport("portaudio_x64", CallingConvention = CallingConvention.Cdecl)]
        public static extern PaError Pa_OpenDefaultStream(out IntPtr stream, int numInputChannels, int numOutputChannels, PaSampleFormat sampleFormat, double sampleRate, uint framesPerBuffer, PaStreamCallbackDelegate streamCallback, IntPtr userData);

        [DllImport("portaudio_x64", CallingConvention = CallingConvention.Cdecl)]
        public static extern PaError Pa_OpenStream(out IntPtr stream, ref PaStreamParameters inputParameters, ref PaStreamParameters outputParameters, double sampleRate, uint framesPerBuffer, PaStreamFlags streamFlags, PaStreamCallbackDelegate streamCallback, IntPtr userData);

        /// <summary>
        /// Overload for input-only streams: IntPtr.Zero in place of the output parameters.
        /// </summary>
        [DllImport("portaudio_x64", CallingConvention = CallingConvention.Cdecl)]
        public static extern PaError Pa_OpenStream(out IntPtr stream, ref PaStreamParameters inputParameters, IntPtr outputParameters, double sampleRate, uint framesPerBuffer, PaStreamFlags streamFlags, PaStreamCallbackDelegate streamCallback, IntPtr userData);

        /// <summary>
        /// Overload for output-only streams: IntPtr.Zero in place of the input parameters.
        /// </summary>
        [DllImport("portaudio_x64", CallingConvention = CallingConvention.Cdecl)]
        public static extern PaError Pa_OpenStream(out IntPtr stream, IntPtr inputParameters, ref PaStreamParameters outputParameters, double sampleRate, uint framesPerBuffer, PaStreamFlags streamFlags, PaStreamCallbackDelegate streamCallback, IntPtr userData);

        [DllImport("portaudio_x64", CallingConvention = CallingConvention.Cdecl)]
        public static extern PaError Pa_StartStream(IntPtr stream);

        [DllImport("portaudio_x64", CallingConvention = CallingConvention.Cdecl)]
        public static extern PaError Pa_SetStreamFinishedCallback(IntPtr stream, PaStreamFinishedCallbackDelegate finishedCallback);

        [DllImport("portaudio_x64", CallingConvention = CallingConvention.Cdecl)]
        public static extern PaError Pa_StopStream(IntPtr stream);

        [DllImport("portaudio_x64", CallingConvention = CallingConvention.Cdecl)]
        public static extern PaError Pa_AbortStream(IntPtr stream);

        [DllImport("portaudio_x64", CallingConvention = CallingConvention.Cdecl)]
        public static extern PaError Pa_CloseStream(IntPtr stream);

        [DllImport("portaudio_x64", CallingConvention = CallingConvention.Cdecl)]
        public static extern PaError Pa_Terminate();

        [DllImport("portaudio_x64", CallingConvention = CallingConvention.Cdecl)]
        public static extern PaError Pa_IsStreamActive(IntPtr stream);

        /// <summary>
        /// Copies the native device info for an index from 0 to Pa_GetDeviceCount() - 1 into a
        /// managed struct, which PaDevice then reads.
        /// </summary>
        public static PaDeviceInfo GetDeviceInfo(int deviceIndex)
        {
            return (PaDeviceInfo)Marshal.PtrToStructure(Pa_GetDeviceInfo(deviceIndex), typeof(PaDeviceInfo));
        }

        /// <summary>
        /// Copies the native host API info for the index found in a device's hostApi field.
        /// </summary>
        public static PaHostApiInfo GetHostApiInfo(int hostApiIndex)
        {
            return (PaHostApiInfo)Marshal.PtrToStructure(Pa_GetHostApiInfo(hostApiIndex), typeof(PaHostApiInfo));
        }

        /// <summary>
        /// 指定した装置を使用するストリームを開きます
        /// </summary>
        /// <returns>成功か失敗化</returns>

        public static PaError OpenStreamOrg(out IntPtr stream, ref PaStreamParameters inputParameters, ref PaStreamParameters outputParameters, double sampleRate, uint framesPerBuffer, PaStreamFlags streamFlags, PaStreamCallbackDelegate streamCallback, IntPtr userData)
        {
            // Chooses the overload by channel count. Input is tested first, so when both counts
            // are zero or below, the output-only overload is used. Example: input channelCount 0
            // and output channelCount 2 open an output-only stream.
            PaError paError = PaError.NoError;
            if (inputParameters.channelCount <= 0)
            {
                paError = Pa_OpenStream(out stream, IntPtr.Zero, ref outputParameters, sampleRate, framesPerBuffer, streamFlags,
                    streamCallback, userData);
            } else if (outputParameters.channelCount <= 0)
            {
                paError = Pa_OpenStream(out stream, ref inputParameters, IntPtr.Zero, sampleRate, framesPerBuffer, streamFlags,
                    streamCallback, userData);
            } else
            {
                paError = Pa_OpenStream(out stream, ref inputParameters, ref outputParameters, sampleRate, framesPerBuffer, streamFlags,
                    streamCallback, userData);
            }

            return paError;
        }
        /// <summary>
        /// Same dispatch as OpenStreamOrg, but a direction is dropped when its device index is
        /// negative, which covers PortAudio's paNoDevice value of -1. Example: input device 3 and
        /// output device -1 take the input-only overload.
        /// </summary>
        public static PaError OpenStream(out IntPtr stream, ref PaStreamParameters inputParameters, ref PaStreamParameters outputParameters, double sampleRate, uint framesPerBuffer, PaStreamFlags streamFlags, PaStreamCallbackDelegate streamCallback, IntPtr userData)
        {
            PaError paError = PaError.NoError;
            // Input is tested first, so when both device indexes are negative, the output-only
            // call still receives the negative output device.
            if (inputParameters.device < 0)
            {
                paError = Pa_OpenStream(out stream, IntPtr.Zero, ref outputParameters, sampleRate, framesPerBuffer, streamFlags,
                    streamCallback, userData);
            } else if (outputParameters.device < 0)
            {
                paError = Pa_OpenStream(out stream, ref inputParameters, IntPtr.Zero, sampleRate, framesPerBuffer, streamFlags,
                    streamCallback, userData);
            } else
            {
                paError = Pa_OpenStream(out stream, ref inputParameters, ref outputParameters, sampleRate, framesPerBuffer, streamFlags,
                    streamCallback, userData);
            }

            // The stream handle is usable for Pa_StartStream and Pa_CloseStream only when this is
            // PaError.NoError.
            return paError;
        }

    }
}
