/*
 * Declares a serializable UnityEvent that carries a Vector2, and a component that passes each
 * drag's pointer delta since the last drag event to the event's listeners.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace Fentevia.VCAppBase.UI
{
    [Serializable]
    public class DragEvent : UnityEvent<Vector2> { }

    /// <summary>
    /// このクラスをアタッチしたUI部ドラッグしたときに通知を送る。
    /// </summary>
    public class DraggableObject : MonoBehaviour, IDragHandler
    {
        public DragEvent OnDragged = new DragEvent();
        public void OnDrag(PointerEventData eventData)
        {
            OnDragged.Invoke(eventData.delta);
        }
    }
}
