/*
 * Serializable color set for one scheme, filled in the inspector and applied by
 * ColorSchemeManager.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Fentevia.VCAppBase.UI.ColorScheme
{
    [System.Serializable]
    public class Scheme
    {
        public Color OuterFrame;
        public Color BackGround;
        public Color OutLine;
        public ColorBlock SelectableColor;
    }
}
