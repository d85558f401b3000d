/*
 * Connects three sliders to the pitch shift filter. Each slider change is forwarded to the
 * matching setter and shown with two decimals. Listeners are added before the sliders receive the
 * filter's restored values, so loading a value that differs from the slider's current one pushes
 * it through the same path.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Fentevia.PitchShift
{
    // Script の実行順番を統一する。
    [DefaultExecutionOrder(100)]
    public class PitchShiftUI : MonoBehaviour
    {
        [SerializeField]
        private PitchShiftFilter _filter;
        [SerializeField]
        private Slider _pitchRatio;
        [SerializeField]
        private TextMeshProUGUI _pitchText;


        [SerializeField]
        private Slider _formant;
        [SerializeField]
        private TextMeshProUGUI _formantText;

        [SerializeField]
        private Slider _precision;
        [SerializeField]
        private TextMeshProUGUI _precisionText;

        private void Start()
        {
            // UI Sliderと機能を紐づけ
            _pitchRatio.onValueChanged.AddListener(x =>
            {
                _filter.SetPitch(x);
                _pitchText.text = x.ToString("F2");
            });

            _formant.onValueChanged.AddListener(x =>
            {
                _filter.SetFormant(x);
                _formantText.text = x.ToString("F2");
            });

            _precision.onValueChanged.AddListener(x =>
            {
                _filter.SetPrecision(x);
                _precisionText.text = x.ToString("F2");
            });

            // 前回設定を取得
            _pitchRatio.value = _filter.GetPitch();
            _formant.value = _filter.GetFormant();
            // The precision slider carries the 0 to 1 ratio that SetPrecision maps onto the
            // synthesis order.
            _precision.value = _filter.GetPrecision();
        }

        private void OnApplicationQuit()
        {
            // Listenerリリース
            _pitchRatio.onValueChanged.RemoveAllListeners();
            _formant.onValueChanged.RemoveAllListeners();
            _precision.onValueChanged.RemoveAllListeners();
        }
    }
}
