/*
 * Drives a recording toggle with a legacy InputField, a name button and an optional Animator. The
 * button turns the typed text into a path under ./wav/. The toggle starts recording to that path
 * while the microphone runs, and sets the animator's IsOn flag to match.
 */
using Fentevia.VCAppBase.SP;
using System.IO;
using System.IO.Compression;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Fentevia.VCAppBase.Audio;
using static Fentevia.VCAppBase.Log.Logger;

namespace Fentevia.VCAppBase.Filter
{
    public class RecordingUI : MonoBehaviour
    {
        /// <summary>
        /// dir = "root/" のような文字列末尾に"/"で終わる形
        /// </summary>
        private string _dir = "./wav/";

        private IAudioController _audio;
        private RecordingFilter _rec;

        [SerializeField]
        private Toggle _toggle;

        [SerializeField]
        private InputField _input;

        [SerializeField]
        private Button _setName;

        [SerializeField]
        private Animator _animator;

        private bool _isRunning;
        /// <summary>
        /// Path passed to StartRecording. Start sets it to a timestamp name, and each press of the
        /// name button replaces it.
        /// </summary>
        private string _file;

        private void Start()
        {
            _audio = AudioManagerBase.Instance.DefaultAudioController;
            _rec = _audio.GetFilter<RecordingFilter>();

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
                        if (!_rec.StartRecording(_file))
                        {
                            _toggle.isOn = false;
                            // Returning here skips the animator, so the animator shows recording
                            // only when a file was actually opened.
                            return;
                        }

                        _animator?.SetBool("IsOn", true);
                    }
                    else
                    {
                        Log.Logger.Push("マイクボタンを押してから，録音を開始してください", type: Log.LogType.WARNING);
                        _toggle.isOn = false;
                    }
                }
                else
                {
                    _rec.StopRecording();
                    _animator?.SetBool("IsOn", false);
                }
            });

            _setName.onClick.AddListener(() =>
            {
                // An empty field is filled with a timestamp, so a name is always produced.
                if (_input.text == "")
                {
                    _input.text = nameFromTime();
                }

                // GetFileName drops any directory the user typed, so "a/b" becomes "b.wav" and the
                // file always lands in _dir.
                string name = Path.GetFileName(_input.text) + ".wav";

                // A clash appends a timestamp, so "take.wav" becomes "take" plus yyyyMMddHHmmss
                // plus ".wav". StartRecording still adds a " (n)" suffix if that name exists too.
                if (File.Exists(_dir + name))
                {
                    name = Path.GetFileNameWithoutExtension(name) + nameFromTime() + ".wav";
                }

                _file = _dir + name;
            });

            _input.text = nameFromTime();
            _file = _dir + _input.text + ".wav";
        }

        private string nameFromTime()
        {
            return System.DateTime.Now.ToString("yyyyMMddHHmmss");
        }
    }
}
