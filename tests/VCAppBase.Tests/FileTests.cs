/*
 * Checks file and buffer helpers by what they leave behind. A WAV stream is written, then read
 * back both as raw bytes and through Wav. The tests also cover Wav's padded reads, where
 * NativeRingBuffer puts values in its storage after a wrap, and TextUtil's one line per value.
 * Files go to relative paths in the working folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Fentevia;
using Fentevia.VCAppBase.Audio;
using Fentevia.VCAppBase.Audio.PortAudio.WavIO;
using Unity.Collections;
using Xunit;

namespace VCAppBase.Tests
{
    public class FileTests : SceneTest
    {
        [Fact]
        public void WavWriteStreamFillsInTheHeaderAtDisposeAndClampsSamples()
        {
            var stream = new WavWriteStream("out.wav", 24000, 1);
            stream.Write(new float[] { 0, 1000.7f, -1000, 40000, -40000 });
            stream.Write(new short[] { 7, -7 });
            stream.Dispose();

            byte[] bytes = File.ReadAllBytes("out.wav");
            // Five floats plus two shorts make seven 2-byte samples, so 14 data bytes follow the
            // 44-byte header. The RIFF size at offset 4 leaves out the first 8 bytes.
            Assert.Equal(44 + 14, bytes.Length);
            Assert.Equal("RIFF", Encoding.ASCII.GetString(bytes, 0, 4));
            Assert.Equal(bytes.Length - 8, BitConverter.ToInt32(bytes, 4));
            Assert.Equal("WAVEfmt ", Encoding.ASCII.GetString(bytes, 8, 8));
            Assert.Equal("data", Encoding.ASCII.GetString(bytes, 36, 4));
            var wav = new Wav("out.wav");
            Assert.Equal(24000u, wav.WavHeader.SampleRate);
            // 24000 samples a second × 2 bytes × 1 channel.
            Assert.Equal(48000u, wav.WavHeader.BytePerSec);
            Assert.Equal(2, wav.WavHeader.BlockSize);
            Assert.Equal(14u, wav.WavHeader.DataSize);
            // Floats are cut toward zero, so 1000.7 gives 1000, and are clamped to the short
            // range, so 40000 and -40000 become MaxValue and MinValue.
            Assert.Equal(new short[] { 0, 1000, -1000, short.MaxValue, short.MinValue, 7, -7 }, wav.GetData());
        }

        [Fact]
        public void WavGetDataPadsWithZerosPastTheEnd()
        {
            var wav = new Wav(1, 24000);
            wav.AddData(new short[] { 1, 2, 3 });

            // Reading starts at index 1: samples 2 and 3 exist, and the two past the end come back
            // as 0. A start of 3, equal to the sample count, gives null.
            Assert.Equal(new short[] { 2, 3, 0, 0 }, wav.GetData(1, 4));
            Assert.Null(wav.GetData(3, 1));
        }

        [Fact]
        public void NativeRingBufferWrapsPastItsEnd()
        {
            var ring = new NativeRingBuffer<int>(8, Allocator.Persistent);
            ring.Push(new[] { 1, 2, 3, 4, 5, 6 });
            ring.Push(new[] { 7, 8, 9, 10 });

            object boxed = ring;
            var storage = (NativeArray<int>)typeof(NativeRingBuffer<int>).GetField("_buffer", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(boxed);
            // The capacity is 8. The first push fills slots 0 to 5. The second puts 7 and 8 in
            // slots 6 and 7, then wraps 9 and 10 onto slots 0 and 1 over the 1 and 2. The ring is
            // boxed so that reflection can read its private _buffer.
            Assert.Equal(new[] { 9, 10, 3, 4, 5, 6, 7, 8 }, Enumerable.Range(0, 8).Select(i => storage[i]));
        }

        [Fact]
        public void TextUtilWritesALinePerItem()
        {
            File.WriteAllText("values.txt", "old content");
            TextUtil.Write(new[] { 1.5, 2.0, -3.0 }, "values.txt");

            // The old content is replaced, not appended to, and 2.0 is written as 2.
            Assert.Equal(new[] { "1.5", "2", "-3" }, File.ReadAllLines("values.txt"));
        }
    }
}
