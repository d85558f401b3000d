/*
 * Contract for a UI element that exposes a resize event and its initial, delta and current sizes
 * as Vector2.
 */
using UnityEngine;

namespace Fentevia.VCAppBase.UI
{
    public interface IResizableUI
    {
        public ResizeEvent OnResized { get; }

        public Vector2 GetInitialSize();
        public Vector2 GetDeltaSize();
        public Vector2 GetSize();
    }
}
