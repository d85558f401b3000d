/*
 * Connects a toggle and a TMP text field to the default audio controller's RecordingFilter.
 * Turning the toggle on saves the typed name and starts recording, but only while the microphone
 * is running. Turning it off, or stopping the microphone, ends the recording. At start the field
 * shows the filter's current save name.
 */
using Fentevia.VCAppBase.SP;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Fentevia.VCAppBase.Audio;
using static Fentevia.VCAppBase.Log.Logger;

namespace Fentevia.VCAppBase.Filter
{
    public class RecordingController : MonoBehaviour
    {
        private IAudioController _audio;
        private RecordingFilter _rec;

        [SerializeField]
        private Toggle _toggle;

        [SerializeField]
        private TMP_InputField _input;

        private bool _isRunning;

        private void Start()
        {
            _audio = AudioManagerBase.Instance.DefaultAudioController;
            _rec = _audio.GetFilter<RecordingFilter>();

            // The flag tracks the microphone through its start and stop events, because the toggle
            // may only start a recording while it runs.
            _audio.OnMicrophoneStarted.AddListener(() => { _isRunning = true; });
            _audio.OnMicrophoneStopped.AddListener(()
                =>
            {
                _isRunning = false;
                _rec.StopRecording();
                _toggle.isOn = false;
            });

            _toggle.onValueChanged.AddListener(isOn =>
            {
                
                if (isOn)
                {
                    if (_isRunning)
                    {
                        _rec.SetSaveFile(_input.text);
                        if (!_rec.StartRecording())
                        {
                            // Clearing the toggle inside its own listener runs this listener again
                            // with false, which calls StopRecording; that returns at once because
                            // nothing became active.
                            _toggle.isOn = false;
                        }
                    }
                    else
                    {
                        Log.Logger.Push("マイクボタンを押してから，録音を開始してください", type: Log.LogType.WARNING);
                        _toggle.isOn = false;
                        return;
                    }
                }
                else
                {
                    _rec.StopRecording();
                }
            });
            _input.text = _rec.GetSaveFile();
        }
    }
}
