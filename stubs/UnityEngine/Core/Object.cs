// Engine stand-in: UnityEngine.Object, the base of everything the engine owns. Equality follows the
// engine's documented rule that a destroyed object compares equal to null and converts to false.
// Instantiate copies a GameObject with its children, components and their serialized field values.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int _nextId;
        internal int _id = ++_nextId;
        internal bool _destroyed;
        string _name = "";

        internal static int NextId() { return ++_nextId; }

        /// <summary>A component's name is its object's name, as in the engine.</summary>
        public string name
        {
            get { return this is Component c && c.gameObject != null ? c.gameObject.name : _name; }
            set
            {
                if (this is Component c && c.gameObject != null) c.gameObject.name = value;
                else _name = value ?? "";
            }
        }

        public int GetInstanceID() { return _id; }

        /// <summary>A destroyed object equals null; otherwise only itself (so lists find it even once destroyed).</summary>
        public override bool Equals(object other)
        {
            if (other == null) return IsNull(this);
            return ReferenceEquals(this, other);
        }

        public override int GetHashCode() { return _id; }

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o._destroyed; }

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static implicit operator bool(Object o) { return !IsNull(o); }

        public static T Instantiate<T>(T original) where T : Object
        {
            return Instantiate(original, null);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject go = original as GameObject;
            Component comp = original as Component;
            if (go != null || comp != null)
            {
                GameObject copy = Cloner.CloneHierarchy(go ?? comp.gameObject, parent);
                if (go != null) return (T)(Object)copy;
                // With several components of that type on the object, this stub returns the first
                // copy. Unity returns the copy of the very component given.
                return (T)(Object)copy.GetComponent(comp.GetType());
            }
            return (T)Cloner.CloneAsset(original);
        }

        public static void Destroy(Object obj)
        {
            if (IsNull(obj)) return;
            EngineLoop.QueueDestroy(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (IsNull(obj)) return;
            GameObject go = obj as GameObject;
            Component comp = obj as Component;
            // A Transform passed here is removed like any other component in this stub. Unity
            // refuses with an error and tells you to destroy the GameObject instead.
            if (go != null) go.DestroyNow();
            else if (comp != null) comp.gameObject.RemoveComponent(comp);
            else obj._destroyed = true;
        }

        /// <summary>Keeps the target's root object when another scene replaces the loaded ones.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
            // For a child object, this stub keeps the whole root. Unity only warns that
            // DontDestroyOnLoad works for root objects, and does not apply it.
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.KeptOnLoad = true;
        }

        /// <summary>Every live component of the type on an object active in the hierarchy.</summary>
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var list = new List<T>();
            // Only components are searched, so FindObjectsOfType<GameObject>() gives an empty
            // array here. Unity returns the active GameObjects.
            foreach (GameObject go in GameObject.All)
                foreach (Component c in go.Components)
                    if (c is T t && go.activeInHierarchy) list.Add(t);
            return list.ToArray();
        }
    }

    /// <summary>Copies for Instantiate: the hierarchy with its components and serialized field values;
    /// references into the copied hierarchy point at the copies, as the engine does.</summary>
    internal static class Cloner
    {
        internal static GameObject CloneHierarchy(GameObject source, Transform parent)
        {
            var map = new Dictionary<Object, Object>();
            GameObject root = CreateCopies(source, map);
            root.name = source.name + "(Clone)";
            foreach (var pair in map)
            {
                if (pair.Key is Component) CopyFields(pair.Key, pair.Value, map);
            }
            root.transform.SetParent(parent, false);
            root.ActivateCopy(source.activeSelf);
            return root;
        }

        static GameObject CreateCopies(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(source.name, false);
            copy.tag = source.tag;
            copy.layer = source.layer;
            map[source] = copy;
            if (source.transform is RectTransform) copy.AddComponent<RectTransform>();
            map[source.transform] = copy.transform;
            Transform t = source.transform, ct = copy.transform;
            ct.localPosition = t.localPosition;
            ct.localRotation = t.localRotation;
            ct.localScale = t.localScale;
            foreach (Component c in source.Components)
            {
                if (c is Transform) continue;
                map[c] = copy.AddComponentInactive(c.GetType());
            }
            for (int i = 0; i < t.childCount; i++)
            {
                GameObject child = CreateCopies(t.GetChild(i).gameObject, map);
                child.SetActiveSilently(t.GetChild(i).gameObject.activeSelf);
                child.transform.SetParent(ct, false);
            }
            return copy;
        }

        internal static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in Serialization.SerializedFields(from.GetType()))
                f.SetValue(to, CopyValue(f.GetValue(from), map, 0));
        }

        static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            if (value == null) return null;
            Object o = value as Object;
            if (o != null)
            {
                Object mapped;
                return map != null && map.TryGetValue(o, out mapped) ? mapped : o;
            }
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || value is string || t.IsValueType || depth > 7) return value;
            if (t.IsArray)
            {
                Array src = (Array)value;
                Array dst = Array.CreateInstance(t.GetElementType(), src.Length);
                for (int i = 0; i < src.Length; i++) dst.SetValue(CopyValue(src.GetValue(i), map, depth + 1), i);
                return dst;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList src = (IList)value;
                IList dst = (IList)Activator.CreateInstance(t);
                foreach (object item in src) dst.Add(CopyValue(item, map, depth + 1));
                return dst;
            }
            if (Serialization.IsSerializableClass(t))
            {
                object dst = Serialization.Create(t);
                foreach (FieldInfo f in Serialization.SerializedFields(t))
                    f.SetValue(dst, CopyValue(f.GetValue(value), map, depth + 1));
                return dst;
            }
            return value;
        }

        static readonly MethodInfo _memberwiseClone =
            typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>An asset (material, mesh, data object): its fields copied, collections not shared.</summary>
        internal static Object CloneAsset(Object original)
        {
            // Every field is copied here, serialized or not, and only arrays and generic
            // collections get new instances. Unity's Instantiate copies serialized data alone, so
            // fields that are not serialized keep their initial values.
            Object copy = (Object)_memberwiseClone.Invoke(original, null);
            copy._id = Object.NextId();
            copy.name = original.name + "(Clone)";
            for (Type t = original.GetType(); t != null && t != typeof(Object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object v = f.GetValue(original);
                    if (v is Array a) f.SetValue(copy, a.Clone());
                    else if (v is ICollection && v.GetType().IsGenericType)
                        f.SetValue(copy, Activator.CreateInstance(v.GetType(), v));
                }
            }
            return copy;
        }
    }

}
