/*
 * Same behavior as HostApiSelect but for a TextMeshPro dropdown. Options come from the manager's
 * API list, a selection calls SetHostApi, and the control is disabled between microphone start and
 * stop.
 */
using UnityEngine;
using TMPro;

namespace Fentevia.VCAppBase.Audio.PortAudio
{
    // Script の実行順番を統一する。
    [DefaultExecutionOrder(50)]
    public class HostApiSelector : MonoBehaviour
    {
        private PortAudioManager _manager;
        [SerializeField]
        private TMP_Dropdown _dd;
        private IAudioController _controller;

        private void Start()
        {
            _manager = AudioManagerBase.Instance as PortAudioManager;
            _controller = _manager.DefaultAudioController;

            _dd.ClearOptions();
            if (_manager.ApiList.Count > 0)
                _dd.AddOptions(_manager.ApiList);

            _dd.onValueChanged.AddListener(x =>
            {
                _manager.SetHostApi(_manager.ApiList[x]);
            });

            // Setting the value after the listener is attached fires SetHostApi when it changes
            // the selection. An index of -1, for example with "ALL" selected, still passes the
            // check below.
            int index = _manager.ApiList.FindIndex(x => x == _manager.SelectedApi);
            if (_dd.options.Count > index)
                _dd.value = index;

            _controller.OnMicrophoneStarted.AddListener(() => _dd.interactable = false);
            _controller.OnMicrophoneStopped.AddListener(() => _dd.interactable = true);
        }
    }
}
