namespace Fentevia.VCAppBase.Audio.PortAudio
{
    /// <summary>
    /// Field order must match the native struct, since it is read through a pointer handed to the
    /// callback.
    /// </summary>
    public struct PaStreamCallbackTimeInfo
    {
        //Timestamp that indicates the time of the first sample of the input buffer.
        //This is defined by the first timebase of the host audio API used.
        //For example, it may be relative to the system startup time, or the Unix epoch.
        public double inputBufferAdcTime;

        //Timestamp that indicates the time when the stream callback was invoked.
        //A timebase of seconds, starting from zero when PortAudio is initialized.
        public double currentTime;

        //Timestamp that indicates the time of the first sample of the output buffer.
        //A timebase of seconds, starting from zero when PortAudio is initialized.
        public double outputBufferDacTime;
    }
}
