/*
 * Writes 16-bit PCM WAV files. The constructor creates the file and reserves a zeroed header, and
 * each Write appends samples as 2-byte values. Dispose, or Close, must come last: it seeks back,
 * fills the RIFF header with sizes taken from the final file length, and closes the file.
 */
using System;
using System.IO;

namespace Fentevia.VCAppBase.Audio
{
    public class WavWriteStream : IDisposable
    {
        public string Name { get; private set; } = "None";

        public int SampleRate { get; private set; } = 44100;

        public int Channel { get; private set; } = 1;

        /// <summary>
        /// 44 bytes: 12 for the RIFF header, 24 for the fmt chunk and 8 for the data chunk header.
        /// </summary>
        private readonly int _headerSize = 44;

        private FileStream _stream;

        public WavWriteStream(string name, int sampleRate, int channel)
        {
            Name = name;
            SampleRate = sampleRate;
            Channel = channel;

            // FileMode.Create overwrites a file that already exists.
            _stream = new FileStream(name, FileMode.Create);

            for (int i = 0; i < _headerSize; i++)
            {
                _stream.WriteByte(0);
            }
        }

        /// <summary>
        /// WAVE でファイルに書き込む
        /// </summary>
        /// <param name="source">16 bit で量子化された音声データ</param>
        public void Write(float[] source)
        {
            // Expects samples on the 16-bit scale, not -1..1: 40000 becomes 32767 and -1.7 is
            // truncated to -1.
            short[] convertedData = new short[source.Length];

            byte[] byteArray = new byte[source.Length * 2];

            for (int i = 0; i < source.Length; i++)
            {
                if (source[i] > short.MaxValue)
                    convertedData[i] = short.MaxValue;
                else if (source[i] < short.MinValue)
                    convertedData[i] = short.MinValue;
                else
                    convertedData[i] = (short)source[i];

                BitConverter.GetBytes(convertedData[i]).CopyTo(byteArray, i * 2);
            }

            _stream.Write(byteArray, 0, byteArray.Length);
        }
        /// <summary>
        /// Shorts are written as they are, two bytes each, with no clamping.
        /// </summary>
        public void Write(short[] source)
        {
            byte[] byteArray = new byte[source.Length * 2];

            for (int i = 0; i < source.Length; i++)
            {
                BitConverter.GetBytes(source[i]).CopyTo(byteArray, i * 2);
            }

            _stream.Write(byteArray, 0, byteArray.Length);
        }

        public void Close()
        {
            Dispose();
        }

        public void Dispose()
        {
            // Must run after all Write calls, since the sizes below are taken from the current
            // stream length. After Close there is nothing left to do.
            if (!_stream.CanWrite) return;
            _stream.Seek(0, SeekOrigin.Begin);

            // RIFF
            byte[] riff = System.Text.Encoding.UTF8.GetBytes("RIFF");
            _stream.Write(riff, 0, 4);

            // ファイルサイズ
            byte[] chunkSize = BitConverter.GetBytes(_stream.Length - 8);
            _stream.Write(chunkSize, 0, 4);

            // WAVE
            byte[] wave = System.Text.Encoding.UTF8.GetBytes("WAVE");
            _stream.Write(wave, 0, 4);

            // fmt
            byte[] fmt = System.Text.Encoding.UTF8.GetBytes("fmt ");
            _stream.Write(fmt, 0, 4);

            // fmt チャンクのサイズ
            byte[] subChunk1 = BitConverter.GetBytes(16);
            _stream.Write(subChunk1, 0, 4);

            // フォーマット ID
            byte[] audioFormat = BitConverter.GetBytes((ushort)1);
            _stream.Write(audioFormat, 0, 2);

            // チャンネル数
            byte[] channnelCount = BitConverter.GetBytes(Channel);
            // Channel is an int, so GetBytes gives 4 bytes, and only the first 2 fill the field.
            _stream.Write(channnelCount, 0, 2);

            // サンプリング周波数
            byte[] sampleFreq = BitConverter.GetBytes(SampleRate);
            _stream.Write(sampleFreq, 0, 4);

            // バイト/秒 = サンプリング周波数 * バイト/ブロック
            byte[] bytePerSec = BitConverter.GetBytes(SampleRate * 2 * Channel);
            _stream.Write(bytePerSec, 0, 4);

            // ブロックサイズ = チャンネル数 * (ビット数 / 8)
            byte[] blockSize = BitConverter.GetBytes((ushort)(2 * Channel));
            _stream.Write(blockSize, 0, 2);

            // ビット数
            byte[] bitPerSample = BitConverter.GetBytes((ushort)16);
            _stream.Write(bitPerSample, 0, 2);

            // data
            byte[] data = System.Text.Encoding.UTF8.GetBytes("data");
            _stream.Write(data, 0, 4);

            // total bytes of samples
            byte[] subChunk2 = BitConverter.GetBytes(_stream.Length - _headerSize);
            // Data size is everything after the header, e.g. 2044 - 44 = 2000 for 1000 mono
            // samples.
            _stream.Write(subChunk2, 0, 4);

            _stream.Close();
        }
    }
}
