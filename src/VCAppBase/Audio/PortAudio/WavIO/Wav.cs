/*
 * Holds 16-bit PCM samples with a RIFF/WAVE header and reads or writes them as a WAV file. Reading
 * takes the header fields in fixed order, expecting the fmt chunk right after the WAVE id and the
 * data chunk right after the fmt fields. Write recomputes the size fields from the sample count,
 * then emits the same fixed layout. Errors during reading or writing are caught and printed to the
 * console, leaving whatever was read or written so far.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System;

namespace Fentevia.VCAppBase.Audio.PortAudio.WavIO
{
    public class Wav
    {
        private Header _header;
        public Header WavHeader
        {
            get
            {
                return _header;
            }
        }
        private List<short> _data = new List<short>();

        //指定したファイルのWAVを読み込む
        public Wav(string filePath)
        {
            read(filePath);
        }

        //データを変更して書き込む時用
        public Wav(Header header, List<short> data)
        {
            // The list is stored as given, so later AddData calls also change the caller's list.
            _header = header;
            _data = data;
        }

        //チャンネル数とサンプリングレートを指定して新規作成する時用
        public Wav(ushort channels, uint sampleRate)
        {
            _header = default(Header);
            _data = new List<short>();
            _header.RiffID = Encoding.ASCII.GetBytes("RIFF");
            _header.WavID = Encoding.ASCII.GetBytes("WAVE");
            _header.FmtID = Encoding.ASCII.GetBytes("fmt ");
            _header.FmtSize = 16;
            _header.Format = 1;
            _header.Channels = channels;
            _header.SampleRate = sampleRate;
            _header.Bit = 16;
            // For example, 2 channels at 44100 Hz give 44100*2*16/8 = 176400 bytes per second and
            // a block size of 4.
            _header.BytePerSec = sampleRate * channels * _header.Bit / 8;
            _header.BlockSize = (ushort)(channels * _header.Bit / 8);
            _header.DataID = Encoding.ASCII.GetBytes("data");
        }

        /// <summary>
        /// データをアタッチするやつ
        /// </summary>
        /// <param name="data"></param>
        public void AddData(short[] data)
        {
            _data.AddRange(data);
        }

        /// <summary>
        /// 格納数確認
        /// </summary>
        public int Count
        {
            get { return _data.Count; }
        }

        /// <summary>
        /// Always returns count samples, padding past the end with zeros. For example, with 10
        /// samples, index 8 and count 5 gives 3 zeros after the 2 real samples. An index at or past
        /// the end returns null.
        /// </summary>
        public short[] GetData(int index, uint count)
        {
            if (index >= _data.Count)
                return null;

            List<short> data;
            // int plus uint is computed as long here, so a large count cannot overflow.
            if (index + count >= _data.Count)
            {
                long dCount = index + count - _data.Count;
                data = _data.GetRange(index, _data.Count - index);
                for (int i = 0; i < dCount; i++)
                {
                    data.Add(0);
                }
            }
            else
            {
                data = _data.GetRange(index, (int)count);
            }

            return data.ToArray();
        }

        public short[] GetData()
        {
            // An empty list gives null rather than an empty array.
            if (_data.Count <= 0)
                return null;

            return _data.ToArray();
        }

        //指定したファイルのWAVをデータを書き込む
        public void Write(string filePath)
        {
            // Each sample is 2 bytes. Size is the RIFF size, which is the file length minus 8 for
            // this 44-byte header. For example, 1000 samples give DataSize 2000 and Size 2036.
            _header.DataSize = (uint)(_data.Count * 2);
            _header.Size = 36 + _header.DataSize;

            try
            {

                // FileMode.Create replaces an existing file.
                using (FileStream fs = new FileStream(filePath, FileMode.Create, FileAccess.Write))
                using (BinaryWriter bw = new BinaryWriter(fs))
                {
                    //ファイル形式とサイズ書き込み
                    bw.Write(_header.RiffID);
                    bw.Write(_header.Size);
                    bw.Write(_header.WavID);

                    //チャンク(フォーマット情報：モノラルかステレオか)
                    bw.Write(_header.FmtID);
                    bw.Write(_header.FmtSize);
                    bw.Write(_header.Format);
                    bw.Write(_header.Channels);
                    bw.Write(_header.SampleRate);
                    bw.Write(_header.BytePerSec);
                    bw.Write(_header.BlockSize);
                    bw.Write(_header.Bit);

                    //チャンク(音データ)
                    bw.Write(_header.DataID);
                    bw.Write(_header.DataSize);

                    // Bytes divided by block size gives frames, and multiplying by channels gives
                    // samples. For example, stereo with 2000 bytes gives 2000/4*2 = 1000 samples.
                    uint length = (_header.DataSize / _header.BlockSize * _header.Channels);

                    for (int i = 0; i < length; i++)
                    {
                        bw.Write(_data[i]);
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }

        }

        //WAVを読み込む
        private void read(string filePath)
        {
            // Cleared first so that a failed read leaves only the samples read before the error.
            _data.Clear();

            try
            {
                using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                using (BinaryReader br = new BinaryReader(fs))
                {
                    //ファイル形式とサイズ読み込み
                    _header.RiffID = br.ReadBytes(4);
                    _header.Size = br.ReadUInt32();
                    //ファイル形式がWAVEか
                    _header.WavID = br.ReadBytes(4);

                    //チャンク(フォーマット情報：モノラルかステレオか)
                    _header.FmtID = br.ReadBytes(4);
                    _header.FmtSize = br.ReadUInt32();
                    _header.Format = br.ReadUInt16();
                    _header.Channels = br.ReadUInt16();
                    _header.SampleRate = br.ReadUInt32();
                    _header.BytePerSec = br.ReadUInt32();
                    _header.BlockSize = br.ReadUInt16();
                    _header.Bit = br.ReadUInt16();

                    //チャンク(音データ)
                    _header.DataID = br.ReadBytes(4);
                    _header.DataSize = br.ReadUInt32();

                    // Uses the same integer arithmetic as Write to turn DataSize into a sample
                    // count. The 4-byte ids read above are not checked.
                    uint length = (_header.DataSize / _header.BlockSize * _header.Channels);


                    for (int i = 0; i < length; i++)
                    {
                        var sample = br.ReadInt16();
                        _data.Add(sample);
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

    }

}
