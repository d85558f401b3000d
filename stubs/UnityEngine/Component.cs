// Stand-in for the Unity engine (UnityEngine.Component, Behaviour, MonoBehaviour).
using System;

namespace UnityEngine
{
    public class Component : Object
    {
        internal bool _awoken;
        internal bool _started;
        internal bool _enableCalled;
        internal bool _destroyCalled;

        public GameObject gameObject { get; internal set; }

        public Transform transform { get { return gameObject.transform; } }

        public string tag
        {
            get { return gameObject.tag; }
            set { gameObject.tag = value; }
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T[] GetComponents<T>()
        {
            return gameObject.GetComponents<T>();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return gameObject.GetComponentsInChildren<T>(includeInactive);
        }
    }

    public class Behaviour : Component
    {
        [SerializeField] private bool m_Enabled = true;

        /// <summary>
        /// Turning a behaviour on or off calls its OnEnable or OnDisable once the scene runs.
        /// </summary>
        public bool enabled
        {
            get { return m_Enabled; }
            set
            {
                m_Enabled = value;
                Engine.Sync(this);
            }
        }

        public bool isActiveAndEnabled
        {
            get { return m_Enabled && gameObject.activeInHierarchy; }
        }
    }

    /// <summary>
    /// This stub's MonoBehaviour declares no members, whereas Unity's offers coroutines, Invoke and
    /// print.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
    }
}
