/*
 * Fills two TextMeshPro dropdowns, input and output, with the manager's device names under a
 * leading "NONE" entry. It preselects the default controller's current devices and forwards later
 * choices to that controller. The lists are rebuilt on the manager's OnUpdateDevices, and both
 * dropdowns are locked between the controller's microphone start and stop events. The update
 * listener is stored so OnDestroy can remove it from the manager, which is looked up again there
 * instead of through Instance.
 */
using UnityEngine;
using UnityEngine.Events;

using TMPro;
using System.Linq;

using Fentevia.VCAppBase.Log;

using Logger = Fentevia.VCAppBase.Log.Logger;
using LogType = Fentevia.VCAppBase.Log.LogType;


namespace Fentevia.VCAppBase.Audio
{
    [DefaultExecutionOrder(100)]
    public class DeviceSelector : MonoBehaviour
    {

        /// <summary>
        /// Read from the manager in Start and used without a null check, so a controller must
        /// already be registered.
        /// </summary>
        private IAudioController _audioController;
        [SerializeField] private TMP_Dropdown _input;
        [SerializeField] private TMP_Dropdown _output;

        /// <summary>
        /// Holds the same delegate instance given to OnUpdateDevices, which RemoveListener needs in
        /// order to match it.
        /// </summary>
        private UnityAction _onUpdateDevices;

        // Start is called before the first frame update
        void Start()
        {
            _audioController = AudioManagerBase.Instance.DefaultAudioController;
            updateDevice();

            // デバイスが取得できた場合は初期値を設定し，コールバックを作成する
            if (AudioManagerBase.Instance.InputDeviceNames != null)
            {
                string device = _audioController.GetInputDeviceName();

                // Matches the first option whose text contains the stored name; no match gives -1.
                int index = _input.options.FindIndex(x => x.text.Contains(device));
                // Setting the value before AddListener keeps this preselection from being sent
                // back to the controller.
                _input.value = index;

                _input.onValueChanged.AddListener(delegate(int index)
                {
                    setInputDevice(index); // デバイスを設定する
                });
            }
            else 
                Logger.Push("Input device is not found. ", LogType.ERROR);

            if (AudioManagerBase.Instance.OutputDeviceNames != null)
            {
                // 保存されているデバイスから，コンボボックスをセットする
                string device = _audioController.GetOutputDeviceName();

                int index = _output.options.FindIndex(x => x.text.Contains(device));
                _output.value = index;

                _output.onValueChanged.AddListener(delegate (int index)
                {
                    setOutputDevice(index); // デバイスを設定する
                });
            }
            else
                Logger.Push("Output device is not found. ", LogType.ERROR);

            // オーディオデバイス更新時はリスト更新
            AudioManagerBase.Instance.OnUpdateDevices.AddListener(_onUpdateDevices = delegate ()
            {
                updateDevice();

                // Resets both dropdowns to "NONE" only when both lists have entries; if the
                // assignment fires the listeners, index 0 is passed on as a null device.
                if (_input.options.Count > 0 && _output.options.Count > 0)
                {
                    _input.value = 0;
                    _output.value = 0;
                }
            });

            // コールバック
            // マイクで計測中はコンボボックスを選択不可にする
            _audioController.OnMicrophoneStarted.AddListener(delegate ()
            {
                _input.interactable = false;
                _output.interactable = false;
            });

            // コールバック
            // マイクの実行が停止されたら，コンボボックスを選択可能にする
            _audioController.OnMicrophoneStopped.AddListener(delegate ()
            {
                _input.interactable = true;
                _output.interactable = true;
            });
        }

        private void updateDevice()
        {
            // コンボボックスのオプション情報を削除してから処理開始
            _input.ClearOptions();
            _output.ClearOptions();

            // 情報が取得できた場合はそれを追加する
            if (AudioManagerBase.Instance.InputDeviceNames != null)
            {
                var items = AudioManagerBase.Instance.InputDeviceNames.ToList();
                // Inserting "NONE" first puts each device at its list position plus one.
                items.Insert(0, "NONE");
                _input.AddOptions(items);
            }
            else
            {
                Logger.Push("Input device is not found. ", LogType.ERROR);
                // When a list is missing, the dropdown component is disabled and left empty after
                // ClearOptions.
                _input.enabled = false;
            }

            // 情報が取得できた場合はそれを追加する
            if (AudioManagerBase.Instance.OutputDeviceNames != null)
            {
                var items = AudioManagerBase.Instance.OutputDeviceNames.ToList();
                items.Insert(0, "NONE");
                _output.AddOptions(items);
            }
            else
            {
                Logger.Push("Output device is not found. ", LogType.ERROR);
                _output.enabled = false;
            }

        }

        private void setInputDevice(int index, bool doCheck = true)
        {
            var options = _input.options;
            // Index 0 ("NONE"), -1 and out-of-range indexes all clear the device by passing null;
            // the early return skips the name lookup.
            if (index <= 0 || index >= options.Count)
            {
                _audioController.SetInputDevice(null, doCheck);
                return;
            }

            _audioController.SetInputDevice(options[index].text, doCheck);
        }

        private void setOutputDevice(int index, bool doCheck = true)
        {
            var options = _output.options;
            if (index <= 0 || index >= options.Count)
            {
                _audioController.SetOutputDevice(null, doCheck);
                return;
            }

            _audioController.SetOutputDevice(options[index].text, doCheck);
        }

        /// <summary>
        /// The manager outlives a scene change, so its device updates must not reach this
        /// component's destroyed dropdowns.
        /// </summary>
        private void OnDestroy()
        {
            FindObjectOfType<AudioManagerBase>()?.OnUpdateDevices.RemoveListener(_onUpdateDevices);
        }
    }
}
