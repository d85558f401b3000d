/*
 * Activates every listed panel in Awake so that each panel's components initialize even if it
 * starts hidden. In Start, it sets each panel to its configured initial state. With execution
 * order 500, this runs after scripts that use the default order.
 */
using UnityEngine;

namespace Fentevia.VCAppBase.UI
{
    [DefaultExecutionOrder(500)]
    public class PanelsManager : MonoBehaviour
    {
        [System.Serializable]
        public class InitPanelStatus
        {
            public GameObject panel;
            public bool InitEnable;
        }

        [SerializeField]
        private InitPanelStatus[] _panels;

        private void Awake()
        {
            for (int i = 0; i < _panels.Length; i++)
            {
                _panels[i].panel.SetActive(true);
            }
        }

        // Start is called before the first frame update
        void Start()
        {
            for (int i = 0; i < _panels.Length; i++)
            {
                _panels[i].panel.SetActive(_panels[i].InitEnable);
            }
        }
    }

}
