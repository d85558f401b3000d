namespace Fentevia.VCAppBase.Audio.PortAudio
{
    //           Structure holding Wasapi specific configuration, to be provided via PaStreamParameters::hostApiSpecificStreamInfo.

    internal struct PaWasapiStreamInfo
    {
        /// <summary>
        /// Byte size of this struct, normally computed with Marshal.SizeOf, so the native side can
        /// check which layout it received.
        /// </summary>
        public uint size;
        /// <summary>
        /// Must name the WASAPI host API, or the native side will not treat this block as WASAPI
        /// settings.
        /// </summary>
        public PaHostApiTypeId hostApiType;
        /// <summary>
        /// Layout version expected by the native WASAPI backend; it must agree with the field set
        /// below.
        /// </summary>
        public uint version;

        /// Use or not use following fields, depends on configuration.      
        public PaWasapiFlags flags;
        /// <summary>
        /// Every field here is read by position from native memory, so adding, removing or
        /// reordering fields breaks the native reader. Delegate fields marshal as function
        /// pointers.
        /// </summary>
        public uint channelMask;    //Channel mask for the multichannel stream. This value overrides the default mapping between channel count and frequency.
                                    //This value is honoured even when host-processing is used only.
                                    //Flag paWinWasapiUseChannelMask must be set to use this value.
        public PaWasapiHostProcessorCallbackDelegate hostProcessorOutput;   //I/O buffer preprocessor that is called in polling mode right before data pushing/grabbing.
                                                                            //Flag paWinWasapiRedirectHostProcessor must be set to use this member.
                                                                            //Incoming buffers formats depend on used stream format.
                                                                            //This can be helpful when a representation of user-buffers is required in other format than one of the native formats supported by PortAudio
                                                                            //or vendor I/O device is of low accuracy, so preliminary format conversion on PortAudio side should be avoided.
        public PaWasapiHostProcessorCallbackDelegate hostProcessorInput;    //I/O buffer postprocessor that is called in polling mode right after data pushing/grabbing.
                                                                            //Flag paWinWasapiRedirectHostProcessor must be set to use this member.
                                                                            //Incoming buffers formats depend on used stream format.
                                                                            //This can be helpful when a representation of user-buffers is required in other format than one of the native formats supported by PortAudio
                                                                            //or vendor I/O device is of low accuracy, so preliminary format conversion on PortAudio side should be avoided.
        public PaWasapiThreadPriority threadPriority;   //Thread priority of the thread that is created by WASAPI Blocking/Callback stream.
                                                        //Flag paWinWasapiThreadPriority must be set to use this.
                                                        //If flag is set, but threadPriority is eThreadPriorityNone, the values from env variable PA_WASAPI_THREAD_PRIORITY are considered.
                                                        //If no such env variable is present, eThreadPriorityAudio is used.       
        public PaWasapiStreamCategory streamCategory;   //Audio category for this stream, altering driver processing behavior.
        /// <summary>
        /// Sits last in the struct, so it has to stay after streamCategory to keep the layout
        /// intact.
        /// </summary>
        public PaWasapiStreamOption streamOption;   //Stream option for this stream, altering driver processing behavior.
    }
}
