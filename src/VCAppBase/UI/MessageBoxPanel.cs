/*
 * Message box that fills in a title and message and resizes itself to fit the text. The dragging,
 * resizing and closing come from FlexiblePanel.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Fentevia.VCAppBase.UI
{
    public class MessageBoxPanel : FlexiblePanel
    {
        [SerializeField] private Text _title;
        [SerializeField] private Text _message;

        private RectTransform _msgRect;

        public void Init(string title, string message, int fontSize = 32, int margin = 20)
        {
            _title.text = title;
            _message.fontSize = fontSize;
            _message.text = message;

            // get ui size data.
            if(_msgRect == null)
            {
                // The message's parent rect is cached on first use. Its offsets are the borders
                // between the message area and the panel edges.
                _msgRect = _message.transform.parent.GetComponent<RectTransform>();
            }
            var bLeft = _msgRect.offsetMin.x;
            var bBottom = _msgRect.offsetMin.y;
            var bRight = -_msgRect.offsetMax.x;
            var bTop = -_msgRect.offsetMax.y;
            var preferedWidth = Mathf.Max(_title.preferredWidth, _message.preferredWidth);
            // Size is both borders plus twice the margin plus the preferred text size. For
            // example, borders of 10, margin 20 and text of 300×80 give 360×140. The height counts
            // only the message, while the width uses the wider of the title and the message.
            var preferedHeight = bTop + bBottom + margin * 2 + _message.preferredHeight;
            var textWidth  = bLeft + bRight + margin * 2 + preferedWidth;

            var prefSize = new Vector2(textWidth , preferedHeight);
            // _rect is set in FlexiblePanel.Awake, so the panel must have been active once before
            // Init runs.
            _rect.sizeDelta = prefSize;
        }
    }
}
