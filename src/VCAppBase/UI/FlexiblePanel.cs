/*
 * Window-like panel. Dragging the title element moves it by the pointer delta, and dragging the
 * optional size handle resizes it with a minimum size. The close button deactivates it, and
 * enabling or clicking it brings it in front of its siblings. Listeners are attached in Awake and
 * removed in OnDestroy.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Fentevia.VCAppBase.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class FlexiblePanel : MonoBehaviour, IPointerDownHandler
    {
        [SerializeField]
        protected DraggableObject _titlePanel;
        [SerializeField]
        protected Button _closeBtn;
        [SerializeField]
        protected DraggableObject _sizeChange;
        [SerializeField]
        protected Vector2 _minSize;

        protected RectTransform _rect;

        protected virtual void Awake()
        {
            _rect = GetComponent<RectTransform>();

            _titlePanel.OnDragged.AddListener(delta =>
            {
                _rect.position += new Vector3(delta.x, delta.y);
            });

            _closeBtn.onClick.AddListener(() => this.gameObject.SetActive(false));

            // The size handle may be left unassigned; the title panel and the close button must be
            // set.
            _sizeChange?.OnDragged.AddListener(delta =>
            {
                // Screen y grows upward, but dragging the handle down should make the panel
                // taller, so y is negated. For example, a delta of (5, -10) adds (5, 10) to
                // sizeDelta.
                delta.y = -delta.y;
                _rect.sizeDelta += delta;
                // After the change, each axis is clamped to _minSize on its own.
                if (_rect.sizeDelta.x < _minSize.x)
                {
                    Vector2 tmp = _rect.sizeDelta;
                    tmp.x = _minSize.x;
                    _rect.sizeDelta = tmp;
                }
                if (_rect.sizeDelta.y < _minSize.y)
                {
                    Vector2 tmp = _rect.sizeDelta;
                    tmp.y = _minSize.y;
                    _rect.sizeDelta = tmp;
                }
            });
        }

        void OnEnable()
        {
            // SetAsLastSibling draws the panel above its siblings under the same parent.
            transform.SetAsLastSibling();
        }

        void OnDestroy()
        {
            _titlePanel.OnDragged.RemoveAllListeners();
            _closeBtn.onClick.RemoveAllListeners();
            _sizeChange?.OnDragged.RemoveAllListeners();
        }

        public void OnPointerDown(PointerEventData pointerEventData)
        {
            transform.SetAsLastSibling();
        }
    }
}
