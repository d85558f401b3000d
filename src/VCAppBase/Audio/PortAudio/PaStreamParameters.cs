using System;

namespace Fentevia.VCAppBase.Audio.PortAudio
{
    /// <summary>
    /// Passed by pointer to the native stream-open call, so field order and sizes must stay in step
    /// with the native struct.
    /// </summary>
    public struct PaStreamParameters
    {
        /// A valid device index in the range 0 to (Pa_GetDeviceCount()-1)
        /// specifying the device to be used or the special constant
        /// paUseHostApiSpecificDeviceSpecification which indicates that the actual
        /// device(s) to use are specified in hostApiSpecificStreamInfo.
        /// This field must not be set to paNoDevice.
        public int device;

        /// The number of channels of sample data to be passed to the stream callback.
        /// Or in the case of non-interleaved samples the actual number of pointers to
        /// non-interleaved buffers of sample data.
        public int channelCount;

        /// The sample format of the buffer provided to the stream callback
        public PaSampleFormat sampleFormat;

        /// The desired latency in seconds. Where practical, implementations should
        /// configure their latency based on this paramter, otherwise they may choose
        /// the closest viable latency instead. Unless the suggested latency is greater
        /// than the absolute upper limit for the device implementations should round
        /// the suggestedLatency up to the next practical value - ie to provide an equal
        /// or higher latency than suggestedLatency wherever possible.
        public double suggestedLatency;

        /// An optional pointer to a host api specific data structure
        /// containing additional information for device setup and/or stream processing.
        /// hostApiSpecificStreamInfo is never required for correct operation;
        /// if not used it should be set to NULL.
        public IntPtr hostApiSpecificStreamInfo;
    }
}
