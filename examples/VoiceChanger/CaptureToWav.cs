using System.Runtime.InteropServices;
using Fentevia.VCAppBase.Audio;
using Fentevia.VCAppBase.Audio.PortAudio;
using UnityEngine;

namespace VoiceChanger
{
    /// <summary>
    /// The "other class" that StreamRecorder asks for: opens it on the stand-in device and writes
    /// what it captures to a WAV file until quit.
    /// </summary>
    public class CaptureToWav : MonoBehaviour
    {
        [SerializeField] private StreamRecorder _recorder;
        [SerializeField] private string _device = "stub";
        [SerializeField] private string _file = "capture.wav";

        private WavWriteStream _wav;
        private readonly object _lock = new object();

        private void Start()
        {
            _recorder.SelectedDeviceIndex = PaStreamOrg.InDevices.FindIndex(x => x.Name == _device);
            _recorder.InCh = 1;
            _wav = new WavWriteStream(_file, _recorder.SampleRate, 1);

            bool opened = _recorder.OpenDevice((System.IntPtr input, System.IntPtr output, uint frameCount, ref PaStreamCallbackTimeInfo timeInfo, PaStreamCallbackFlags statusFlags, System.IntPtr userData) =>
            {
                var samples = new short[frameCount];
                Marshal.Copy(input, samples, 0, (int)frameCount);
                lock (_lock)
                {
                    _wav?.Write(samples);
                }
                return PaStreamCallbackResult.Continue;
            });
            Debug.Log(opened ? "Capturing to " + _file : "Capture did not start");
        }

        private void OnApplicationQuit()
        {
            _recorder.Close();
            lock (_lock)
            {
                _wav.Dispose();
                _wav = null;
            }
        }
    }
}
