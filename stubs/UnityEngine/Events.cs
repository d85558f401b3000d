// Stand-in for the Unity engine (UnityEngine.Events): events with runtime listeners.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
    }

    /// <summary>
    /// Listeners run in the order they were added; a listener added or removed during Invoke takes
    /// effect at the next Invoke.
    /// </summary>
    public abstract class UnityEventBase<TAction> : UnityEventBase where TAction : System.Delegate
    {
        protected readonly List<TAction> _listeners = new List<TAction>();

        public void AddListener(TAction call)
        {
            _listeners.Add(call);
        }

        public void RemoveListener(TAction call)
        {
            _listeners.Remove(call);
        }

        public void RemoveAllListeners()
        {
            _listeners.Clear();
        }
    }

    public class UnityEvent : UnityEventBase<UnityAction>
    {
        public void Invoke()
        {
            foreach (UnityAction call in _listeners.ToArray()) call();
        }
    }

    public class UnityEvent<T0> : UnityEventBase<UnityAction<T0>>
    {
        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in _listeners.ToArray()) call(arg0);
        }
    }
}
