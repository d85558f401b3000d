/*
 * Colours a legacy Text, a TextMeshProUGUI, or both on the same object, skipping whichever is
 * absent. When enabled, both take the scheme's OutLine colour, and SetColor sets any colour
 * directly.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Fentevia.VCAppBase.UI.ColorScheme
{
    public class TextColor : MonoBehaviour
    {
        Text _text;
        TextMeshProUGUI _tmPro;

        private void Awake()
        {
            // Either lookup may return null, and the null checks below skip a missing component.
            _text = GetComponent<Text>();
            _tmPro = GetComponent<TextMeshProUGUI>();
        }

        public void SetColor(Color color)
        {
            if (_text != null)
                _text.color = color;
            if (_tmPro != null)
                _tmPro.color = color;
        }

        public void OnEnable()
        {
            if (_text != null)
                _text.color = ColorSchemeManager.Instance.SelectedScheme.OutLine;
            if (_tmPro != null)
                _tmPro.color = ColorSchemeManager.Instance.SelectedScheme.OutLine;
        }
    }
}
