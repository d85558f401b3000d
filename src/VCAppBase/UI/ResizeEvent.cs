/*
 * UnityEvent subclass that passes the resized IResizableUI to its listeners.
 */
using UnityEngine.Events;

namespace Fentevia.VCAppBase.UI
{
    public class ResizeEvent : UnityEvent<IResizableUI> { }
}
