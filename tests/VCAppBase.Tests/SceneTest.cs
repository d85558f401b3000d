using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

// The engine stand-in, PortAudio and the singletons are process-wide: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VCAppBase.Tests
{
    /// <summary>
    /// Each test runs in a folder of its own, which holds its PlayerPrefs and its audio files
    /// (mic.raw, speaker.raw), and quits its scene at the end.
    /// </summary>
    public abstract class SceneTest : IDisposable
    {
        protected const int Rate = 24000;

        private readonly string _previousDirectory = Directory.GetCurrentDirectory();
        private bool _loaded;

        protected SceneTest()
        {
            Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory("vctest").FullName);
        }

        public void Dispose()
        {
            Quit();
            string dir = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(_previousDirectory);
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Loads what the test built and runs the first frame, where Start runs.
        /// </summary>
        protected void Load()
        {
            Player.Load();
            _loaded = true;
            Player.Frame();
        }

        protected void Quit()
        {
            if (_loaded) Player.Quit();
            _loaded = false;
        }

        /// <summary>
        /// User input lines, each followed by a frame.
        /// </summary>
        protected static void Input(params string[] lines)
        {
            foreach (string line in lines) Player.Execute(line);
        }

        protected static string Screen()
        {
            var screen = new StringWriter();
            Player.Show(screen);
            return screen.ToString();
        }

        /// <summary>
        /// The line that `show` prints for the object, e.g. "Toggle MicToggle: on".
        /// </summary>
        protected static string Shown(string name)
        {
            return Screen().Split('\n').FirstOrDefault(l => l.Split(' ').ElementAtOrDefault(1) == name + ":")?.TrimEnd();
        }

        /// <summary>
        /// The component T on the active object of that name.
        /// </summary>
        protected static T Find<T>(string name) where T : Component
        {
            return Object.FindObjectsOfType<T>().First(c => c.name == name);
        }

        /// <summary>
        /// Runs frames until the condition holds or the time is up.
        /// </summary>
        protected static bool WaitFor(Func<bool> condition, double seconds = 5)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (!condition())
            {
                if (clock.Elapsed.TotalSeconds > seconds) return false;
                Player.Execute("wait 0.02");
            }
            return true;
        }

        protected static float[] Sine(double frequency, double seconds, int rate = Rate, double amplitude = 16000)
        {
            return Enumerable.Range(0, (int)(seconds * rate)).Select(i => (float)(amplitude * Math.Sin(2 * Math.PI * frequency * i / rate))).ToArray();
        }

        /// <summary>
        /// A 16-bit mono raw file, as the stand-in microphone and sound card read.
        /// </summary>
        protected static void WriteRaw(string file, float[] samples)
        {
            File.WriteAllBytes(file, samples.SelectMany(s => BitConverter.GetBytes((short)s)).ToArray());
        }

        protected static float[] ReadRaw(string file, int offset = 0)
        {
            byte[] bytes = File.Exists(file) ? File.ReadAllBytes(file) : new byte[0];
            return Enumerable.Range(0, (bytes.Length - offset) / 2).Select(i => (float)BitConverter.ToInt16(bytes, offset + i * 2)).ToArray();
        }

        /// <summary>
        /// Frequency from the zero crossings of the loud part of the signal.
        /// </summary>
        protected static double Frequency(float[] samples, int rate = Rate)
        {
            float peak = samples.Max(Math.Abs);
            int first = Array.FindIndex(samples, s => Math.Abs(s) > peak / 2);
            int last = Array.FindLastIndex(samples, s => Math.Abs(s) > peak / 2);
            float[] loud = samples[first..last];
            int crossings = Enumerable.Range(1, loud.Length - 1).Count(i => (loud[i - 1] < 0) != (loud[i] < 0));
            return crossings / 2.0 / ((double)loud.Length / rate);
        }
    }
}
