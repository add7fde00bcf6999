// Engine stand-in: GameObject and the component model (Component, Behaviour, MonoBehaviour,
// ScriptableObject). A component's Awake runs when its object is first active in the hierarchy,
// OnEnable/OnDisable follow the object's and the behaviour's state, as the engine documents.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        static readonly List<GameObject> _all = new List<GameObject>();
        internal readonly List<Component> Components = new List<Component>();
        Transform _transform;
        bool _activeSelf = true;
        string _tag = "Untagged";

        internal static IEnumerable<GameObject> All { get { return _all.ToArray(); } }
        internal bool KeptOnLoad;

        /// <summary>A scene replaces the loaded ones: every root object not kept goes at the end of the frame.</summary>
        internal static void UnloadScenes()
        {
            foreach (GameObject go in _all.ToArray())
                if (go._transform.parent == null && !go.KeptOnLoad) Destroy(go);
        }

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, true) { }

        internal GameObject(string name, bool active)
        {
            this.name = name;
            _activeSelf = active;
            _all.Add(this);
            _transform = new Transform();
            _transform.Attach(this);
            Components.Add(_transform);
        }

        public Transform transform { get { return _transform; } }
        public GameObject gameObject { get { return this; } }
        /// <summary>
        /// Any value is stored here. Unity logs an error for a layer outside 0 to 31.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any tag string is accepted here. Unity's setter throws for a tag that is not defined in
        /// the project's tag list.
        /// </summary>
        public string tag { get { return _tag; } set { _tag = value; } }
        public bool activeSelf { get { return _activeSelf; } }
        public bool activeInHierarchy
        {
            get { return _activeSelf && (_transform.parent == null || _transform.parent.gameObject.activeInHierarchy); }
        }

        public bool CompareTag(string tag) { return _tag == tag; }

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            bool was = activeInHierarchy;
            _activeSelf = value;
            UpdateActivation(was);
        }

        internal void SetActiveSilently(bool value) { _activeSelf = value; }

        internal void ActivateCopy(bool active)
        {
            _activeSelf = active;
            if (activeInHierarchy) UpdateActivation(false);
        }

        /// <summary>Sends the activation messages to this object and its children after activeInHierarchy
        /// may have changed from <paramref name="wasActive"/>.</summary>
        internal void UpdateActivation(bool wasActive)
        {
            bool now = activeInHierarchy;
            if (now == wasActive) return;
            foreach (Component c in Components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb == null) continue;
                if (now) mb.OnBecameActive();
                else mb.OnBecameInactive();
            }
            for (int i = 0; i < _transform.childCount; i++)
            {
                GameObject child = _transform.GetChild(i).gameObject;
                if (child._activeSelf) child.UpdateActivation(wasActive);
            }
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            Component c = AddComponentInactive(type);
            if (activeInHierarchy && c is MonoBehaviour mb) mb.OnBecameActive();
            return c;
        }

        internal Component AddComponentInactive(Type type)
        {
            if (type == typeof(RectTransform) || type == typeof(Transform))
            {
                if (type == typeof(RectTransform) && !(_transform is RectTransform))
                {
                    RectTransform rt = new RectTransform();
                    rt.TakeOver(_transform);
                    rt.Attach(this);
                    Components[Components.IndexOf(_transform)] = rt;
                    _transform = rt;
                }
                return _transform;
            }
            Component c = (Component)Activator.CreateInstance(type);
            c.Attach(this);
            Components.Add(c);
            Serialization.InitFields(c);
            return c;
        }

        internal void RemoveComponent(Component c)
        {
            if (c._destroyed) return;
            if (c is MonoBehaviour mb) mb.OnDestroying();
            c._destroyed = true;
            Components.Remove(c);
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        /// <summary>
        /// A type that is neither a Component nor an interface just gives null here. Unity throws
        /// an ArgumentException for it.
        /// </summary>
        public Component GetComponent(Type type)
        {
            foreach (Component c in Components)
                if (type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(list, includeInactive);
            return list.ToArray();
        }

        void Collect<T>(List<T> list, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            foreach (Component c in Components)
                if (c is T t) list.Add(t);
            for (int i = 0; i < _transform.childCount; i++)
                _transform.GetChild(i).gameObject.Collect(list, includeInactive);
        }

        internal void DestroyNow()
        {
            if (_destroyed) return;
            for (int i = _transform.childCount - 1; i >= 0; i--)
                _transform.GetChild(i).gameObject.DestroyNow();
            foreach (Component c in Components.ToArray())
            {
                if (c is MonoBehaviour mb) mb.OnDestroying();
                c._destroyed = true;
            }
            _transform.SetParent(null, false);
            _destroyed = true;
            _all.Remove(this);
        }

        internal static void DestroyAll()
        {
            foreach (GameObject go in _all.ToArray())
                if (go._transform.parent == null) go.DestroyNow();
            _all.Clear();
        }
    }

    public class Component : Object
    {
        GameObject _gameObject;

        internal virtual void Attach(GameObject go)
        {
            _gameObject = go;
        }

        public GameObject gameObject { get { return _gameObject; } }
        public Transform transform { get { return _gameObject.transform; } }
        public string tag { get { return _gameObject.tag; } set { _gameObject.tag = value; } }

        public T GetComponent<T>() { return _gameObject.GetComponent<T>(); }
        public Component GetComponent(Type type) { return _gameObject.GetComponent(type); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return _gameObject.GetComponentsInChildren<T>(includeInactive); }
        public bool CompareTag(string tag) { return _gameObject.CompareTag(tag); }
    }

    public class Behaviour : Component
    {
        bool _enabled = true;

        public bool enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (this is MonoBehaviour mb) mb.OnEnabledChanged();
            }
        }
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Creating with new runs no check in this stub. Unity logs a warning that the type must be
        /// made with CreateInstance.
        /// </summary>
        public ScriptableObject() { Serialization.InitFields(this); }

        public static T CreateInstance<T>() where T : ScriptableObject { return (T)Serialization.Create(typeof(T)); }
    }
}
