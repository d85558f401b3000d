using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Fentevia.PitchShift;
using Fentevia.VCAppBase.Audio;
using Fentevia.VCAppBase.Audio.PortAudio;
using Fentevia.VCAppBase.Audio.PortAudio.WavIO;
using Fentevia.VCAppBase.Filter;
using UnityEngine;
using VoiceChanger;
using Xunit;
using Object = UnityEngine.Object;

namespace VCAppBase.Tests
{
    /// <summary>
    /// PortAudio on the stand-in sound card, and the stand-in pitch shifter.
    /// </summary>
    public class NativeTests : SceneTest
    {
        [Fact]
        public void PortAudioManagerListsTheStandInDevice()
        {
            var manager = new GameObject("AudioManager").AddComponent<PortAudioManager>();
            Load();

            Assert.Contains("ALSA", manager.ApiList);
            Assert.Contains("stub", manager.InputDeviceNames);
            Assert.Contains("stub", manager.OutputDeviceNames);
            // No host API chosen: a name from the lists finds its device.
            Assert.Equal("stub", manager.GetInputDeviceByName("stub")?.Name);
            Assert.Equal("stub", manager.GetOutputDeviceByName("stub")?.Name);
        }

        [Fact]
        public void StreamPlayerCopiesTheCaptureFileToThePlaybackFileInRealTime()
        {
            // One second of 440 Hz at 44100 Hz is written as the capture input.
            WriteRaw("mic.raw", Sine(440, 1, 44100));
            Scenes.Build("loopback");
            var clock = Stopwatch.StartNew();
            Load();

            // 2 × 44100 bytes is one second of two-byte samples. The clock check below shows that
            // it arrived at about real-time pace, not all at once.
            Assert.True(WaitFor(() => new FileInfo("speaker.raw").Exists && new FileInfo("speaker.raw").Length >= 2 * 44100));
            Assert.InRange(clock.Elapsed.TotalSeconds, 0.8, 2.5);
            Quit();
            Assert.InRange(Frequency(ReadRaw("speaker.raw"), 44100), 430, 450);
        }

        [Fact]
        public void PitchShiftFilterAtPitch1Point5Turns440HzInto660Hz()
        {
            Scenes.Unity();
            Load();
            FilterThread thread = Object.FindObjectOfType<FilterThread>();
            Object.FindObjectOfType<PitchShiftFilter>().SetPitch(1.5f);
            thread.StartThread();

            float[] input = Sine(440, 1);
            var output = new List<float>();
            var block = new float[120];
            // Input goes in 120-sample blocks, the size of the block read back. A block is kept
            // only when GetOUtputData returns true, so output can lag behind input.
            for (int i = 0; i < input.Length; i += 120)
            {
                thread.SetInputData(input[i..(i + 120)]);
                // The sleep gives the filter thread time to work between feeding and reading.
                System.Threading.Thread.Sleep(1);
                if (thread.GetOUtputData(block)) output.AddRange(block);
            }

            // The first Rate / 2 samples are skipped so that start-up does not skew the measure;
            // 440 × 1.5 = 660, with 20 Hz either way allowed.
            Assert.InRange(Frequency(output.Skip(Rate / 2).ToArray()), 640, 680);
        }

        [Fact]
        public void CaptureRecordsTheStandInDeviceIntoAWavUntilQuit()
        {
            WriteRaw("mic.raw", Sine(440, 2, 44100));
            Scenes.Capture();
            Load();
            Input("wait 1");
            Quit();

            var wav = new Wav("capture.wav");
            // Two seconds of input were available, but only about one second is expected, 0.8 s to
            // 1.5 s of 44100 Hz samples, because Quit ends the recording.
            Assert.InRange(wav.Count, 44100 * 0.8, 44100 * 1.5);
            Assert.InRange(Frequency(wav.GetData().Select(x => (float)x).ToArray(), 44100), 430, 450);
        }

        [Fact]
        public void StreamRecorderRefusesToOpenWithoutADeviceOrAChannelCount()
        {
            var recorder = new GameObject("StreamRecorder").AddComponent<StreamRecorder>();
            Load();
            // A callback that only continues; nothing should open, so it is never meant to run.
            PaWrapper.PaStreamCallbackDelegate callback = (System.IntPtr input, System.IntPtr output, uint frameCount, ref PaStreamCallbackTimeInfo timeInfo, PaStreamCallbackFlags statusFlags, System.IntPtr userData) => PaStreamCallbackResult.Continue;

            // Neither a device nor a channel count is set.
            Assert.False(recorder.OpenDevice(callback));
            recorder.SelectedDeviceIndex = 0;
            // A device index alone is still refused while no channel count is given.
            Assert.False(recorder.OpenDevice(callback));
        }

        [Fact]
        public void PaStreamOrgCallsBackWithItsFramesPerBufferUntilDisposed()
        {
            // A second instance keeps PortAudio up, so only the disposed stream can stop.
            var other = new PaStreamOrg();
            // Mono 16-bit output on the first listed output device.
            var stream = new PaStreamOrg { OutputChannelCount = 1, SampleFormat = PaSampleFormat.Int16 };
            stream.SetOutDevice(PaStreamOrg.OutDevices[0]);
            var frameCounts = new System.Collections.Concurrent.ConcurrentQueue<uint>();
            Assert.Equal(PaError.NoError, stream.Open((System.IntPtr input, System.IntPtr output, uint frameCount, ref PaStreamCallbackTimeInfo timeInfo, PaStreamCallbackFlags statusFlags, System.IntPtr userData) =>
            {
                frameCounts.Enqueue(frameCount);
                return PaStreamCallbackResult.Continue;
            }));
            Assert.Equal(PaError.NoError, stream.Start());
            System.Threading.Thread.Sleep(300);
            stream.Dispose();
            // The count taken right after Dispose must equal the count 200 ms later, so no
            // callback may come once Dispose has returned.
            int calls = frameCounts.Count;
            System.Threading.Thread.Sleep(200);
            other.Dispose();

            Assert.Equal(calls, frameCounts.Count);
            // 5 ms at 44100 Hz, whatever the channel counts.
            Assert.All(frameCounts, n => Assert.Equal(220u, n));
        }
    }
}
