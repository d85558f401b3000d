/*
 * Connects a PortAudio stream to the shared filter thread. Awake registers the component with the
 * PortAudio manager, and Start gives the serialized stream the controller's channel count, sample
 * rate and shift length. StartMicrophone opens a duplex stream whose callback passes each block of
 * 16-bit input samples to the filter thread and writes the processed samples back out. PlayWav
 * opens an output-only stream that loops a given array through the filters. Start and the device
 * setters keep IsAvailable equal to the stream's support flag, and Stop closes the stream before
 * it waits for the filter thread.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using UnityEngine;
using static Fentevia.VCAppBase.Audio.AudioManagerBase;
using Logger = Fentevia.VCAppBase.Log.Logger;
using LogType = Fentevia.VCAppBase.Log.LogType;

namespace Fentevia.VCAppBase.Audio.PortAudio
{
    public class PaAudioIO : IAudioController
    {
        /// <summary>
        /// Taken from the AudioManagerBase singleton in Awake; the cast with as gives null unless
        /// that singleton is a PortAudioManager, and the next line then has nothing to call.
        /// </summary>
        private PortAudioManager _paManager;

        [SerializeField]
        private PaStream _stream;

        private void Awake()
        {
            _paManager = AudioManagerBase.Instance as PortAudioManager;
            _paManager.AddAudioController(this);
        }

        protected override void Start()
        {
            base.Start();

            // Takes the sample rate from the filter thread, so the stream runs at the rate the
            // filters process at.
            SetSampleRate(_filterThread.ProcessSampleRate);

            _stream.SetChannelNum(ChannelNum,false);
            _stream.SetSampleRate(SampleRate, false);
            _stream.SetShiftLength((uint)ShiftLength);

            // On each device update the sample rate goes back to the filter thread's rate, except
            // when the selected host API name contains ASIO or WASAPI; then the current rate is
            // kept.
            _paManager.OnUpdateDevices.AddListener(() =>
            {
                string hostApi = _paManager.SelectedApi;
                if (hostApi.Contains("ASIO") || hostApi.Contains("WASAPI"))
                {
                    return;
                }
                SetSampleRate(_filterThread.ProcessSampleRate);
            });

            _stream.CheckParam();

            // OnAvailableChanged fires only when the stream's support flag differs from the
            // current IsAvailable, not on every check.
            if (IsAvailable != _stream.IsSupported)
            {
                IsAvailable = _stream.IsSupported;
                OnAvailableChanged.Invoke();
            }

        }

        public override bool StartMicrophone()
        {
            _stream.SetShiftLength((uint)ShiftLength);
            _stream.SetSampleRate(SampleRate, false);

            // Allocated once per StartMicrophone and reused by every callback, so each callback
            // expects frameCount to fit in ShiftLength samples.
            short[] buffer = new short[_stream.ShiftLength];
            float[] tmpBuffer = new float[_stream.ShiftLength];

            // Runs on each PortAudio block: copies the block's 16-bit input, widens it to float,
            // feeds the filter thread, then writes the processed samples to output. It always
            // returns Continue, so only Stop ends the stream.
            PaWrapper.PaStreamCallbackDelegate d = (IntPtr input, IntPtr output, UInt32 frameCount, ref PaStreamCallbackTimeInfo timeInfo, PaStreamCallbackFlags statusFlags, IntPtr userData) =>
            {
                // バッファのデータを配列に格納
                Marshal.Copy(input, buffer, 0, (int)frameCount);

                // フレームに格納
                for (int i = 0; i < buffer.Length; i++)
                {
                    // The floats stay on the 16-bit scale, with no division by 32767, because the
                    // filters work on that scale.
                    tmpBuffer[i] = buffer[i];
                }

                _filterThread.SetInputData(tmpBuffer);
                // What the filter thread has not produced yet goes out as silence, not as the raw
                // input.
                Array.Clear(tmpBuffer, 0, tmpBuffer.Length);

                // 入力されたフレームを取り出し
                if (_filterThread.GetOUtputData(tmpBuffer))
                {
                    for (int i = 0; i < buffer.Length; i++)
                    {
                        float value = tmpBuffer[i];

                        // Clamps to the 16-bit range before the cast, e.g. 40000.7 becomes 32767
                        // and -33000 becomes -32768; values inside the range are truncated toward
                        // zero.
                        if (value > short.MaxValue)
                        {
                            value = short.MaxValue;
                        }

                        if (value < short.MinValue)
                        {
                            value = short.MinValue;
                        }
                        buffer[i] = (short)value;
                    }

                    Marshal.Copy(buffer, 0, output, (int)frameCount);
                }
                else
                {
                    // With no processed block ready, the buffer is zeroed, so the output is
                    // silence for that block.
                    Array.Clear(buffer, 0, buffer.Length);
                    Debug.LogWarning("not frame....................");
                }

                Marshal.Copy(buffer, 0, output, (int)frameCount);

                return PaStreamCallbackResult.Continue;
            };

            // The filter thread is started before the stream opens, because the callback may run
            // as soon as the stream plays.
            _filterThread.StartThread();

            // Open the stream(Microphone + AudioPlayBack)
            PaError err = _stream.OpenBoth(d);
            // True only if the stream opened; a failing Play below also turns it false.
            bool returnValue = (err == PaError.NoError);

            if (returnValue)
            {
                err = _stream.Play();

                if (err == PaError.NoError)
                {
                    Logger.Push("Start microphone");
                    // IsRunning and OnMicrophoneStarted are set only after both the open and the
                    // Play call succeed.
                    IsRunning = true;
                    OnMicrophoneStarted.Invoke();
                }
                else
                {
                    Logger.Error("Stream start : " + err);
                    returnValue = false;
                }
            }
            else
            {
                Logger.Push("Stream open : " + err, LogType.ERROR);
            }

            return returnValue;
        }

        public override bool PlayWav(float[] wav)
        {
            // The callback below loops wav endlessly; head is the index of the next sample to read
            // and is shared across callbacks through the closure.
            short[] buffer = new short[_stream.ShiftLength];
            int head = 0;

            PaWrapper.PaStreamCallbackDelegate d = (IntPtr input, IntPtr output, UInt32 frameCount, ref PaStreamCallbackTimeInfo timeInfo, PaStreamCallbackFlags statusFlags, IntPtr userData) =>
            {
                float[] frame = _filterThread.GetFrame();

                // バッファの末尾からフレームに格納
                int tail = wav.Length - head;
                // Wraps around the end of wav. With wav of 1000 samples, a 256-sample frame and
                // head 900, tail is 100: samples 900..999 fill the frame start and samples 0..155
                // fill the remaining 156.
                if (tail < frame.Length)
                {
                    for (int i = 0; i < tail; i++)
                    {
                        frame[i] = wav[i + head];
                    }
                    // 先頭から格納
                    int n = frame.Length - tail;
                    for (int i = 0; i < n; i++)
                    {
                        frame[i + tail] = wav[i];
                    }
                }
                else
                {
                    for (int i = 0; i < frame.Length; i++)
                    {
                        frame[i] = wav[i + head];
                    }
                }

                _filterThread.SetInputFrame(frame);

                float[] conv = _filterThread.GetOutputFrame();

                if (conv != null)
                {
                    // 入力されたフレームを取り出し
                    for (int i = 0; i < buffer.Length; i++)
                    {
                        // The filter output is scaled by 32767 before clamping, e.g. 0.5 becomes
                        // 16383.5 and is truncated to 16383.
                        float value = conv[i] * short.MaxValue;
                        if (value > short.MaxValue)
                        {
                            value = short.MaxValue;
                        }

                        if (value < short.MinValue)
                        {
                            value = short.MinValue;
                        }
                        buffer[i] = (short)value;
                    }

                    // The used frame goes back to the filter thread; when conv is null, nothing is
                    // written to output for this block.
                    _filterThread.ReleseFrame(conv);

                    Marshal.Copy(buffer, 0, output, (int)frameCount);
                }
                // Advances by one block and wraps. With wav of 1000, a buffer of 256 and head 900,
                // head becomes 1156 and then 156, which matches the wrapped copy above.
                head += buffer.Length;
                if (head > wav.Length)
                {
                    head -= wav.Length;
                }

                return PaStreamCallbackResult.Continue;
            };

            _filterThread.StartThread();

            // Open the stream(Microphone + AudioPlayBack)
            PaError err = _stream.OpenOutput(d);
            // The result reports only whether the output stream opened.
            bool returnValue = (err == PaError.NoError);

            if (err == PaError.NoError)
            {
                _stream.Play();

                return returnValue;
            }
            else
            {
                Debug.Log(err);
                return returnValue;
            }
        }

        public override async void Stop()
        {
            // The stream is closed first. Being async void, Stop returns to its caller before the
            // filter thread has stopped; IsRunning and OnMicrophoneStopped change only after that
            // await completes.
            _stream.Close();

            await _filterThread.Stop();

            Logger.Push("Audio is stopped. ");
            IsRunning = false;
            OnMicrophoneStopped.Invoke();
        }

        public override void SetInputDevice(string device, bool doCheck = false)
        {
            // The name is resolved through the manager, and the stream decides whether the device
            // is supported; IsAvailable follows that result as in Start.
            PaDevice paDevice = _paManager.GetInputDeviceByName(device);
            _stream.SetInputDevice(paDevice, doCheck);
            if (IsAvailable != _stream.IsSupported)
            {
                IsAvailable = _stream.IsSupported;
                OnAvailableChanged.Invoke();
            }
        }

        public override string GetInputDeviceName()
        {
            if (_stream.InputDevice != null)
            {
                return _stream.InputDevice.Name;
            }
            else
            {
                // NONE is returned when the stream has no input device.
                return "NONE";
            }
        }

        public override void SetOutputDevice(string device, bool doCheck = true)
        {
            PaDevice paDevice = _paManager.GetOutputDeviceByName(device);
            _stream.SetOutputDevice(paDevice, doCheck);
            if (IsAvailable != _stream.IsSupported)
            {
                IsAvailable = _stream.IsSupported;
                OnAvailableChanged.Invoke();
            }
        }

        public override string GetOutputDeviceName()
        {
            if (_stream.OutputDevice != null)
            {
                return _stream.OutputDevice.Name;
            }
            else
            {
                return "NONE";
            }
        }

        void OnDisable()
        {
            // Disabling the component closes the stream and stops the filter thread.
            Stop();
        }
    }
}
