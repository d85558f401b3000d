// Stand-in for the Unity engine: the scene's objects and the script lifecycle. Awake, OnEnable,
// Start, Update, LateUpdate, OnDisable, OnDestroy and OnApplicationQuit are found by name, the most
// derived declaration winning, and run in [DefaultExecutionOrder] order, then creation order.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Engine
    {
        private static readonly List<GameObject> _objects = new List<GameObject>();
        private static readonly List<Component> _components = new List<Component>();
        private static readonly List<Transform> _roots = new List<Transform>();
        private static readonly ConcurrentDictionary<Type, int> _orders = new ConcurrentDictionary<Type, int>();
        private static readonly ConcurrentDictionary<(Type, string), MethodInfo> _methods = new ConcurrentDictionary<(Type, string), MethodInfo>();

        internal static bool Loaded { get; private set; }

        internal static void Register(GameObject go)
        {
            _objects.Add(go);
        }

        internal static Component AddComponent(GameObject go, Type type)
        {
            foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (go.GetComponent(required.m_Type0) == null)
                {
                    AddComponent(go, required.m_Type0);
                }
            }

            Component component = Attach(go, type);
            Sync(component);
            return component;
        }

        /// <summary>
        /// Adds the component without lifecycle calls. A RectTransform takes the place of a plain
        /// Transform, keeping its parent, children and position.
        /// </summary>
        private static Component Attach(GameObject go, Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = go;
            Transform old = go.transform;
            if (component is Transform t)
            {
                go.transform = t;
                if (old == null)
                {
                    _roots.Add(t);
                    go._components.Add(t);
                }
                else
                {
                    t.localPosition = old.localPosition;
                    t.localScale = old.localScale;
                    t._parent = old._parent;
                    List<Transform> siblings = Siblings(old);
                    siblings[siblings.IndexOf(old)] = t;
                    t._children.AddRange(old._children);
                    old._children.ForEach(x => x._parent = t);
                    go._components[0] = t;
                    old._destroyed = true;
                    _components.Remove(old);
                }
            }
            else
            {
                go._components.Add(component);
            }
            _components.Add(component);
            return component;
        }

        internal static List<Transform> Siblings(Transform t)
        {
            return t._parent == null ? _roots : t._parent._children;
        }

        internal static void Reparent(Transform t, Transform parent)
        {
            Siblings(t).Remove(t);
            t._parent = parent;
            Siblings(t).Add(t);
            SyncTree(t.gameObject);
        }

        internal static void SetActive(GameObject go, bool value)
        {
            if (go.activeSelf == value) return;
            go.activeSelf = value;
            SyncTree(go);
        }

        internal static IEnumerable<Component> FindObjects(Type type)
        {
            return _components.Where(c => type.IsInstanceOfType(c) && !c._destroyed
                && c.gameObject.inScene && c.gameObject.activeInHierarchy).ToList();
        }

        /// <summary>
        /// Awake, then OnEnable, for every active component in the scene.
        /// </summary>
        internal static void Load()
        {
            Loaded = true;
            foreach (Component c in Ordered())
            {
                Sync(c);
            }
        }

        /// <summary>
        /// Start once before a component's first Update, then every Update, then every LateUpdate.
        /// </summary>
        internal static void Frame()
        {
            // A frame here calls only Start, Update and LateUpdate, unlike Unity, which also runs
            // FixedUpdate, coroutines and OnGUI.
            List<Component> list = Ordered();
            foreach (Component c in list)
            {
                if (IsRunning(c) && !c._started)
                {
                    c._started = true;
                    Call(c, "Start");
                }
            }
            foreach (Component c in list)
            {
                if (IsRunning(c) && c._started) Call(c, "Update");
            }
            foreach (Component c in list)
            {
                if (IsRunning(c) && c._started) Call(c, "LateUpdate");
            }
        }

        /// <summary>
        /// OnApplicationQuit, then OnDisable, then OnDestroy; the scene is empty afterwards.
        /// </summary>
        internal static void Quit()
        {
            List<Component> list = Ordered();
            foreach (Component c in list)
            {
                if (c._awoken && c.gameObject.activeInHierarchy) Call(c, "OnApplicationQuit");
            }
            foreach (Component c in list)
            {
                if (c._enableCalled && !c._destroyCalled)
                {
                    c._enableCalled = false;
                    Call(c, "OnDisable");
                }
            }
            foreach (Component c in list)
            {
                DestroyComponent(c);
            }
            foreach (GameObject go in _objects)
            {
                go._destroyed = true;
            }
            foreach (Component c in _components)
            {
                c._destroyed = true;
            }
            _objects.Clear();
            _components.Clear();
            _roots.Clear();
            Loaded = false;
        }

        internal static void Destroy(Object obj)
        {
            if (obj is null || obj._destroyed) return;
            if (obj is Component component)
            {
                DestroyComponent(component);
                return;
            }

            var go = (GameObject)obj;
            Component[] all = go.GetComponentsInChildren<Component>(true);
            foreach (Component c in all)
            {
                DestroyComponent(c);
            }
            Siblings(go.transform).Remove(go.transform);
            foreach (Transform t in all.OfType<Transform>())
            {
                t._destroyed = true;
                t.gameObject._destroyed = true;
                _objects.Remove(t.gameObject);
                _components.Remove(t);
            }
        }

        private static void DestroyComponent(Component c)
        {
            if (c._destroyCalled || c is Transform) return;
            c._destroyCalled = true;
            if (c._enableCalled)
            {
                c._enableCalled = false;
                Call(c, "OnDisable");
            }
            if (c._awoken) Call(c, "OnDestroy");
            c._destroyed = true;
            c.gameObject._components.Remove(c);
            _components.Remove(c);
        }

        internal static T Instantiate<T>(T original) where T : Object
        {
            GameObject source = original as GameObject ?? ((Component)(object)original).gameObject;
            var map = new Dictionary<Object, Object>();
            GameObject clone = CloneTree(source, map);
            clone.name = source.name + "(Clone)";
            foreach (var pair in map)
            {
                if (pair.Key is Component) Serialization.CopyFields(pair.Key, pair.Value, map);
            }
            SyncTree(clone);
            return (T)map[original];
        }

        private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var clone = new GameObject(source.name);
            clone.tag = source.tag;
            clone.activeSelf = source.activeSelf;
            map[source] = clone;
            foreach (Component c in source._components)
            {
                map[c] = c is Transform && !(c is RectTransform) ? clone.transform : Attach(clone, c.GetType());
            }
            foreach (Transform child in source.transform._children)
            {
                GameObject childClone = CloneTree(child.gameObject, map);
                _roots.Remove(childClone.transform);
                childClone.transform._parent = clone.transform;
                clone.transform._children.Add(childClone.transform);
            }
            return clone;
        }

        private static void SyncTree(GameObject go)
        {
            foreach (Component c in go.GetComponentsInChildren<Component>(true))
            {
                Sync(c);
            }
        }

        /// <summary>
        /// Brings a component's Awake and OnEnable/OnDisable state in line with its object's.
        /// </summary>
        internal static void Sync(Component c)
        {
            if (!Loaded || c._destroyCalled) return;
            bool active = c.gameObject.inScene && c.gameObject.activeInHierarchy;
            if (active && !c._awoken)
            {
                c._awoken = true;
                Call(c, "Awake");
            }
            bool enable = active && (!(c is Behaviour b) || b.enabled);
            if (enable && !c._enableCalled)
            {
                c._enableCalled = true;
                Call(c, "OnEnable");
            }
            else if (!enable && c._enableCalled)
            {
                c._enableCalled = false;
                Call(c, "OnDisable");
            }
        }

        private static bool IsRunning(Component c)
        {
            return !c._destroyCalled && c._enableCalled;
        }

        private static List<Component> Ordered()
        {
            return _components.Where(c => c.gameObject.inScene)
                .OrderBy(c => _orders.GetOrAdd(c.GetType(), t => t.GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0))
                .ToList();
        }

        internal static MethodInfo FindMethod(Type type, string name, params Type[] parameters)
        {
            return _methods.GetOrAdd((type, name), key =>
            {
                for (Type t = key.Item1; t != null && t != typeof(Component); t = t.BaseType)
                {
                    MethodInfo m = t.GetMethod(key.Item2, BindingFlags.Instance | BindingFlags.Public
                        | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, parameters, null);
                    if (m != null) return m;
                }
                return null;
            });
        }

        /// <summary>
        /// A script's exception is logged and the frame goes on, as in Unity.
        /// </summary>
        internal static void Call(Component c, string name)
        {
            // A Start declared to return IEnumerator is only invoked here, which builds the
            // iterator without running its body, unlike Unity, which starts it as a coroutine.
            MethodInfo m = FindMethod(c.GetType(), name);
            if (m == null) return;
            try
            {
                m.Invoke(c, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }
    }
}
