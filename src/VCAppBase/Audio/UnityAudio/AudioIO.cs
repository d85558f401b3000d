/*
 * Runs the filter thread on Unity's own audio. The microphone records into a looping 10-second
 * AudioClip; Update polls the recording position, copies the clip and cuts the new samples into
 * frames for the filter thread. Unity's OnAudioFilterRead then takes processed frames into the
 * playing AudioSource. PlayWav instead loops a given array, topping the filter queue up to about
 * 100 ms of frames on each Update. _status selects both which source Update feeds and which stop
 * routine Stop runs, and Start must run first because it sets up the AudioSource.
 */
using UnityEngine;
using static Fentevia.VCAppBase.Audio.AudioManagerBase;

namespace Fentevia.VCAppBase.Audio.UnityAudio
{
    [RequireComponent(typeof(AudioSource))]
    public class AudioIO : IAudioController
    {


        /// <summary>
        /// マイクからの音声を取り込むバッファ
        /// </summary>
        private float[] _inputSoundBuffer;

        /// <summary>
        /// バッファサイズに関わる録音時間単位 秒
        /// デバイスによって異なります
        /// </summary>
        private const int _recTime = 10;

        private AudioSource _audio;

        private AudioClip _micClip;

        private string _selectedDevice;

        /// <summary>
        /// Index in _inputSoundBuffer of the next sample to hand to the filters; it wraps at the
        /// buffer end.
        /// </summary>
        private int _head;

        /// <summary>
        /// Running count of samples given to the filters, ShiftLength per frame.
        /// </summary>
        private int _convertedLength;
        /// <summary>
        /// Microphone position seen at the previous Update, used to measure how far recording
        /// moved.
        /// </summary>
        private int _oldPos;

        /// <summary>
        /// Running total of recorded samples, counted across wraps. With a 441000-sample buffer,
        /// _oldPos 440000 and pos 1000, it grows by 1000 + 1000 = 2000.
        /// </summary>
        private int _totalframe;

        private void Awake()
        {
            AudioManagerBase.Instance.AddAudioController(this);
        }

        protected override void Start()
        {
            base.Start();
            // Update does the microphone polling and the wav top-up once per rendered frame.
            Application.targetFrameRate = 60;

            _audio = GetComponent<AudioSource>();
            // Looping keeps the short streaming clip playing, so OnAudioFilterRead keeps being
            // called.
            _audio.loop = true;
        }

        protected override void OnApplicationQuit()
        {
            Stop();
            base.OnApplicationQuit();
        }

        public override void SetInputDevice(string device, bool doCheck = true)
        {
            _selectedDevice = device;
            bool wasAvailable = IsAvailable;

            // 使用可能か
            try
            {
                // Throws for an unknown device, which the catch turns into unavailable; the device
                // is also rejected when SampleRate lies outside its reported range; 0 and 0 mean
                // any rate.
                Microphone.GetDeviceCaps(_selectedDevice, out int minSampleRate, out int maxSampleRate);
                IsAvailable = true;

                // Checks the rate against the device's range, e.g. with caps 16000..48000 a
                // SampleRate of 44100 passes and 96000 fails.
                if ((minSampleRate != 0 || maxSampleRate != 0) && (SampleRate < minSampleRate || SampleRate > maxSampleRate))
                {
                    IsAvailable = false;
                }
            }
            catch (System.Exception e)
            {
                Debug.Log(e);
                IsAvailable = false;
            }

            // Listeners hear only real changes of availability.
            if (IsAvailable != wasAvailable) OnAvailableChanged.Invoke();
        }

        public override string GetInputDeviceName()
        {
            return _selectedDevice;
        }

        public override void SetOutputDevice(string device, bool doCheck = true)
        {
            Debug.Log("Unity can not select output device.");
        }

        public override string GetOutputDeviceName()
        {
            // Unity cannot choose an output device, so this reports the selected input device
            // name.
            return _selectedDevice;
        }

