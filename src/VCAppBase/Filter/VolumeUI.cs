/*
 * Connects a slider to the controller's VolumeFilter and animates a bar from the filter's level
 * while the microphone runs. The slider value is passed as a 0 to 1 rate, and the label shows the
 * resulting volume with two decimals.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using Fentevia.VCAppBase.Audio;

namespace Fentevia.VCAppBase.Filter
{
    ///<summary>
    ///音量調整用クラスです
    ///</summary>
    public class VolumeUI : MonoBehaviour
    {
        #region Fields

        [SerializeField] private Slider _volumeSlider;
        [SerializeField] private TextMeshProUGUI _text;
        [SerializeField] private RectTransform _volumeBar;

        private IAudioController _audio;
        private VolumeFilter _vol; // 音量調整フィルタ

        /// <summary>
        /// Set and cleared by the controller's start and stop events; Update reads the meter only
        /// while it is true.
        /// </summary>
        private bool _isRunning;

        #endregion

        #region methods

        // Start is called before the first frame update
        private void Start()
        {
            // コントローラと音量調整フィルタを取得する
            _audio = AudioManagerBase.Instance.DefaultAudioController;
            _vol = _audio.GetFilter<VolumeFilter>();

            // 音量調整コールバックを追加
            _volumeSlider.onValueChanged.AddListener(delegate (float val)
            {
                float rate = _vol.SetVolumeRate(val);

                _text.text = rate.ToString("F2"); // 表示名を更新
            });

            _audio.OnMicrophoneStarted.AddListener(delegate()
            {
                _isRunning = true;
            });

            _audio.OnMicrophoneStopped.AddListener(delegate ()
            {
                _isRunning = false;
                // Collapses the bar to zero height when the microphone stops.
                _volumeBar.localScale = new Vector3(1, 0, 1);
            });
        }

        private void Update()
        {
            if( _isRunning )
            {
                float power = _vol.UpdatePower();

                var h = _volumeBar.localScale.y;
                if( h > power )
                {
                    // Falling: a 0.5 bar meeting level 0.2 is capped at 0.45, then eased to 0.5 ×
                    // 0.9 + 0.45 × 0.1 = 0.495.
                    if (h - power > 0.05f) power = h - 0.05f;
                    float acc = 0.1f;
                    power = _volumeBar.localScale.y * (1 - acc) + power * acc;
                }
                else
                {
                    // Rising: a 0.2 bar meeting level 0.8 is capped at 0.25, then averaged to
                    // 0.225.
                    if (power - h > 0.05f) power = h + 0.05f;
                    power = (power + h) * 0.5f;
                }

                _volumeBar.localScale = new Vector3(1, power, 1);
            }
        }

        #endregion
    }
}
