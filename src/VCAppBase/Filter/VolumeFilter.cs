/*
 * An in-place filter that scales each sample by the square of _volume and adds up the squared
 * results, so the main thread can read a normalized level-meter value. One lock covers the
 * processing on the worker side, the volume setters and the meter read, since these run on
 * different threads.
 */
using UnityEngine;
using Fentevia.VCAppBase.Audio;

namespace Fentevia.VCAppBase.Filter
{

    [RequireComponent(typeof(FilterThread))]
    public class VolumeFilter : MonoBehaviour, IAudioFilter
    {
        // フィルタの有効無効
        public bool IsActive { get; set; } = true;

        [SerializeField] private float _volume = 1.0f;
        /// <summary>
        /// Limits for the Volume setter, and the endpoints that SetVolumeRate maps 0 and 1 onto.
        /// </summary>
        [SerializeField] private float _max = 2.0f;
        [SerializeField] private float _min = 0.0f;

        private float _maxDB;
        private float _power; // デシベル

        private float _sum = 0;
        private int _count = 0;

        private object _lockObj = new object();

        ///<summary>
        ///初期化関数
        ///</summary>
        public void Initialize()
        {

        }

        ///<summary>
        ///フィルタ処理
        ///</summary>
        public void FilterProcess(float[] data)
        {
            lock(_lockObj)
            {
                for (int i = 0; i < data.Length; ++i)
                {
                    data[i] *= _volume * _volume; // これは修正しないほうがいいかも

                    //전력 구하기
                    _sum += data[i] * data[i];
                }
                // _sum and _count keep growing until UpdatePower reads and resets them.
                _count += data.Length;
            }
        }

        private void Awake()
        {
        }

        public float Volume
        {
            get { return this._volume; }
            set
            {
                lock (_lockObj)
                {
                    if (value > _max) this._volume = _max;
                    else if (value < _min) this._volume = _min;
                    else this._volume = value;
                }
            }
        }

        /// <summary>
        /// 音量を0～1で設定する
        /// </summary>
        /// <param name="rate"></param>
        /// <returns></returns>
        public float SetVolumeRate(float rate)
        {
            // No clamp here: with min 0 and max 2, rate 0.5 gives 1.0 and rate 1.5 gives 3.0.
            float val = (_max - _min) * rate + _min;

            lock (_lockObj)
            {
                this._volume = val;
            }

            return val;
        }

        // Start is called before the first frame update
        void Start()
        {
            // 20 × log10(32767) ≈ 90.3 dB, the divisor that maps the level onto 0 to 1.
            _maxDB = 20f * Mathf.Log10(short.MaxValue);
            Debug.Log("max db " + _maxDB);
        }

        //전력구하기 
        public float UpdatePower()
        {
            float gain = 0;

            lock(_lockObj)
            {
                if (_count > 0 && _sum > 0)
                {
                    // This is the mean square since the previous call; the totals reset so each
                    // call covers only new samples.
                    gain = _sum / _count;
                    _sum = 0;
                    _count = 0;
                }
            }

            if (gain > 0)
            {
                // For example, a mean square of 1000 is 30 dB, and 30 / 90.3 ≈ 0.33; results
                // outside 0 to 1 are clamped below.
                _power = 10f * Mathf.Log10(gain) / _maxDB;
                if (_power < 0)
                {
                    _power = 0;
                }
                if (_power > 1)
                {
                    _power = 1;
                }
            }
            else
            {
                // No new samples, or only silence, reads as 0.
                _power = 0;
            }

            return _power;
        }
    }
}
