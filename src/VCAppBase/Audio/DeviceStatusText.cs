/*
 * Shows a status line for the default controller: "Running" while the microphone is on, and
 * otherwise ready or incorrect settings depending on IsAvailable.
 */
using UnityEngine;
using TMPro;

namespace Fentevia.VCAppBase.Audio
{

    [DefaultExecutionOrder(100)]
    public class DeviceStatusText : MonoBehaviour
    {

        private IAudioController _audioController;

        [SerializeField] private TextMeshProUGUI _label;

        // Start is called before the first frame update
        void Start()
        {

            _audioController = AudioManagerBase.Instance.DefaultAudioController;

            // An availability change while running also rewrites the label, replacing "Running"
            // until the next start event.
            _audioController.OnAvailableChanged.AddListener(delegate()
            {
                if (_audioController.IsAvailable) _label.text = "Status: Ready to run";
                else _label.text = "Status: Incorrect device settings";
            });

            _audioController.OnMicrophoneStarted.AddListener(delegate ()
            {
                _label.text = "Status: Running";
            });

            _audioController.OnMicrophoneStopped.AddListener(delegate ()
            {
                if (_audioController.IsAvailable) _label.text = "Status: Ready to run";
                else _label.text = "Status: Incorrect device settings";
            });


            // Sets the initial text, since the events above only update it on later changes.
            if (_audioController.IsAvailable) _label.text = "Status: Ready to run";
            else _label.text = "Status: Incorrect device settings";
        }
    }
}
