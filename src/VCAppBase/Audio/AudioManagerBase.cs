/*
 * Keeps the audio settings for the whole process and a list of registered audio controllers, and
 * exposes the settings through static accessors that read or write through Instance. The shift
 * length is derived from the sample rate and the shift time. It is computed once in Awake and
 * again whenever SetSampleRate changes the rate, so it stays consistent with the rate. Subclasses
 * supply the device name lists and the device-list display.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Events;

namespace Fentevia.VCAppBase.Audio
{

    public abstract class AudioManagerBase : DontDestroySingletonMonoBehaviour<AudioManagerBase>
    {

        [SerializeField] protected int _sampleRate = 44100;
        [SerializeField] protected float _shiftTime = 0.005f;
        [SerializeField] protected uint _channelNum = 1;
        /// <summary>
        /// Placeholder until Awake recomputes it from _sampleRate and _shiftTime.
        /// </summary>
        protected int _shiftLength = 1024;

        public UnityEvent OnUpdateDevices = new UnityEvent();

        protected List<IAudioController> _controllers = new List<IAudioController>();

        public void AddAudioController(IAudioController controller)
        {
            _controllers.Add(controller);
        }

        // 単一コントローラの実装用
        public IAudioController DefaultAudioController 
        { 
            get 
            {
                // Returns the first controller added, or null when none has been added yet.
                if (_controllers.Count <= 0) return null;
                return _controllers[0];
            }
        }
        

        public abstract IReadOnlyCollection<string> InputDeviceNames { get; }
        public abstract IReadOnlyCollection<string> OutputDeviceNames { get; }
        

        public static int SampleRate { get { return AudioManagerBase.Instance._sampleRate; } }

        public static void SetSampleRate(int samplerate)
        {
            AudioManagerBase.Instance._sampleRate = samplerate;
            // The shift length is refreshed here because it depends on the rate; the shift time
            // stays as it was.
            AudioManagerBase.Instance._shiftLength = CalculateShiftLength(samplerate, AudioManagerBase.Instance._shiftTime);
        }
        public static float ShiftTime { get { return AudioManagerBase.Instance._shiftTime; } }
        public static int ShiftLength { get { return AudioManagerBase.Instance._shiftLength; } }
        public static uint ChannelNum { get { return Instance._channelNum; } }

        #region デバッグ用
        public virtual void ShowDeviceList()
        {

        }



        #endregion

        protected override void Awake()
        {
            base.Awake();

            _shiftLength = CalculateShiftLength(_sampleRate, _shiftTime);
        }

        public static int CalculateShiftLength(int sampleRate, float shiftTime)
        {
            // Rounds up to whole samples: 44100 Hz × 0.005 s = 220.5, which gives 221.
            return Mathf.CeilToInt(sampleRate * shiftTime);
        }
    }
}
