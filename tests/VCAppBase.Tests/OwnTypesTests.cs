/*
 * Drives the resampler, FilterThread, Wav and the Logger singleton from outside. It checks numbers
 * that only their inner buffers or headers could produce. The FilterThread tests start the scene
 * with the pitch shifter off or reconfigured, feed blocks, and poll frame counts with WaitFor,
 * because the work runs on its own thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fentevia.PitchShift;
using Fentevia.VCAppBase.Audio.PortAudio.WavIO;
using Fentevia.VCAppBase.Filter;
using Fentevia.VCAppBase.SP;
using UnityEngine;
using VoiceChanger;
using Xunit;
using Logger = Fentevia.VCAppBase.Log.Logger;
using Object = UnityEngine.Object;

namespace VCAppBase.Tests
{
    /// <summary>
    /// The rules of the own types (RingBuffer, Header), through their callers.
    /// </summary>
    public class OwnTypesTests : SceneTest
    {
        [Fact]
        public void ResamplingFrom48000To24000KeepsASinesFrequency()
        {
            // 48000 Hz is resampled to 24000 Hz, and input is fed in blocks of 480, the last
            // constructor argument.
            var resampling = new Resampling(48000, 24000, 100, 480);
            float[] input = Sine(1000, 3, 48000);
            var output = new List<float>();
            var block = new float[1000];
            for (int i = 0; i < input.Length; i += 480)
            {
                resampling.Run(input[i..(i + 480)]);
                // GetResampledData returns how many samples it wrote, so only that many are taken
                // from the block.
                int n = resampling.GetResampledData(block);
                output.AddRange(block.Take(n));
            }

            // Halving the rate halves the count: 3 s at 48000 Hz is 144000 samples, so at most
            // 72000 come out, and up to 480 may still be held back.
            Assert.InRange(output.Count, input.Length / 2 - 480, input.Length / 2);
            // The first 100 samples are skipped before checking for 1000 Hz within 10 Hz.
            Assert.InRange(Frequency(output.Skip(100).ToArray()), 990, 1010);
        }

        [Fact]
        public void FilterThreadCutsWholeFramesOutOfSetInputDataAsItsBufferGrows()
        {
            Scenes.Unity();
            Load();
            FilterThread thread = Object.FindObjectOfType<FilterThread>();
            // With the shift filter off, frames are expected to come out unchanged, so the ramp
            // can be compared sample by sample.
            Object.FindObjectOfType<PitchShiftFilter>().IsActive = false;
            thread.StartThread();

            float[] ramp = Enumerable.Range(0, 300).Select(i => (float)i).ToArray();
            for (int i = 0; i < 300; i += 100)
            {
                thread.SetInputData(ramp[i..(i + 100)]);
            }
            Assert.True(WaitFor(() => thread.GetInputFrameCount() == 0));
            // WaitFor only shows that the input is drained; the sleep gives the thread time to
            // finish the output.
            System.Threading.Thread.Sleep(100);

            // Two frames of 120 were cut; the last 60 samples wait for the next call.
            var output = new float[300];
            // NaN marks the slots GetOUtputData leaves untouched, so the check can show that only
            // 240 were filled.
            Array.Fill(output, float.NaN);
            thread.GetOUtputData(output);
            Assert.Equal(ramp[..240], output[..240]);
            Assert.All(output[240..], x => Assert.True(float.IsNaN(x)));

            // One call of more than one shift is cut into every frame it completes.
            thread.SetInputData(ramp);
            Assert.True(WaitFor(() => thread.GetOutputFrameCount() == 2));

            // After a shift change the frames have the new length, not that of the pooled ones.
            System.Threading.Tasks.Task stop = thread.Stop();
            Assert.True(WaitFor(() => stop.IsCompleted));
            // The thread is reconfigured only after Stop's task has completed, and then it is
            // started again.
            thread.SetProcessConfig(Rate, 0.01f);
            thread.StartThread();
            thread.SetInputData(ramp);
            Assert.True(WaitFor(() => thread.GetOutputFrameCount() == 1));
            // With 0.01 as the new setting a frame holds 240 samples, unlike the 120 used before.
            Assert.Equal(240, thread.GetOutputFrame().Length);
        }

        [Fact]
        public void WavWritesAFileAndReadsItBack()
        {
            short[] samples = Sine(440, 0.1).Select(x => (short)x).ToArray();
            var wav = new Wav(1, 24000);
            wav.AddData(samples);
            wav.Write("out.wav");

            var read = new Wav("out.wav");
            Assert.Equal(samples, read.GetData());
            Assert.Equal("RIFF", System.Text.Encoding.ASCII.GetString(read.WavHeader.RiffID));
            // Size counts from offset 8: the 36 other header bytes plus 2 per sample. The file is
            // 8 bytes longer, 44 plus the data.
            Assert.Equal(36u + (uint)samples.Length * 2, read.WavHeader.Size);
            // 24000 samples a second × 2 bytes for one channel.
            Assert.Equal(48000u, read.WavHeader.BytePerSec);
            Assert.Equal(44 + samples.Length * 2, new System.IO.FileInfo("out.wav").Length);
        }

        [Fact]
        public void OfTwoSingletonsTheOneThatWakesUpBesideTheOtherDestroysItself()
        {
            var first = new GameObject("Logger");
            first.AddComponent<Logger>();
            // Two Logger components, on separate GameObjects, both exist before Load wakes them.
            var second = new GameObject("Logger 2").AddComponent<Logger>();
            Load();

            Assert.Equal(second, Object.FindObjectsOfType<Logger>().Single());
            // The one created second is the one kept, and it is the one Instance points to.
            Assert.Equal(second, Logger.Instance);
            // Only the component goes; its GameObject stays.
            Assert.True(first != null);
            Logger.Push("hello");
            Player.Frame();
            // The kept instance still works: a pushed line appears in GetLog after one frame.
            Assert.Equal("hello", Logger.GetLog().Single().Text);
        }
    }
}
