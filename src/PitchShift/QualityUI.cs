/*
 * Shows the pitch filter's quality as three toggles and locks them while the microphone runs.
 * Start reads the quality the filter restored and switches on the matching toggle before any
 * listener exists, so this initial selection does not call SetQuality again. Afterwards, only a
 * toggle turning on applies its quality and reinitializes the shifter. The default audio
 * controller's microphone start and stop events disable and re-enable the toggles and show or hide
 * _disableImg, which starts hidden.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Fentevia.VCAppBase;
using Fentevia.VCAppBase.Audio;

namespace Fentevia.PitchShift
{
    // Script の実行順番を統一する。
    [DefaultExecutionOrder(100)]
    public class QualityUI : MonoBehaviour
    {
        private IAudioController _audioController;

        [SerializeField]
        private PitchShiftFilter _filter;
        [SerializeField]
        private Toggle _hightToggle;
        [SerializeField]
        private Toggle _middleToggle;
        [SerializeField]
        private Toggle _lowToggle;

        [SerializeField]
        private Image _disableImg;

        [SerializeField]
        private TextMeshProUGUI _precisionText;

        // Start is called before the first frame update
        void Start()
        {
            _audioController = AudioManagerBase.Instance.DefaultAudioController;

            // 前回設定を取得
            var quality = _filter.GetQuality();

            // Any value other than Hight or Middle selects Low. For Middle and Low the Hight
            // toggle is also switched off explicitly.
            switch ((PitchShiftFilter.QualityEnum)quality)
            {
                case PitchShiftFilter.QualityEnum.Hight:
                    _hightToggle.isOn = true;
                    break;
                case PitchShiftFilter.QualityEnum.Middle:
                    _middleToggle.isOn = true;
                    _hightToggle.isOn = false;
                    break;
                default:
                    _lowToggle.isOn = true;
                    _hightToggle.isOn = false;
                    break;
            }


            _hightToggle.onValueChanged.AddListener(x =>
            {
                // A toggle turning off sends false and is ignored, so a switch from one quality to
                // another applies only the newly chosen one.
                if (x == true)
                    _filter.SetQuality((int)PitchShiftFilter.QualityEnum.Hight);
            });

            _middleToggle.onValueChanged.AddListener(x =>
            {
                if (x == true)
                    _filter.SetQuality((int)PitchShiftFilter.QualityEnum.Middle);
            });

            _lowToggle.onValueChanged.AddListener(x =>
            {
                if (x == true)
                    _filter.SetQuality((int)PitchShiftFilter.QualityEnum.Low);
            });

            // While the microphone is stopped the quality may change again, and the overlay image
            // is hidden.
            _audioController.OnMicrophoneStopped.AddListener(() =>
           {
               _hightToggle.interactable = true;
               _middleToggle.interactable = true;
               _lowToggle.interactable = true;
               _disableImg.gameObject.SetActive(false);
           });

            // Quality changes reinitialize the native shifter, and the toggles are locked for as
            // long as the microphone runs.
            _audioController.OnMicrophoneStarted.AddListener(() =>
            {
                _hightToggle.interactable = false;
                _middleToggle.interactable = false;
                _lowToggle.interactable = false;
                _disableImg.gameObject.SetActive(true);
            });

            _disableImg.gameObject.SetActive(false);
        }

        private void OnApplicationQuit()
        {
            // Listenerリリース
            _hightToggle.onValueChanged.RemoveAllListeners();
            _middleToggle.onValueChanged.RemoveAllListeners();
            _lowToggle.onValueChanged.RemoveAllListeners();

        }

    }
}
