/*
 * When the configured key (Tab by default) is pressed, moves UI focus between the Selectable
 * components found under this object. Focus moves forward normally and backward with Shift,
 * wrapping at both ends. The list is built once in Awake, in hierarchy order, and destroyed or
 * inactive entries are filtered out on each press. Nothing happens when nothing is selected, when
 * the selection is not in the list, or when fewer than two entries are active.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Fentevia.VCAppBase.UI
{
    public class UIFocusController : MonoBehaviour
    {
        /// <summary>
        /// ここで登録しているので、UISelectableコンポーネントは制御できない
        /// </summary>
        private List<Selectable> _selectableList = new List<Selectable>();

        [SerializeField]
        private KeyCode _key = KeyCode.Tab;

        private EventSystem _eventSystem;

        private void Awake()
        {
            // Without arguments, GetComponentsInChildren skips inactive objects, so selectables
            // that are inactive at Awake never join the list. Selectables on this object itself
            // are included.
            var selectables = this.GetComponentsInChildren<Selectable>();
            foreach (var selectable in selectables)
            {
                _selectableList.Add(selectable);
            }

            // Cached once; Update reads its current selection on each key press.
            _eventSystem = EventSystem.current;
        }

        /// <summary>
        /// S_Tab wins when both flags are true. Unlike Update, this method does not reject a
        /// selection missing from the list (index -1): Tab then selects the first entry and S_Tab
        /// the last.
        /// </summary>
        private void ChangeSelectedByTabKey(bool Tab,bool S_Tab)
        {
            if (Tab || S_Tab)
            {
                var activeSelectables = _selectableList.Where(x => x != null && x.IsActive()).ToList();
                if (activeSelectables.Count() <= 1)
                {
                    // 見つかるとしたら自分なのでなにもしない。
                    return;
                }
                else
                {
                    var go = _eventSystem.currentSelectedGameObject;
                    if (go == null)
                    {
                        return;
                    }

                    var selected = go.GetComponent<Selectable>();
                    var activeIndex = activeSelectables.FindIndex(s => s.Equals(selected));

                    if (S_Tab)
                    {
                        activeIndex--;

                        if (activeIndex < 0)
                        {
                            activeIndex = activeSelectables.Count - 1;
                        }
                    }
                    else if (Tab)
                    {
                        activeIndex++;

                        if (activeIndex >= activeSelectables.Count)
                        {
                            activeIndex = 0;
                        }
                    }
                    activeSelectables[activeIndex].Select();
                }
            }
        }

        private void Update()
        {
            if (Input.GetKeyDown(_key))
            {
                var activeSelectables = _selectableList.Where(x => x != null && x.IsActive()).ToList();
                if (activeSelectables.Count() <= 1)
                {
                    // 見つかるとしたら自分なのでなにもしない。
                    return;
                }
                var go = _eventSystem.currentSelectedGameObject;
                if (go == null)
                {
                    return;
                }
                var selected = go.GetComponent<Selectable>();
                // FindIndex is -1 when the selected object has no Selectable or its Selectable is
                // not among the active entries.
                var activeIndex = activeSelectables.FindIndex(s => s.Equals(selected));

                if (activeIndex < 0)
                {
                    return;
                }

                // Either Shift key reverses the direction. With 3 active entries at index 0,
                // Shift+Tab goes to 2 and Tab goes to 1; from 2, Tab wraps to 0.
                if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
                {
                    activeIndex--;

                    if (activeIndex < 0)
                    {
                        activeIndex = activeSelectables.Count - 1;
                    }
                }
                else
                {
                    activeIndex++;

                    if (activeIndex >= activeSelectables.Count)
                    {
                        activeIndex = 0;
                    }
                }

                activeSelectables[activeIndex].Select();
            }
        }
    }
}
