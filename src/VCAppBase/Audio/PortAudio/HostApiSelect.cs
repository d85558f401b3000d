/*
 * Fills a legacy UI Dropdown with the host API names the PortAudioManager found and switches the
 * manager's API when the user picks one. The dropdown is locked while the microphone runs.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Fentevia.VCAppBase.Audio.PortAudio
{
    // Script の実行順番を統一する。
    [DefaultExecutionOrder(50)]
    public class HostApiSelect : MonoBehaviour
    {
        private PortAudioManager _manager;
        [SerializeField]
        private Dropdown _dd;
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

            // FindIndex gives -1 when SelectedApi is not in the list, as with "ALL", which is
            // never added to it. Because -1 is always below the option count, that -1 is still
            // assigned.
            int index = _manager.ApiList.FindIndex(x => x == _manager.SelectedApi);
            if (_dd.options.Count > index)
                _dd.value = index;

            _controller.OnMicrophoneStarted.AddListener(() => _dd.interactable = false);
            _controller.OnMicrophoneStopped.AddListener(() => _dd.interactable = true);
        }
    }
}
