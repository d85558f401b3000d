/*
 * Writes audio that passes through the filter chain to a WAV file. FilterProcess appends each
 * sample buffer to the open WavWriteStream, StartRecording opens a new stream under a file name
 * that does not clash, and StopRecording disposes it. The lock shared by FilterProcess and
 * StopRecording keeps a buffer from being written while the stream is being closed. The save name
 * is loaded from PlayerPrefs in Awake and stored back on quit.
 */
using System;

using Fentevia.VCAppBase.Audio;

using UnityEngine;
using static Fentevia.VCAppBase.Log.Logger;

namespace Fentevia.VCAppBase.Filter
{
    [RequireComponent(typeof(FilterThread))]
    public class RecordingFilter : MonoBehaviour , IAudioFilter
    {
        private FilterThread _filterThread;

        private WavWriteStream _wavStream;

        private string _saveFile;

        private object _lockObj = new object();

        public bool IsActive { get; set; }

        private void Awake()
        {
            _saveFile = PlayerPrefs.GetString("RecFile", null);
            // A missing or empty saved name falls back to the current time as yyyyMMddHHmmss, with
            // no extension; SetSaveFile is what adds .wav.
            if (_saveFile == null || _saveFile == "")
            {
                DateTime now = DateTime.Now;
                _saveFile = now.ToString("yyyyMMddHHmmss");
            }
        }

        private void OnApplicationQuit()
        {
            if (IsActive)
            {
                StopRecording();
            }

            PlayerPrefs.SetString("RecFile", _saveFile);
        }

        private void Start()
        {
            _filterThread = GetComponent<FilterThread>();
        }

        public void Initialize()
        {
        }

        public void FilterProcess(float[] data)
        {
            lock (_lockObj)
            {
                if (_wavStream != null)
                {
                    _wavStream.Write(data);
                }
            }
        }

        public string GetSaveFile()
        {
            return _saveFile;
        }

        public string SetSaveFile(string file)
        {
            if (file == null || file == "")
            {
                DateTime now = DateTime.Now;
                file = now.ToString("yyyyMMddHHmmss");
            }

            // ChangeExtension replaces any existing extension, so "take.mp3" and "take" both
            // become "take.wav".
            _saveFile = System.IO.Path.ChangeExtension(file, "wav");

            return _saveFile;
        }

        public bool StartRecording()
        {
            return StartRecording(_saveFile);
        }

        /// <summary>
        /// エラー発生時はfalse
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public bool StartRecording(string filePath)
        {
            // Any open stream is closed first, so each start writes to a fresh file.
            if (_wavStream != null)
            {
                StopRecording();
            }

            bool success = true;

            try
            {
                string dir = System.IO.Path.GetDirectoryName(filePath);
                if (dir != null && dir != "")
                {
                    System.IO.Directory.CreateDirectory(dir);
                }
                else
                {
                    // With no directory part, the names tried below are built relative to ".".
                    dir = ".";
                }

                string organizedFile = filePath;
                int i = 1;
                // Adds " (1)", " (2)", ... until no file exists: if out.wav and out (1).wav are
                // taken, the result is ./out (2).wav. A renamed file always ends in .wav, whatever
                // extension was given.
                while (System.IO.File.Exists(organizedFile))
                {
                    string fileName = System.IO.Path.GetFileNameWithoutExtension(filePath);
                    organizedFile = $"{dir}/{fileName} ({i++}).wav";
                }

                filePath = organizedFile;

                Push("Start recording to " + filePath);
                // The stream takes the filter thread's processing rate and the manager's channel
                // count. IsActive is set only after the stream is created, so a failure leaves the
                // filter inactive.
                _wavStream = new WavWriteStream(filePath, _filterThread.ProcessSampleRate, (int)AudioManagerBase.ChannelNum);
                IsActive = true;
            }
            catch (Exception e)
            {
                // Any IO error is logged and reported as false instead of being thrown to the
                // caller.
                Push(e.Message, type: Log.LogType.ERROR);
                success = false;
            }


            return success;
        }

        public void StopRecording()
        {
            if (!IsActive)
            {
                return;
            }

            IsActive = false;

            lock (_lockObj)
            {
                if (_wavStream != null)
                {
                    _wavStream.Dispose();
                    _wavStream = null;
                }
            }

            Push($"Stop recording");
        }
    }
}
