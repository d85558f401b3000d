/*
 * Abstract base for an audio controller component. Subclasses implement device selection,
 * microphone start, WAV playback and stop. This class provides filter lookup through an attached
 * FilterThread, availability and running flags, and start, stop and availability events. Device
 * names are restored from PlayerPrefs in Start and written back on application quit under the keys
 * "InputDevice" and "OutputDevice".
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

using Fentevia.VCAppBase.Log;
using Fentevia.VCAppBase.Filter;


namespace Fentevia.VCAppBase.Audio
{
    public abstract class IAudioController : MonoBehaviour
    {
        #region sub class

        public enum AudioStatus
        {
            Idle = 0,
            PlayingWav = 1,
            /// <summary>
            /// Implicitly 2, following PlayingWav.
            /// </summary>
            PlayingMic,
        }

        #endregion
        #region Fields

        [SerializeField] protected FilterThread _filterThread; // フィルタ処理を行うスレッド

        [SerializeField] protected int _queueMax = 3; // キューに格納する音声の数

        protected AudioStatus _status = AudioStatus.Idle; // 再生状態

        #endregion

        #region Methods

        public abstract void SetInputDevice(string device, bool doCheck = true);
        public abstract string GetInputDeviceName();

        public abstract void SetOutputDevice(string device, bool doCheck = true);
        public abstract string GetOutputDeviceName();

        public abstract bool StartMicrophone();

        public abstract bool PlayWav(float[] wav);

        public abstract void Stop();
        
        #region properties

        public IAudioFilter[] Filters
        {
            get
            {
                // Null when no FilterThread is assigned or it has no filter array yet;
                // FilterThread fills the array in its Awake.
                if (_filterThread?.Filters == null) return null;

                return _filterThread?.Filters;
            }
        }
        public T GetFilter<T>() where T : class
        {
            // Null when no filter is of type T or the Filters array is missing.
            var val = Filters?.FirstOrDefault(x => x is T);

            return val as T;
        }

        
        public UnityEvent OnMicrophoneStarted = new UnityEvent();
        public UnityEvent OnMicrophoneStopped = new UnityEvent();
        public UnityEvent OnAvailableChanged = new UnityEvent();

        /// <summary>
        /// デバイスが正しく指定されているか
        /// </summary>
        public bool IsAvailable { get; protected set; } = false;
        /// <summary>
        /// オーディオを実行中かどうか
        /// </summary>
        public bool IsRunning { get; protected set; } = false;

        #endregion

        protected virtual void Start()
        {
            string lastInput = PlayerPrefs.GetString("InputDevice", "NONE");
            // Restores the device with doCheck false; a name missing from PlayerPrefs falls back
            // to "NONE".
            SetInputDevice(lastInput, false);
            string lastOutput = PlayerPrefs.GetString("OutputDevice", "NONE");
            SetOutputDevice(lastOutput, false);
        }

        protected virtual void OnApplicationQuit()
        {
            // Whatever the subclass reports as the current device is saved, so the next Start
            // passes it back to SetInputDevice and SetOutputDevice.
            string latestInput = GetInputDeviceName();
            PlayerPrefs.SetString("InputDevice", latestInput);
            string latestOutput = GetOutputDeviceName();
            PlayerPrefs.SetString("OutputDevice", latestOutput);
            
            PlayerPrefs.Save();

            OnMicrophoneStarted.RemoveAllListeners();
            OnMicrophoneStopped.RemoveAllListeners();
            OnAvailableChanged.RemoveAllListeners();
        }

        #endregion
    }
}
