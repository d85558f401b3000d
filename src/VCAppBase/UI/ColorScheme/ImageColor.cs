/*
 * Colours an Image from the currently selected colour scheme whenever the component is enabled,
 * choosing the scheme entry by the serialized ColorTarget. Other code can set the colour directly
 * through SetColor, and the next enable applies the scheme colour again. Unity calls Awake before
 * OnEnable, so _image is set before the first lookup.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Fentevia.VCAppBase.UI.ColorScheme
{
    /// <summary>
    /// 配色の一元管理機能の付いたイメージに色を付ける
    /// </summary>
    [RequireComponent(typeof(Image))]
    public class ImageColor : MonoBehaviour
    {
        Image _image;
        /// <summary>
        /// このスクリプトが何の色を指定するのか
        /// </summary>
        [SerializeField]
        ColorTarget _targetType;

        public ColorTarget TargetType
        {
            get
            {
                return _targetType;
            }
        }

        private void Awake()
        {
            _image = GetComponent<Image>();
        }

        public void SetColor(Color color)
        {
            _image.color = color;
        }

        public void OnEnable()
        {
            // Base uses the scheme's normal selectable colour and Selected uses its disabled
            // colour; any other target leaves the colour unchanged.
            switch (_targetType)
            {
                case ColorTarget.BackGround:
                    _image.color = ColorSchemeManager.Instance.SelectedScheme.BackGround;
                    break;
                case ColorTarget.Base:
                    _image.color = ColorSchemeManager.Instance.SelectedScheme.SelectableColor.normalColor;
                    break;
                case ColorTarget.OuterFrame:
                    _image.color = ColorSchemeManager.Instance.SelectedScheme.OuterFrame;
                    break;
                case ColorTarget.Outline:
                    _image.color = ColorSchemeManager.Instance.SelectedScheme.OutLine;
                    break;
                case ColorTarget.Selected:
                    _image.color = ColorSchemeManager.Instance.SelectedScheme.SelectableColor.disabledColor;
                    break;
                default:
                    break;
            }
        }
    }
}