        /// <summary>
        /// マイク入力を開始
        /// </summary>
        /// <returns></returns>
        public override bool StartMicrophone()
        {
            // Ends any running microphone or wav session before a new one starts; an unavailable
            // device then returns false without starting.
            Stop();

            if (!IsAvailable)
            {
                return false;
            }

            bool returnValue = true;

            try
            {
                _head = 0;
                // Records in a loop of _recTime seconds; the copy buffer holds the whole clip,
                // e.g. 10 s mono at 44100 Hz gives 441000 floats.
                _micClip = Microphone.Start(_selectedDevice, true, _recTime, SampleRate);

                _inputSoundBuffer = new float[_micClip.samples * _micClip.channels];

                // A 1024-sample streaming clip that only keeps the source playing; its audio is
                // replaced in OnAudioFilterRead.
                _audio.clip = AudioClip.Create("Conv wav", 1024, (int)ChannelNum, SampleRate, true);
                _audio.Play();

                // Busy-waits on the main thread until the microphone reports a position above 0,
                // so Update never starts reading an empty recording.
                while (Microphone.GetPosition(_selectedDevice) <= 0)
                {
                }

                _filterThread.StartThread();
                _status = AudioStatus.PlayingMic;
                IsRunning = true;
                OnMicrophoneStarted.Invoke();
            }
            catch (System.Exception e)
            {
                Debug.LogWarning(e.Message);
                returnValue = false;
            }

            return returnValue;
        }

        /// <summary>
        /// WAV出力(バッファ取得OSの場合)
        /// </summary>
        /// <param name="wav"></param>
        /// <returns></returns>
        public override bool PlayWav(float[] wav)
        {
            Stop();
            _head = 0;
            _inputSoundBuffer = wav;
            // The wav path uses a mono clip whatever ChannelNum is; IsRunning and
            // OnMicrophoneStarted are not touched here.
            _audio.clip = AudioClip.Create("Conv wav", 1024, 1, SampleRate, true);
            _audio.Play();

            _filterThread.StartThread();
            _status = AudioStatus.PlayingWav;

            return true;
        }

