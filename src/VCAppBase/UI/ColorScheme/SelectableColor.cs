/*
 * Applies the selected scheme's ColorBlock to the attached Selectable each time the component is
 * enabled, with SetColor for setting colours directly.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Fentevia.VCAppBase.UI.ColorScheme
{
    [RequireComponent(typeof(Selectable))]
    public class SelectableColor : MonoBehaviour
    {
        Selectable _selectable;

        private void Awake()
        {
            _selectable = GetComponent<Selectable>();
        }

        public void SetColor(ColorBlock color)
        {
            _selectable.colors = color;
        }

        public void OnEnable()
        {
            _selectable.colors = ColorSchemeManager.Instance.SelectedColorBlock;
        }
    }
}
