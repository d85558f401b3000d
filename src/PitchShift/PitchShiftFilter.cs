/*
 * Runs audio buffers through the native pitch shifter via IAudioFilter and keeps the user's pitch,
 * formant, precision and quality settings. Start restores those settings from PlayerPrefs and
 * calls SetQuality. SetQuality initializes the native shifter with the required FilterThread's
 * shift length and sample rate, then reapplies formant and precision. OnApplicationQuit writes the
 * settings back. Every native call goes through one lock, so processing a buffer never overlaps a
 * setting change or a reinitialization inside the library.
 */
using UnityEngine;
using Fentevia.VCAppBase.Filter;

namespace Fentevia.PitchShift
{
    /// <summary>
    /// Pitch Shiftを使ったフィルタ
    /// </summary>
    /// <description>
    /// FilterThreadと一緒に使用する必要があります。
    /// </description>
    [RequireComponent(typeof(FilterThread))]
    public class PitchShiftFilter : MonoBehaviour, IAudioFilter
    {
        public bool IsActive { get; set; } = true;

        /// <summary>
        /// Shared by FilterProcess and every setter so that only one of them is inside the native
        /// library at a time.
        /// </summary>
        private object _lockObj = new object();

        // 状態保存用
        public float _pitchRatio = 1.0f;
        private float _formant = 1.0f;

        /// <summary>
        /// Current synthesis order. SetPrecision sets it between _minOrder and _maxOrder, and Start
        /// restores it from PlayerPrefs with _maxOrder as the default.
        /// </summary>
        private int _orderLimit = 30;

        [SerializeField]
        private int _maxOrder = 30;
        [SerializeField]
        private int _minOrder = 10;

        private FilterThread _filterThread;


        private QualityEnum _quality;

        private void Start()
        {
            // 前回設定を取得
            _pitchRatio = PlayerPrefs.GetFloat("Pitch", 1.0f);
            _formant = PlayerPrefs.GetFloat("Formant", 1.0f);
            _orderLimit = PlayerPrefs.GetInt("OrderLimit", _maxOrder);
            // The quality is stored as the enum's int, so a missing key gives Hight (0).
            _quality = (QualityEnum)PlayerPrefs.GetInt("Quality", (int)QualityEnum.Hight);

            // Must be assigned before SetQuality below, which reads the process shift length and
            // sample rate from it.
            _filterThread = GetComponent<FilterThread>();

            SetQuality((int)_quality);


            Debug.Log($"OrderLimit: {_orderLimit}");
        }

        public void Initialize()
        {
        }

        public void FilterProcess(float[] data)
        {
            lock (_lockObj)
            {
                PitchShiftDLL.Run(data, data.Length, 1);
            }
        }

        public void SetPitch(float ratio)
        {
            lock (_lockObj)
            {
                PitchShiftDLL.SetPitchRatio(ratio);
            }

            // Stored so that SetQuality can hand the current ratio to a reinitialization.
            _pitchRatio = ratio;
        }

        public float GetPitch()
        {
            return _pitchRatio;
        }

        public void SetFormant(float ratio)
        {
            lock (_lockObj)
            {
                PitchShiftDLL.SetSpectrumRatio(ratio);
            }

            _formant = ratio;
        }

        public float GetFormant()
        {
            return _formant;
        }

        //coef: [0.0,1.0] 
        public void SetPrecision(float ratio)
        {
            // Maps ratio linearly onto the order range and truncates toward zero. With 30 and 10,
            // ratio 0.5 gives 20*0.5+10 = 20, and 0.33 gives 16.6, so 16.
            uint _order = (uint)((_maxOrder - _minOrder) * ratio + _minOrder);

            lock (_lockObj)
            {
                PitchShiftDLL.SetSynthesisOrder(_order);
            }
            _orderLimit = (int)_order;
            Debug.Log(_orderLimit);
        }

        public float GetPrecision()
        {
            // Inverse of SetPrecision's mapping, used to place the slider. For example, order 20
            // gives (20-10)/(30-10) = 0.5.
            return (float)(_orderLimit - _minOrder) / (float)(_maxOrder - _minOrder);
        }

        public void SetQuality(int quality)
        {
            lock (_lockObj)
            {
                // Hight passes a correlation shift of 0.2 ms with step size 1, Middle 0.4 with 2,
                // and Low 0.8 with 2. A value outside the enum matches no case, so nothing is
                // reinitialized, but formant and order are still re-sent and the value is stored.
                switch ((QualityEnum)quality)
                {
                    case QualityEnum.Hight:
                        PitchShiftDLL.InitializePitchShift(_maxOrder, _filterThread.ProcessShiftLength, _filterThread.ProcessSampleRate, _pitchRatio, 0.2f, 1);
                        break;
                    case QualityEnum.Middle:
                        PitchShiftDLL.InitializePitchShift(_maxOrder, _filterThread.ProcessShiftLength, _filterThread.ProcessSampleRate, _pitchRatio, 0.4f, 2);
                        break;
                    case QualityEnum.Low:
                        PitchShiftDLL.InitializePitchShift(_maxOrder, _filterThread.ProcessShiftLength, _filterThread.ProcessSampleRate, _pitchRatio, 0.8f, 2);
                        break;
                }
                // The formant and the precision are reapplied because initialization leaves the
                // native spectrum ratio unset from this side and the synthesis order at the maximum.
                PitchShiftDLL.SetSpectrumRatio(_formant);
                PitchShiftDLL.SetSynthesisOrder((uint)_orderLimit);
            }

            _quality = (QualityEnum)quality;
        }

        public int GetQuality()
        {
            return (int)_quality;
        }

        /// <summary>
        /// Saves under the same keys Start reads, so the next launch restores these values.
        /// </summary>
        private void OnApplicationQuit()
        {
            //設定を保存
            PlayerPrefs.SetFloat("Pitch", _pitchRatio);
            PlayerPrefs.SetFloat("Formant", _formant);
            PlayerPrefs.SetInt("OrderLimit", _orderLimit);
            Debug.Log($"OrderLimit: {_orderLimit}");

            PlayerPrefs.SetInt("Quality", (int)_quality);
            PlayerPrefs.Save();
        }

        /// <summary>
        /// The member order fixes the ints 0, 1 and 2 that are stored in PlayerPrefs and passed
        /// between QualityUI and SetQuality.
        /// </summary>
        public enum QualityEnum
        {
            Hight,
            Middle,
            Low
        }

    }
}
