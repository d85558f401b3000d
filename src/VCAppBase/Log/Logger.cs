/*
 * Collects log messages from any thread and publishes them once per frame. Push and its shortcuts
 * add each message to a pending list under a lock. LateUpdate moves pending messages into the main
 * list, trims it to the newest _limit entries and raises the update event when anything arrived.
 * The static entry points go through the singleton instance, and those using ?. do nothing when
 * there is none.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Fentevia.VCAppBase.Log
{
    /// <summary>
    /// Flag values 1, 2 and 4 let LogWindow combine types into one mask; for example Info | ERROR
    /// is 5.
    /// </summary>
    [Flags]
    public enum LogType
    {
        None = 0,
        Info = 1 << 0,
        WARNING = 1 << 1,
        ERROR = 1<<2,
    }

    public struct Message
    {
        public string Text;
        public LogType Type;
    }

    public class Logger : DontDestroySingletonMonoBehaviour<Logger>
    {
        public delegate void OnUpdate(List<Message> logs);

        private event OnUpdate _updateEvent;

        /// <summary>
        /// Static wrapper over the instance event; adding or removing while no instance exists has
        /// no effect.
        /// </summary>
        public static event OnUpdate UpdateEvent
        {
            add
            {
                if (Instance != null)
                {
                    Instance._updateEvent += value;
                }
            }
            remove
            {
                if (Instance != null)
                {
                    Instance._updateEvent -= value;
                }
            }
        }

        [SerializeField]
        private int _limit = 500;

        /// <summary>
        /// Pending messages from push, touched only under _lock.
        /// </summary>
        private List<Message> _tmpList = new List<Message>();

        private List<Message> _logList = new List<Message>();

        private object _lock = new object();

        private void push(string message, LogType type = LogType.Info, bool isWriteConsole = false)
        {
            Message log;
            log.Text = message;
            log.Type = type;

            lock (_lock)
            {
                _tmpList.Add(log);
            }

            if (isWriteConsole)
            {
                Debug.Log(message);
            }
        }

        public static void Push(string message, LogType type = LogType.Info, bool isWriteConsole = false)
        {
            Instance?.push(message, type, isWriteConsole);
        }

        public static void Info(string msg, bool isWriteConsole = false)
        {
            Instance?.push(msg, LogType.Info, isWriteConsole);
        }

        public static void Warning(string msg, bool isWriteConsole = false)
        {
            Instance?.push(msg, LogType.WARNING, isWriteConsole);
        }

        public static void Error(string msg, bool isWriteConsole = false)
        {
            Instance?.push(msg, LogType.ERROR, isWriteConsole);
        }

        public static void Clear()
        {
            Instance.clear();
        }

        private void clear()
        {
            _logList.Clear();
            _updateEvent?.Invoke(_logList);
        }

        public static List<Message> GetLog()
        {
            // Returns the live list itself, so it changes as LateUpdate adds and trims entries.
            return Instance._logList;
        }

        private void LateUpdate()
        {
            bool hasNewMessages = false;
            lock (_lock)
            {
                hasNewMessages = _tmpList.Count > 0;
                if (hasNewMessages)
                {
                    _logList.AddRange(_tmpList);
                    _tmpList.Clear();
                }
            }

            // Drops the oldest entries first: with limit 500 and 503 entries, the first three are
            // removed.
            while (_logList.Count > _limit)
            {
                _logList.RemoveAt(0);
            }

            if (hasNewMessages)
            {
                _updateEvent?.Invoke(_logList);
            }
        }
    }
}
