/*
 * Drives the default controller's microphone from a toggle. Switching on starts the microphone if
 * it is not running, switching off stops it if it is running, and an optional Animator's "IsOn"
 * flag follows the result. The controller's stop event also turns the toggle off, so stops from
 * elsewhere show up in the UI.
 */
using UnityEngine;
using UnityEngine.UI;

using Fentevia.VCAppBase.Log;

using Logger = Fentevia.VCAppBase.Log.Logger;
using LogType = Fentevia.VCAppBase.Log.LogType;

namespace Fentevia.VCAppBase.Audio
{
    ///<summary>
    ///マイクのON\OFFを制御するクラス
    ///</summary>
    public class MicUI : MonoBehaviour
    {

        private IAudioController _audioController;
        [SerializeField] private Toggle _micToggle;
        [SerializeField] private Animator _animator;

        // Start is called before the first frame update
        void Start()
        {
            _audioController = AudioManagerBase.Instance.DefaultAudioController;

            _micToggle.onValueChanged.AddListener(delegate (bool isOn)
            {
                if (!isOn)
                {
                    if (_audioController.IsRunning)
                    {
                        _audioController.Stop();
                    }
                    if (_animator != null) _animator?.SetBool("IsOn", false);
                }
                else
                {
                    if (!_audioController.IsRunning)
                    {
                        if (_audioController.StartMicrophone())
                        {
                            if (_animator != null) _animator?.SetBool("IsOn", true);
                        }
                        else
                        {
                            // Setting isOn to false re-enters this handler with isOn false, which
                            // skips Stop when nothing runs and clears the animator flag.
                            _micToggle.isOn = false;
                            Logger.Push("Start Microphone is failed. ", LogType.WARNING);
                        }
                    }
                }
            });

            _audioController.OnMicrophoneStopped.AddListener(delegate ()
            {
                // If the toggle is on, this runs the off branch above, where IsRunning decides
                // whether Stop is called.
                _micToggle.isOn = false;
            });
        }
    }
}
