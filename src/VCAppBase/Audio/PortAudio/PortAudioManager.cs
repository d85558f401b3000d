/*
 * Enumerates PortAudio devices once and serves them to the rest of the app, filtered by a selected
 * host API. Awake initializes PortAudio, builds the input, output and API lists, and restores the
 * saved API from PlayerPrefs. It falls back to "ALL" when the saved name is not among the APIs
 * found. OnDestroy terminates PortAudio and saves the selection. The name lists and name lookups
 * honor SelectedApi, while lookups by id or index search the full lists. Each API change raises
 * OnUpdateDevices so listeners can reload device names.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace Fentevia.VCAppBase.Audio.PortAudio
{
    /// <summary>
    /// PortAudioを使った入出力管理
    /// </summary>
    // Script の実行順番を統一する。
    [DefaultExecutionOrder(-1000)]
    public class PortAudioManager : AudioManagerBase
    {
        /// <summary>
        /// "ALL" disables filtering. It is never added to ApiList, since that list holds only names
        /// reported by devices.
        /// </summary>
        public string SelectedApi { get; private set; } = "ALL";

        /// <summary>
        /// Returns the manager's own list, not a copy.
        /// </summary>
        public List<string> ApiList
        {
            get
            {
                return _apis;
            }
        }

        /// <summary>
        /// A new array is built on each read, so callers get a snapshot of the current filter.
        /// </summary>
        public override IReadOnlyCollection<string> InputDeviceNames
        {
            get
            {
                if (SelectedApi == "ALL")
                    return _inDevs.Select(x => x.Name).ToArray();

                return _inDevs.Where(x => x.ApiInfo.name == SelectedApi).Select(x => x.Name).ToArray();
            }
        }

        public override IReadOnlyCollection<string> OutputDeviceNames
        {
            get
            {
                if (SelectedApi == "ALL")
                    return _outDevs.Select(x => x.Name).ToArray();

                return _outDevs.Where(x => x.ApiInfo.name == SelectedApi).Select(x => x.Name).ToArray();
            }
        }

        private List<PaDevice> _inDevs = new List<PaDevice>();
        private List<PaDevice> _outDevs = new List<PaDevice>();
        private List<string> _apis = new List<string>();
        private bool _isInit = false;

        /// <summary>
        /// The name is not checked against ApiList. An unknown name makes the filtered name lists
        /// empty.
        /// </summary>
        public void SetHostApi(string name)
        {
            SelectedApi = name;
            OnUpdateDevices.Invoke();
        }

        /// <summary>
        /// Matches by substring and also requires the selected API, unless "ALL" is selected.
        /// </summary>
        public PaDevice GetInputDeviceByName(string name)
        {
            if (name == null)
            {
                return null;
            }
            // Returns the first match in PortAudio enumeration order. For example, "Mic" matches
            // any device whose name contains it, which matters when several APIs list the same
            // device.
            return _inDevs.Find(x => x.Name.Contains(name) && (SelectedApi == "ALL" || x.ApiInfo.name == SelectedApi));
        }

        public PaDevice GetOutputDeviceByName(string name)
        {
            if (name == null)
            {
                return null;
            }
            return _outDevs.Find(x => x.Name.Contains(name) && (SelectedApi == "ALL" || x.ApiInfo.name == SelectedApi));
        }

        public PaDevice GetInputDeviceById(int id)
        {
            return _inDevs.Find(x => x.Id == id);
        }

        public PaDevice GetOutputDeviceById(int id)
        {
            return _outDevs.Find(x => x.Id == id);
        }

        /// <summary>
        /// The index counts over all input devices regardless of SelectedApi, not over the filtered
        /// name list.
        /// </summary>
        public PaDevice GetInputDeviceByIndex(int index)
        {
            if (index >= _inDevs.Count || index < 0)
                return null;

            return _inDevs[index];
        }

        public PaDevice GetOutputDeviceByIndex(int index)
        {
            if (index >= _outDevs.Count || index < 0)
                return null;

            return _outDevs[index];
        }

        protected override void Awake()
        {
            base.Awake();
            Initiate();
        }

        protected override void OnDestroy()
        {
            // PortAudio is terminated only if initialization succeeded, and the returned error
            // code is logged.
            if (_isInit)
                Debug.Log($"{PaWrapper.Pa_Terminate()}");

            PlayerPrefs.SetString("HostApi", SelectedApi);
            PlayerPrefs.Save();
        }

        public bool Initiate()
        {
            if (_isInit)
            {
                Debug.Log("PortAudio is already initialized...");
                return true;
            }

            PaError err = PaWrapper.Pa_Initialize();

            // On failure the lists stay empty and _isInit stays false, so a later call retries
            // initialization.
            if (err != PaError.paNoError)
            {
                Debug.Log(err);
                return false;
            }

            // デバイス情報更新
            updateDeviceList();

            SelectedApi = PlayerPrefs.GetString("HostApi", "ALL");

            // The saved name may belong to an API no longer present, so "ALL" is used instead.
            if (!_apis.Contains(SelectedApi))
                SelectedApi = "ALL";
            // The lists were first announced under "ALL"; listeners rebuild them for the saved API.
            OnUpdateDevices.Invoke();

            // This is set only after the lists are built, because updateDeviceList returns early
            // once it is true. Devices are therefore enumerated once per manager.
            _isInit = true;
            return true;
        }

        private void updateDeviceList()
        {
            if (_isInit)
                return;

            _inDevs.Clear();
            _outDevs.Clear();
            _apis.Clear();

            // デバイス数取得
            int deviceCount = PaWrapper.Pa_GetDeviceCount();
            // PortAudio reports errors as negative counts. In that case the lists stay empty and
            // OnUpdateDevices is not raised here.
            if (deviceCount <= 0)
                return;

            for (int i = 0; i < deviceCount; i++)
            {
                PaDeviceInfo info = PaWrapper.GetDeviceInfo(i);
                // The id is the PortAudio device index. A device with both inputs and outputs is
                // added to both lists as the same instance.
                PaDevice dev = new PaDevice(i, info);

                if (info.maxInputChannels > 0)
                    _inDevs.Add(dev);
                if (info.maxOutputChannels > 0)
                    _outDevs.Add(dev);

                // API names are kept without duplicates, in the order they are first seen.
                if (!_apis.Contains(dev.ApiInfo.name))
                    _apis.Add(dev.ApiInfo.name);
            }

            OnUpdateDevices.Invoke();
        }

        public override void ShowDeviceList()
        {
            Log.Logger.Push("--- Input devices ---", Log.LogType.Info);

            for (int i = 0; i < _inDevs.Count; i++)
            {
                PaDevice device = _inDevs[i];
                // Input entries print the host API name, while output entries below print the
                // numeric HostApi.
                PaHostApiInfo apiInfo = PaWrapper.GetHostApiInfo(device.HostApi);
                Log.Logger.Push($"{device.Id}, {device.Name}, {device.InChNum}-ch, {device.DefaultSampleRate}, {apiInfo.name}", Log.LogType.Info);
            }

            Log.Logger.Push("--- Output devices ---", Log.LogType.Info);

            for (int i = 0; i < _outDevs.Count; i++)
            {
                PaDevice device = _outDevs[i];
                Log.Logger.Push($"{device.Name}, {device.OutChNum}-ch, {device.DefaultSampleRate}, {device.HostApi}", Log.LogType.Info);
            }
        }
    }
}
