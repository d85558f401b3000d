/*
 * Describes one PortAudio device with read-only properties. The constructor copies the native
 * device info field by field, then looks up the device's host API through PaWrapper and decodes
 * the name again according to that host. Because of that lookup, a device can only be built once
 * PortAudio has been initialized. ToString yields the decoded name, so a device can be shown
 * directly in a list.
 */
using System;
using System.Text;


namespace Fentevia.VCAppBase.Audio.PortAudio
{
    [Serializable]
    public class PaDevice
    {
        public int Id { get; }
        public string Name { get; }
        public int HostApi { get; }
        public int InChNum { get; }
        public int OutChNum { get; }
        public double LowInLatency { get; }
        public double LowOutLatency { get; }
        public double HighInLatency { get; }
        public double HighOutLatency { get; }
        public double DefaultSampleRate { get; }


        public PaHostApiInfo ApiInfo { get; }

        /// <summary>
        /// 名称を得ます
        /// </summary>
        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// コンストラクタ

        /// </summary>
        public PaDevice(int id, PaDeviceInfo info)
        {
            Id = id;
            Name = info.name;
            HostApi = info.hostApi;
            InChNum = info.maxInputChannels;
            OutChNum = info.maxOutputChannels;
            LowInLatency = info.defaultLowInputLatency;
            LowOutLatency = info.defaultLowOutputLatency;
            HighInLatency = info.defaultHighInputLatency;
            HighOutLatency = info.defaultHighOutputLatency;
            DefaultSampleRate = info.defaultSampleRate;

            // shift_jisにして取得しなおし
            var ba = Encoding.Unicode.GetBytes(info.name);
            // The host API record supplies the name that chooses the decoding below, and it is
            // also kept as ApiInfo.
            ApiInfo = PaWrapper.GetHostApiInfo(HostApi);
            // The UTF-16 bytes of the marshalled name are read again as 8-bit text: Shift_JIS when
            // the host API is MME or Windows DirectSound, UTF-8 for every other host.
            switch (ApiInfo.name)
            {
                case "MME":
                case "Windows DirectSound":
                    Name = Encoding.GetEncoding("shift_jis").GetString(ba);
                    break;
                default:
                    Name = Encoding.UTF8.GetString(ba);
                    break;

            }
            // The 8-bit name ends at its first zero; the wide read runs on past it.
            Name = Name.Split('\0')[0];
        }

        /// <summary>
        /// Builds a multi-line summary of channel counts, default high and low latencies (PortAudio
        /// gives these in seconds) and the default sample rate; the name and host API are not
        /// included.
        /// </summary>
        public string ToStringAllInfo()
        {
            return "Input: " + InChNum
            + ",  Output: " + OutChNum
            + "\nInput Latency:  (Hight) " + HighInLatency
            + ",   (Low) " + LowInLatency
            + "\nOutput Latency:  (Hight) " + HighOutLatency
            + ",   (Low) " + LowOutLatency
            + "\nDefault Sample Rate: " + DefaultSampleRate
            ;
        }

    }

}
