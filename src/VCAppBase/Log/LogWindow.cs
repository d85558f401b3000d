/*
 * Shows Logger's messages in a scroll view through a fixed pool of Text rows instead of one row
 * per message. The content area is sized to the filtered message count. On each scroll or log
 * update the pool moves to the rows now in view and is refilled with those messages, coloured by
 * type. Three toggles set a type mask that decides which messages count, and new logs force a
 * redraw and a scroll to the bottom.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fentevia.VCAppBase.Audio;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

using Debug = UnityEngine.Debug;

namespace Fentevia.VCAppBase.Log
{
    public class LogWindow : MonoBehaviour
    {
        [SerializeField]
        private ScrollRect _scrollRect;

        [SerializeField]
        private RectTransform _contentArea;

        [SerializeField]
        private int _maxVisibleItemCount = 10;

        [SerializeField]
        private Text _textPrefab;

        [SerializeField]
        private Toggle _infoToggle;

        [SerializeField]
        private Toggle _warningToggle;

        [SerializeField]
        private Toggle _errorToggle;

        /// <summary>
        /// Row pool: the prefab itself plus _maxVisibleItemCount - 1 clones made in Awake.
        /// </summary>
        private List<Text> _texts = new List<Text>();

        /// <summary>
        /// Index of the first filtered message, which is shown in row 0 of the pool.
        /// </summary>
        private int _head;

        private int _hideItemCount;

        /// <summary>
        /// Bit mask of the types shown, all three on at start; each toggle sets or clears one bit.
        /// </summary>
        private LogType _flag = LogType.Info | LogType.WARNING | LogType.ERROR;

        public Color NormalColor;

        private void Awake()
        {
            _scrollRect.onValueChanged.AddListener(OnScrollValueChanged);

            _texts.Add(_textPrefab);
            CreateTextUI(_maxVisibleItemCount - 1);

            _infoToggle.onValueChanged.AddListener(onValueChangedInfo);
            _warningToggle.onValueChanged.AddListener(onValueChangedWarning);
            _errorToggle.onValueChanged.AddListener(onValueChangedError);

            // Subscribing does nothing if Logger has no instance yet, because the static event
            // forwards to the instance.
            Logger.UpdateEvent += OnUpdate;
        }

        private bool _disposed;

        private void OnApplicationQuit()
        {
            Logger.UpdateEvent -= OnUpdate;

            _infoToggle.onValueChanged.RemoveListener(onValueChangedInfo);
            _warningToggle.onValueChanged.RemoveListener(onValueChangedWarning);
            _errorToggle.onValueChanged.RemoveListener(onValueChangedError);

            // Marks the window so that RedrawValue stops and OnDestroy does not unsubscribe a
            // second time.
            _disposed = true;
        }

        /// <summary>
        /// The Logger outlives a scene change, so a window destroyed without a quit unsubscribes here.
        /// </summary>
        private void OnDestroy()
        {
            if (!_disposed) Logger.UpdateEvent -= OnUpdate;
        }

        private void onValueChangedInfo(bool isOn)
        {
            _flag = isOn ? _flag | LogType.Info : _flag & ~LogType.Info;
            RedrawValue(forceUpdate: true);
        }

        private void onValueChangedWarning(bool isOn)
        {
            _flag = isOn ? _flag | LogType.WARNING : _flag & ~LogType.WARNING;
            RedrawValue(forceUpdate: true);
        }

        private void onValueChangedError(bool isOn)
        {
            _flag = isOn ? _flag | LogType.ERROR : _flag & ~LogType.ERROR;
            RedrawValue(forceUpdate: true);
        }

        private void CreateTextUI(int num)
        {
            for (int i = 0; i < num; i++)
            {
                Text t = Instantiate(_textPrefab);
                t.transform.SetParent(_contentArea, false);
                // Rows stack downward one row height apart. _texts.Count is read before Add, so
                // the first clone sits at row 1 beneath the prefab at row 0.
                t.rectTransform.anchoredPosition = new Vector2(0, -_texts.Count * t.rectTransform.sizeDelta.y);
                _texts.Add(t);
            }
        }

        private void updateContentAreaSize(int count)
        {
            Vector2 sizeDelta = _contentArea.sizeDelta;
            // Content height is one row per message, so the scroll range covers the whole filtered
            // log.
            sizeDelta.y = count * _textPrefab.rectTransform.sizeDelta.y;
            _contentArea.sizeDelta = sizeDelta;
        }

        private void OnUpdate(List<Message> logs)
        {
            if (logs.Count == 0)
            {
                return;
            }

            RedrawValue(forceUpdate: true);

            // The detour through 0.001 makes setting 0 a real change even when the bar is already
            // at the bottom, so its change handling runs and the newest rows show.
            _scrollRect.verticalScrollbar.value = 0.001f;
            _scrollRect.verticalScrollbar.value = 0;
        }

        private float _scrollValue;

        private void OnScrollValueChanged(Vector2 value)
        {
            // ScrollRect's normalized y is 1 at the top and 0 at the bottom, which RedrawValue
            // turns into a first-row index.
            _scrollValue = value.y;
            RedrawValue();
        }


        void RedrawValue(bool forceUpdate = false)
        {
            if (_disposed)
            {
                return;
            }

            List<Message> messages =
                Logger.GetLog().Where(x => _flag.HasFlag(x.Type)).ToList();

            // The content grows to one row per filtered message only once there are more messages
            // than pool rows.
            if (messages.Count > _texts.Count)
            {
                updateContentAreaSize(messages.Count);
            }

            if (messages.Count <= _maxVisibleItemCount)
            {
                _hideItemCount = 0;
            }
            else
            {
                _hideItemCount = messages.Count - _maxVisibleItemCount;
            }

            // Maps scroll position to the first visible message. With 25 messages and 10 visible
            // rows, 15 are hidden: the bottom (0) gives head 15, the top gives 0, and 0.5 gives
            // floor(7.5) = 7.
            int head = Mathf.FloorToInt(_hideItemCount * (1 - _scrollValue));

            // Without force, a scroll that stays on the same first row skips the rewrite of every
            // row.
            if (head == _head && forceUpdate == false)
            {
                return;
            }

            _head = head;

            for (int i = 0; i < _texts.Count; i++)
            {
                // Moving each pool row to its message's position keeps the small pool under the
                // visible part of the large content area.
                _texts[i].rectTransform.anchoredPosition = new Vector2(0, -(_head + i) * _texts[i].rectTransform.sizeDelta.y);
            }

            int k = _head;

            int n = 0;
            for (; n < _texts.Count; k++)
            {
                // Filling stops at the end of the filtered list or when every pool row is used.
                if (k < 0)
                {
                    break;
                }

                if (k >= messages.Count)
                {
                    break;
                }

                switch (messages[k].Type)
                {
                    case LogType.Info:
                        if (!_infoToggle.isOn)
                        {
                            continue;
                        }

                        _texts[n].color = NormalColor;
                        _texts[n].text = messages[k].Text;
                        n++;
                        break;
                    case LogType.WARNING:
                        if (!_warningToggle.isOn)
                        {
                            continue;
                        }

                        _texts[n].color = Color.yellow;
                        _texts[n].text = messages[k].Text;
                        n++;
                        break;
                    case LogType.ERROR:
                        if (!_errorToggle.isOn)
                        {
                            continue;
                        }

                        _texts[n].color = Color.red;
                        _texts[n].text = messages[k].Text;
                        n++;
                        break;
                }
            }

            // Rows past the last message are blanked instead of keeping old text.
            for (; n < _texts.Count; n++)
            {
                _texts[n].text = "";
            }
        }
    }
}
