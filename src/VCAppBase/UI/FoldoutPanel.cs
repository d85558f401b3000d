/*
 * Collapses and expands a panel from a toggle. Start records the panel's height as the open
 * height, then begins closed, hiding the content and shrinking to _closeHeight. Turning the toggle
 * on shows the content and restores the recorded height.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Fentevia.VCAppBase.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class FoldoutPanel : MonoBehaviour
    {
        [SerializeField]
        private Toggle _isOpen;
        [SerializeField]
        private RectTransform _contentPanel;
        [SerializeField]
        private float _closeHeight = 100f;

        private RectTransform _rect;
        private Vector2 _initialSize;

        void Start()
        {
            _rect = GetComponent<RectTransform>();
            // This is read before the collapse below, so the height set in the layout becomes the
            // open height.
            _initialSize = _rect.sizeDelta;
            _isOpen.onValueChanged.AddListener(x =>
            {
                var height = x ? _initialSize.y : _closeHeight;
                _contentPanel.gameObject.SetActive(x);
                _rect.sizeDelta = new Vector2(_rect.sizeDelta.x, height);
            });
            _contentPanel.gameObject.SetActive(false);
            _rect.sizeDelta = new Vector2(_rect.sizeDelta.x, _closeHeight);
        }
    }
}