        public override void Stop()
        {
            switch (_status)
            {
                case AudioStatus.Idle:
                    break;

                case AudioStatus.PlayingWav:
                    StopWav();
                    break;

                case AudioStatus.PlayingMic:
                    StopMicrophone();
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// プロセスの停止処理
        /// </summary>
        public async void StopMicrophone()
        {
            // _status goes Idle before the await, so Update stops feeding frames at once;
            // IsRunning clears only after the filter thread has stopped.
            if (_status == AudioStatus.Idle)
            {
                return;
            }

            Microphone.End(_selectedDevice);

            _audio.Stop();
            _audio.clip = null;
            _micClip = null;
            _status = AudioStatus.Idle;

            await _filterThread.Stop();
            IsRunning = false;
            OnMicrophoneStopped.Invoke();

            Debug.Log("終了しました");
        }

        /// <summary>
        /// プロセスの停止処理
        /// </summary>
        public async void StopWav()
        {
            // Acts only while a wav is playing, so a call in another state does nothing.
            if (_status != AudioStatus.PlayingWav)
            {
                return;
            }

            _audio.Stop();
            _audio.clip = null;
            _status = AudioStatus.Idle;

            await _filterThread.Stop();

            Debug.Log("終了しました");
        }


        /// <summary>
        /// Feeds the filters from the ring buffer: while more than ShiftLength samples lie between
        /// _head and the microphone position pos, it fills a frame from _head, with wrap, scales
        /// it, queues it and advances _head.
        /// </summary>
        private void Conversion(float[] buffer, int pos)
        {
            int c = 0;
            // The comparison is strict, so exactly ShiftLength waiting samples stay until a later
            // Update.
            while (GetDataLength(buffer.Length, _head, pos) > ShiftLength)
            {
                float[] frame = _filterThread.GetFrame();

                // フレームの末尾よりもバッファの末尾の方が短い場合はデータコピーに問題が発生して
                // AccessViolationExceptionが発生することがある。
                int tail = buffer.Length - _head;
                if (tail < frame.Length)
                {
                    System.Array.Copy(buffer, _head, frame, 0, tail);
                    System.Array.Copy(buffer, 0, frame, tail, frame.Length - tail);
                }
                else
                {
                    System.Array.Copy(buffer, _head, frame, 0, frame.Length);
                }

                // The filters take samples on the 16-bit scale; the microphone gives -1..1.
                for (int i = 0; i < frame.Length; i++)
                    frame[i] *= short.MaxValue;
                _filterThread.SetInputFrame(frame);

                c++;
                _head += frame.Length;
                // Wraps the read index, e.g. with a 441000 buffer and a 256 frame, _head 440900
                // goes to 441156 and then to 156.
                if (_head > buffer.Length)
                {
                    _head -= buffer.Length;
                }
            }

            _convertedLength += c * ShiftLength;
        }

        private void Update()
        {
            switch (_status)
            {
                case AudioStatus.Idle:
                    break;

                case AudioStatus.PlayingWav:
                    {
                        // 100ms分のバッファを追加
                        int pos = _filterThread.GetOutputFrameCount();
                        // Number of frames in 100 ms, truncated: at 44100 Hz with ShiftLength
                        // 1024, 4410 / 1024 gives 4. Only when fewer than that are queued does the
                        // loop add that many frames.
                        int length = (int)(0.1 * SampleRate / ShiftLength);

                        if (pos < length)
                        {
                            while (length-- > 0)
                            {
                                float[] frame = _filterThread.GetFrame();

                                // フレームの末尾よりもバッファの末尾の方が短い場合はデータコピーに問題が発生して
                                // AccessViolationExceptionが発生することがある。
                                int tail = _inputSoundBuffer.Length - _head;
                                if (tail < frame.Length)
                                {
                                    System.Array.Copy(_inputSoundBuffer, _head, frame, 0, tail);
                                    System.Array.Copy(_inputSoundBuffer, 0, frame, tail, frame.Length - tail);
                                }
                                else
                                {
                                    System.Array.Copy(_inputSoundBuffer, _head, frame, 0, frame.Length);
                                }

                                for (int i = 0; i < frame.Length; i++)
                                    frame[i] *= short.MaxValue;
                                _filterThread.SetInputFrame(frame);
                                _head += frame.Length;
                                if (_head > _inputSoundBuffer.Length)
                                {
                                    _head -= _inputSoundBuffer.Length;
                                }
                            }
                        }
                        break;
                    }

                case AudioStatus.PlayingMic:
                    {
                        int pos = Microphone.GetPosition(_selectedDevice);

                        // A negative position means no usable recording position, so nothing is
                        // read this frame.
                        if (pos < 0)
                        {
                            break;
                        }

                        // An unchanged position means no new samples since the last read.
                        if (_head == pos)
                        {
                            break;
                        }
                        // The whole clip is copied from offset 0 each time; Conversion then reads
                        // only the part between _head and pos.
                        _micClip.GetData(_inputSoundBuffer, 0);

                        Conversion(_inputSoundBuffer, pos);

                        if (pos < _oldPos)
                        {
                            _totalframe += _inputSoundBuffer.Length - _oldPos + pos;
                        }
                        else
                        {
                            _totalframe += pos - _oldPos;
                        }

                        _oldPos = pos;

                        break;
                    }

                default:
                    break;
            }
        }

        /// <summary>
        /// Counts the samples from head up to tail in a ring, e.g. length 1000, head 900, tail 100
        /// gives 200. When head equals tail, the result is the full buffer length.
        /// </summary>
        private static int GetDataLength(int bufferLength, int head, int tail)
        {
            if (head < tail)
            {
                return tail - head;
            }
            else
            {
                return bufferLength - head + tail;
            }
        }

        private void OnAudioFilterRead(float[] data, int channels)
        {
            // Runs on Unity's audio thread. With no processed frame ready, data is left as Unity
            // passed it.
            float[] outputFrame = _filterThread.GetOutputFrame();

            if (outputFrame != null)
            {
                // Back from the filters' 16-bit scale to the -1..1 that Unity plays.
                for (int i = 0; i < outputFrame.Length; i++)
                    data[i] = outputFrame[i] / short.MaxValue;
                _filterThread.ReleseFrame(outputFrame);
            }
            else
            {
                Debug.LogWarning("フレームが見つかりません");
            }
        }
    }
}
