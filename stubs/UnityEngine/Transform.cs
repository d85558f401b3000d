// Stand-in for the Unity engine (UnityEngine.Transform, RectTransform): a translation-only
// hierarchy with sibling order.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal Transform _parent;
        internal readonly List<Transform> _children = new List<Transform>();

        [SerializeField] private Vector3 _localPosition;
        [SerializeField] private Vector3 _localScale = new Vector3(1, 1, 1);

        public Transform parent
        {
            get { return _parent; }
            set { SetParent(value); }
        }

        public Transform root
        {
            get { return _parent == null ? this : _parent.root; }
        }

        public int childCount { get { return _children.Count; } }

        public Transform GetChild(int index)
        {
            return _children[index];
        }

        public Vector3 localPosition
        {
            get { return _localPosition; }
            set { _localPosition = value; }
        }

        public Vector3 position
        {
            // Here the world position is the sum of the local positions up the parent chain. Unity
            // also applies each parent's rotation and scale, so the two differ under a rotated or
            // scaled parent.
            get { return _parent == null ? _localPosition : _parent.position + _localPosition; }
            set { _localPosition = _parent == null ? value : value - _parent.position; }
        }

        public Vector3 localScale
        {
            get { return _localScale; }
            set { _localScale = value; }
        }

        public void SetParent(Transform parent)
        {
            SetParent(parent, true);
        }

        /// <summary>
        /// With worldPositionStays the world position is kept, otherwise the local one. Moving under
        /// another parent can activate or deactivate the object in the hierarchy.
        /// </summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            Vector3 world = position;
            Engine.Reparent(this, parent);
            if (worldPositionStays) position = world;
        }

        public void SetAsLastSibling()
        {
            List<Transform> siblings = Engine.Siblings(this);
            siblings.Remove(this);
            siblings.Add(this);
        }

        public int GetSiblingIndex()
        {
            return Engine.Siblings(this).IndexOf(this);
        }
    }

    /// <summary>
    /// anchoredPosition is the local position's x and y; sizeDelta and the offsets are kept as set.
    /// </summary>
    public class RectTransform : Transform
    {
        [SerializeField] private Vector2 _sizeDelta;
        [SerializeField] private Vector2 _offsetMin;
        [SerializeField] private Vector2 _offsetMax;

        public Vector2 anchoredPosition
        {
            get { return localPosition; }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }

        public Vector2 sizeDelta
        {
            get { return _sizeDelta; }
            set { _sizeDelta = value; }
        }

        /// <summary>
        /// Setting an offset here changes neither sizeDelta nor anchoredPosition. Unity recomputes
        /// both from the new offset.
        /// </summary>
        public Vector2 offsetMin
        {
            get { return _offsetMin; }
            set { _offsetMin = value; }
        }

        public Vector2 offsetMax
        {
            get { return _offsetMax; }
            set { _offsetMax = value; }
        }
    }
}
