/*
 * Singleton that cycles through color schemes defined in the inspector and applies the current one
 * to the scene. It colors the camera background, ImageColor components by target type,
 * SelectableColor and TextColor components, and LogWindow text. Awake picks the first scheme,
 * Start applies one, and each F1 press applies the next, wrapping after the last. ChangeColor
 * searches the scene on every call, so objects created later keep their old colors until the next
 * change.
 */
using System.Linq;
using Fentevia.VCAppBase.Log;
using UnityEngine;
using UnityEngine.UI;
namespace Fentevia.VCAppBase.UI.ColorScheme
{
    public class ColorSchemeManager : DontDestroySingletonMonoBehaviour<ColorSchemeManager>
    {
        // set parameter in inspector.
        [SerializeField] 
        private Scheme[] _schemes;
        
        public Scheme SelectedScheme { get; private set; }
        public ColorBlock SelectedColorBlock { get { return SelectedScheme.SelectableColor; } }
        /// <summary>
        /// Index of the scheme the next ChangeColor applies. It starts at 0 and is advanced after
        /// each use.
        /// </summary>
        int _index;

        protected override void Awake()
        {
            base.Awake();
            // Needs at least one scheme. Setting SelectedScheme here makes it non-null from Awake
            // on, before Start applies colors.
            SelectedScheme = _schemes[0];
        }

        void Start()
        {
            ChangeColor();
        }

        void Update()
        {
            if (Input.GetKeyDown(KeyCode.F1))
            {
                ChangeColor();
            }
        }

        void ChangeColor()
        {
            // Wrapping happens before indexing, so with 3 schemes successive calls apply 0, 1, 2,
            // 0 and so on. The first call, from Start, applies scheme 0, the same one Awake chose.
            if (_index >= _schemes.Length)
            {
                _index = 0;
            }
            SelectedScheme = _schemes[_index];
            _index++;

            var imageColor = FindObjectsOfType<ImageColor>();
            var backgroundImages = imageColor.Where(x => x.TargetType == ColorTarget.BackGround).ToArray();
            var outlineImages = imageColor.Where(x => x.TargetType == ColorTarget.Outline).ToArray();
            var baseImages = imageColor.Where(x => x.TargetType == ColorTarget.Base).ToArray();
            var selectedImages = imageColor.Where(x => x.TargetType == ColorTarget.Selected).ToArray();
            // OuterFrame colors the main camera's background, so a camera tagged MainCamera must
            // exist.
            Camera.main.backgroundColor = SelectedScheme.OuterFrame;
            for (int i = 0; i < backgroundImages.Length; i++)
            {
                backgroundImages[i].SetColor(SelectedScheme.BackGround);
            }
            for (int i = 0; i < outlineImages.Length; i++)
            {
                outlineImages[i].SetColor(SelectedScheme.OutLine);
            }
            for (int i = 0; i < baseImages.Length; i++)
            {
                baseImages[i].SetColor(SelectedScheme.SelectableColor.normalColor);
            }
            for (int i = 0; i < selectedImages.Length; i++)
            {
                // Selected images take the ColorBlock's disabledColor, while Base images take its
                // normalColor.
                selectedImages[i].SetColor(SelectedScheme.SelectableColor.disabledColor);
            }

            var selectableColor = SelectedScheme.SelectableColor;
            var selectableArray = FindObjectsOfType<SelectableColor>();
            foreach (var ui in selectableArray)
            {
                ui.SetColor(selectableColor);
            }

            var textArray = FindObjectsOfType<TextColor>();
            foreach (var ui in textArray)
            {
                ui.SetColor(SelectedScheme.OutLine);
            }
            
            var loggerArray = FindObjectsOfType<LogWindow>();
            foreach (var logger in loggerArray)
            {
                // LogWindow text uses the same OutLine color as TextColor components.
                logger.NormalColor = SelectedScheme.OutLine;
            }
        }
    }
}
