/*
 * Recolors every active Image whose GameObject tag matches an entry in the inspector list, using
 * that entry's color. When several entries share a tag, the later entry wins.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Fentevia.VCAppBase.UI
{
    public class ColorController : MonoBehaviour
    {
        [Serializable]
        public class ColorTag
        {
            public string Tag = "";
            public Color Color = Color.white;
        }

        [SerializeField]
        private ColorTag[] _imgColors;

        public void SetColor()
        {
            var imgObjs = FindObjectsOfType<Image>();

            foreach (var colorTag in _imgColors)
            {
                var target = imgObjs.Where(x => x.tag == colorTag.Tag);
                target.ToList().ForEach(y => y.color = colorTag.Color);
            }
        }
    }
}
