// Stand-in for the Unity engine's TextMeshPro (TMPro): the same controls as UnityEngine.UI.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TextMeshProUGUI : Graphic
    {
        [SerializeField] private string m_text = "";

        public string text
        {
            get { return m_text; }
            set { m_text = value ?? ""; }
        }
    }

    public class TMP_Dropdown : Dropdown
    {
    }

    public class TMP_InputField : InputField
    {
    }
}
