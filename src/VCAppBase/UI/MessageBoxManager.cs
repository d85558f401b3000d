/*
 * Singleton that shows message boxes. It reuses an inactive box from its pool before creating a
 * new one from the prefab.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Fentevia.VCAppBase.UI
{
    public class MessageBoxManager : DontDestroySingletonMonoBehaviour<MessageBoxManager>
    {
        [SerializeField] private MessageBoxPanel _msgBoxPrefab;

        private List<MessageBoxPanel> _msgBoxKeeper = new List<MessageBoxPanel>();
        
        public void OpenMsgBox(Transform parent, string title, string message, int fontSize = 32, int margin = 20)
        {
            // A box counts as free when its GameObject is inactive, as it becomes when its close
            // button is pressed. The pool only grows.
            var msgbox = _msgBoxKeeper.Find(x => !x.gameObject.activeSelf);
            if (msgbox == null)
            {
                msgbox = Instantiate(_msgBoxPrefab);
                _msgBoxKeeper.Add(msgbox);
            }

            // SetParent keeps world position by default, so the local position is reset to put the
            // box on the parent's pivot.
            msgbox.transform.SetParent(parent);
            msgbox.transform.localPosition = Vector2.zero;
            msgbox.gameObject.SetActive(true);
            msgbox.Init(title, message, fontSize, margin);
        }
    }
}
