// Stand-in for the Unity engine's audio (UnityEngine.AudioClip, AudioSource, Microphone,
// AudioSettings). The microphone reads 16-bit mono raw samples from the file named by STUB_MIC
// (default mic.raw in the working folder; zeros past its end); a playing AudioSource calls its
// GameObject's OnAudioFilterRead every dspBufferSize / sampleRate seconds and appends what they
// write, as 16-bit mono raw, to the file named by STUB_SPEAKER (default speaker.raw).
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public struct AudioConfiguration
    {
        public int sampleRate;
        public int dspBufferSize;
    }

    public static class AudioSettings
    {
        private static AudioConfiguration _config = Default;

        internal static AudioConfiguration Default
        {
            get { return new AudioConfiguration { sampleRate = 48000, dspBufferSize = 1024 }; }
        }

        public static AudioConfiguration GetConfiguration()
        {
            return _config;
        }

        public static bool Reset(AudioConfiguration config)
        {
            _config = config;
            return true;
        }

        public static void GetDSPBufferSize(out int bufferLength, out int numBuffers)
        {
            bufferLength = _config.dspBufferSize;
            numBuffers = 4;
        }
    }

    public sealed class AudioClip : Object
    {
        private float[] _data;
        internal Action _update;

        public int samples { get { return _data.Length / channels; } }

        public int channels { get; private set; }

        public int frequency { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, _data = new float[lengthSamples * channels], channels = channels, frequency = frequency };
        }

        internal float[] Data { get { return _data; } }

        /// <summary>
        /// Copies from offsetSamples on, wrapping at the clip's end.
        /// </summary>
        public bool GetData(float[] data, int offsetSamples)
        {
            _update?.Invoke();
            lock (_data)
            {
                for (int i = 0; i < data.Length; i++)
                {
                    data[i] = _data[(offsetSamples + i) % _data.Length];
                }
            }
            return true;
        }
    }

    /// <summary>
    /// One device; recording fills a looping clip as time passes.
    /// </summary>
    public static class Microphone
    {
        private const string _deviceName = "Stub Microphone";
        private static AudioClip _clip;
        private static Stream _file;
        private static Stopwatch _clock;
        private static long _written;

        internal static string FilePath
        {
            get { return Environment.GetEnvironmentVariable("STUB_MIC") ?? "mic.raw"; }
        }

        public static string[] devices { get { return new[] { _deviceName }; } }

        /// <summary>
        /// null or "" is the default device; any other unknown name throws.
        /// </summary>
        public static void GetDeviceCaps(string deviceName, out int minFreq, out int maxFreq)
        {
            checkName(deviceName);
            minFreq = 8000;
            maxFreq = 96000;
        }

        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            checkName(deviceName);
            End(deviceName);
            _clip = AudioClip.Create("Microphone", lengthSec * frequency, 1, frequency, false);
            _clip._update = update;
            _file = File.Exists(FilePath) ? File.OpenRead(FilePath) : Stream.Null;
            _written = 0;
            _clock = Stopwatch.StartNew();
            return _clip;
        }

        public static void End(string deviceName)
        {
            _file?.Dispose();
            _file = null;
            _clip = null;
        }

        /// <summary>
        /// The sample position in the clip; 0 when not recording.
        /// </summary>
        public static int GetPosition(string deviceName)
        {
            if (_clip == null) return 0;
            update();
            return (int)(_written % _clip.samples);
        }

        private static void update()
        {
            AudioClip clip = _clip;
            if (clip == null) return;
            long target = (long)(_clock.Elapsed.TotalSeconds * clip.frequency);
            var bytes = new byte[2];
            lock (clip.Data)
            {
                for (; _written < target; _written++)
                {
                    short sample = _file.Read(bytes, 0, 2) == 2 ? BitConverter.ToInt16(bytes, 0) : (short)0;
                    clip.Data[_written % clip.Data.Length] = sample / 32768f;
                }
            }
        }

        private static void checkName(string deviceName)
        {
            if (!string.IsNullOrEmpty(deviceName) && deviceName != _deviceName)
            {
                throw new ArgumentException("Unknown microphone: " + deviceName);
            }
        }
    }

    public class AudioSource : Behaviour
    {
        private Thread _thread;
        private volatile bool _playing;

        public AudioClip clip { get; set; }

        public bool loop { get; set; }

        internal static string FilePath
        {
            get { return Environment.GetEnvironmentVariable("STUB_SPEAKER") ?? "speaker.raw"; }
        }

        public void Play()
        {
            Stop();
            AudioConfiguration config = AudioSettings.GetConfiguration();
            var filters = gameObject.GetComponents<MonoBehaviour>()
                .Select(c => (c, m: Engine.FindMethod(c.GetType(), "OnAudioFilterRead", typeof(float[]), typeof(int))))
                .Where(x => x.m != null).ToArray();
            _playing = true;
            _thread = new Thread(() => run(config, filters)) { IsBackground = true, Name = "Audio" };
            _thread.Start();
        }

        public void Stop()
        {
            _playing = false;
            _thread?.Join();
            _thread = null;
        }

        private void run(AudioConfiguration config, (MonoBehaviour c, MethodInfo m)[] filters)
        {
            using var output = new FileStream(FilePath, FileMode.Append);
            var clock = Stopwatch.StartNew();
            double period = (double)config.dspBufferSize / config.sampleRate;
            var bytes = new byte[config.dspBufferSize * 2];
            for (long n = 1; _playing; n++)
            {
                while (_playing && clock.Elapsed.TotalSeconds < n * period) Thread.Sleep(1);
                var data = new float[config.dspBufferSize];
                foreach (var (c, m) in filters)
                {
                    if (!c.enabled) continue;
                    try
                    {
                        m.Invoke(c, new object[] { data, 1 });
                    }
                    catch (TargetInvocationException e)
                    {
                        Debug.LogException(e.InnerException);
                    }
                }
                for (int i = 0; i < data.Length; i++)
                {
                    BitConverter.TryWriteBytes(new Span<byte>(bytes, i * 2, 2), (short)Math.Clamp(data[i] * 32767f, short.MinValue, short.MaxValue));
                }
                output.Write(bytes, 0, bytes.Length);
            }
        }

        private void OnDisable()
        {
            Stop();
        }
    }
}
