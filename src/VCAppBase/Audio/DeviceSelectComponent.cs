/*
 * Fills an input and an output dropdown from the manager's device name lists, each headed by a
 * "NONE" entry, and preselects the entry that matches the default controller's current device.
 * User choices go to that controller, after which a status image turns green or red depending on
 * IsAvailable. The dropdowns are locked while the microphone runs and rebuilt whenever the manager
 * raises OnUpdateDevices. That listener is kept in a field so OnDestroy can detach it.
 */
using System.Linq;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

using Fentevia.VCAppBase.Log;

using Logger = Fentevia.VCAppBase.Log.Logger;
using LogType = Fentevia.VCAppBase.Log.LogType;


namespace Fentevia.VCAppBase.Audio
{

    ///<summary>
    ///オーディオデバイス選択用のスクリプト。
    ///</summary>
    [DefaultExecutionOrder(100)]
    public class DeviceSelectComponent : MonoBehaviour
    {
        #region Fields

        /// <summary>
        /// Start uses this without a null check, so a controller must already be registered with
        /// the manager.
        /// </summary>
        private IAudioController _audioController;
        [SerializeField] private Dropdown _input;
        [SerializeField] private Dropdown _output;
        [SerializeField] private Image _statusImg;

        [SerializeField] private Button _showDeviceBtn;

        /// <summary>
        /// Keeps the exact delegate added to OnUpdateDevices, because RemoveListener needs that
        /// same instance in OnDestroy.
        /// </summary>
        private UnityAction _onUpdateDevices;

        #endregion

        #region Methods

        public void Start()
        {
            // オーディオ制御用クラスを取得
            _audioController = AudioManagerBase.Instance.DefaultAudioController;
            
            // デバイスリストを更新する
            UpdateDevice();

            // コールバック
            if (AudioManagerBase.Instance.InputDeviceNames != null)
            {
                string device = _audioController.GetInputDeviceName();

                // Picks the first option whose text contains the stored device name as a
                // substring; when none matches, FindIndex yields -1.
                int index = _input.options.FindIndex(x => x.text.Contains(device));
                // The value is set before the listener below is attached, so this initial
                // selection does not call SetInputDevice again.
                _input.value = index;

                _input.onValueChanged.AddListener(delegate (int index)
                {
                    setInputDevice(index); // デバイスを設定する
                });
            }
            else
                Logger.Push("Input device is not found. ", LogType.ERROR);


            // デバイスが取得できた場合は初期値を設定し，コールバックを作成する
            if (AudioManagerBase.Instance.OutputDeviceNames != null)
            {
                // 保存されているデバイスから，コンボボックスをセットする
                string device = _audioController.GetOutputDeviceName();

                int index = _output.options.FindIndex(x => x.text.Contains(device));
                // As with the input, assigning before AddListener keeps the initial selection from
                // being sent back to the controller.
                _output.value = index;

                _output.onValueChanged.AddListener(delegate (int index)
                {
                    setOutputDevice(index); // デバイスを設定する
                });
            }
            else
                Logger.Push("Output device is not found. ", LogType.ERROR);

            // コールバック
            // オーディオデバイス更新時はリスト更新
            AudioManagerBase.Instance.OnUpdateDevices.AddListener(_onUpdateDevices = delegate ()
            {
                UpdateDevice();

                // Both lists must be non-empty before resetting, since index 0 is the "NONE" entry
                // that UpdateDevice inserts; if these assignments fire the dropdown listeners,
                // index 0 maps to a null device.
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

            // コールバック
            // デバイス表示用ボタンを押下したら，デバイス確認窓を表示する
            _showDeviceBtn.onClick.AddListener(delegate ()
            {
                AudioManagerBase.Instance.ShowDeviceList();
            });


            // 計測中ならボックスを選択不可に設定
            if (_audioController.IsRunning)
            {
                // Covers a controller that is already running when this component starts, whose
                // start event would have come before these listeners were attached.
                _input.interactable = false;
                _output.interactable = false;
            }
        }

        public void UpdateDevice()
        {
            // コンボボックスのオプション情報を削除してから処理開始
            _input.ClearOptions();
            _output.ClearOptions();

            // 情報が取得できた場合はそれを追加する
            if (AudioManagerBase.Instance.InputDeviceNames != null)
            {
                var items = AudioManagerBase.Instance.InputDeviceNames.ToList();
                // Putting "NONE" at index 0 shifts every device to its list position plus one,
                // which setInputDevice relies on when it treats index 0 as no device.
                items.Insert(0, "NONE");
                _input.AddOptions(items);
            }
            else
            {
                Logger.Push("Input device is not found. ", LogType.ERROR);
                // Disables the dropdown component rather than making it non-interactable; Start
                // then logs the same error again for this side.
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
            // Index 0 ("NONE"), -1 from a failed match, and any index past the end of the list all
            // map to a null device.
            if(index <= 0 || index >= options.Count)
            {
                _audioController.SetInputDevice(null, doCheck);
            }
            else
            {
                _audioController.SetInputDevice(options[index].text, doCheck);
            }

            // Rechecked after every change, so the image shows the controller's state after this
            // selection.
            _statusImg.color = _audioController.IsAvailable ? Color.green : Color.red;
        }

        private void setOutputDevice(int index, bool doCheck = true)
        {
            var options = _output.options;
            if (index <= 0 || index >= options.Count)
            {
                _audioController.SetOutputDevice(null, doCheck);
            }
            else
            {
                _audioController.SetOutputDevice(options[index].text, doCheck);
            }

            _statusImg.color = _audioController.IsAvailable ? Color.green : Color.red;
        }

        private void OnApplicationQuit()
        {
            _showDeviceBtn.onClick?.RemoveAllListeners();
        }

        /// <summary>
        /// The manager outlives a scene change, so its device updates must not reach this
        /// component's destroyed dropdowns.
        /// </summary>
        private void OnDestroy()
        {
            FindObjectOfType<AudioManagerBase>()?.OnUpdateDevices.RemoveListener(_onUpdateDevices);
        }
        #endregion
    }
}
