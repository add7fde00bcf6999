// The engine's part of loading a scene: no scene file exists here, so a scene is built in code. An object
// is made with the component a script names, and every serialized reference a scene would have filled in
// and that the code leaves empty is filled the plainest way: a component on a child object, a blank
// placeholder for art, a linear curve. Objects that stand once in a scene (panels, handlers, managers)
// are shared by all that refer to them. The scene's root objects are built inactive, then activated in
// the order they were added, so that Awake runs after every reference is set, as in a loaded scene.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

public class SceneBuilder
{
    const int _maxDepth = 8;
    readonly Dictionary<Type, Component> _shared = new Dictionary<Type, Component>();
    readonly Transform _prefabs;

    readonly List<GameObject> _roots = new List<GameObject>();

    /// <summary>How many elements an empty serialized array of components or [Serializable] classes gets,
    /// by declaring type and field name (none when absent).</summary>
    public Dictionary<string, int> ArrayLengths = new Dictionary<string, int>();

    /// <summary>The components that a script expects beside it on its object, by the script's type.</summary>
    public Dictionary<Type, Type[]> Siblings = new Dictionary<Type, Type[]>
    {
        { typeof(UnityEngine.UI.Graphic), new[] { typeof(CanvasRenderer) } },
        { typeof(RichText), new[] { typeof(CanvasRenderer) } },
    };

    /// <summary>The components a prefab field's placeholder holds, by declaring type and field name.</summary>
    public Dictionary<string, Type[]> Prefabs = new Dictionary<string, Type[]>();

    public SceneBuilder(string sceneName)
    {
        // Prefabs are assets, not scene objects: they sit under an object that is never active.
        GameObject prefabs = new GameObject(sceneName + " prefabs");
        prefabs.SetActive(false);
        _prefabs = prefabs.transform;
    }

    public T Add<T>(string name = null, Transform parent = null) where T : Component
    {
        return (T)Add(typeof(T), name ?? typeof(T).Name, parent, 0);
    }

    /// <summary>The scene's root objects, as added; inactive until Activate.</summary>
    public IReadOnlyList<GameObject> Roots { get { return _roots; } }

    public void Activate()
    {
        foreach (GameObject root in _roots) root.SetActive(true);
    }

    Component Add(Type type, string name, Transform parent, int depth)
    {
        GameObject go = new GameObject(name);
        if (parent == null)
        {
            go.SetActive(false);
            _roots.Add(go);
        }
        go.AddComponent<RectTransform>();
        go.transform.SetParent(parent, false);
        if (typeof(Panel).IsAssignableFrom(type)) go.AddComponent<Canvas>();
        Component c = type == typeof(Transform) || type == typeof(RectTransform) ? go.transform : go.AddComponent(type);
        if (IsShared(type)) _shared[type] = c;
        Type[] siblings;
        for (Type t = type; t != null; t = t.BaseType)
            if (Siblings.TryGetValue(t, out siblings))
                foreach (Type s in siblings) Wire(go.AddComponent(s), go.transform, depth + 1);
        Wire(c, c.transform, depth);
        return c;
    }

    static bool IsShared(Type type)
    {
        return typeof(Panel).IsAssignableFrom(type) || typeof(GUIHandler).IsAssignableFrom(type)
            || type.Name.EndsWith("Manager") || type.Name.EndsWith("Handler");
    }

    /// <summary>Fills the serialized fields of a component or [Serializable] object that are left empty.</summary>
    public void Wire(object target, Transform owner, int depth)
    {
        for (Type t = target.GetType(); t != null && t.Assembly != typeof(Object).Assembly && t != typeof(object); t = t.BaseType)
        {
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute)) || !(f.IsPublic || f.IsDefined(typeof(SerializeField)))) continue;
                object value = Fill(f.FieldType, f.GetValue(target), t.Name + "." + f.Name, f.Name, owner, depth);
                if (value != null) f.SetValue(target, value);
            }
        }
    }

    object Fill(Type type, object value, string key, string name, Transform owner, int depth)
    {
        if (type == typeof(AnimationCurve))
        {
            AnimationCurve curve = (AnimationCurve)value;
            return curve != null && curve.keys.Length > 0 ? curve : new AnimationCurve(new Keyframe { time = 0, value = 0, outTangent = 1 }, new Keyframe { time = 1, value = 1, inTangent = 1 });
        }
        if (type.IsArray)
        {
            Array array = (Array)value;
            int length;
            if ((array == null || array.Length == 0) && ArrayLengths.TryGetValue(key, out length))
                array = Array.CreateInstance(type.GetElementType(), length);
            if (array == null) array = Array.CreateInstance(type.GetElementType(), 0);
            for (int i = 0; i < array.Length; i++)
                array.SetValue(Fill(type.GetElementType(), array.GetValue(i), key, name + "_" + i, owner, depth), i);
            return array;
        }
        if (value == null && type == typeof(string)) return "";
        if (value == null && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(type);
        if (value != null && !(value is Object))
        {
            if (Serializable(type)) Wire(value, owner, depth + 1);
            return value;
        }
        if (value is Object o && o) return value;
        if (depth > _maxDepth) return null;
        if (type == typeof(GameObject))
        {
            Type[] components;
            if (!Prefabs.TryGetValue(key, out components)) return Add(typeof(Transform), name, owner, depth + 1).gameObject;
            GameObject prefab = new GameObject(name);
            prefab.transform.SetParent(_prefabs, false);
            prefab.AddComponent<RectTransform>();
            foreach (Type c in components) Wire(prefab.AddComponent(c), prefab.transform, depth + 1);
            return prefab;
        }
        if (typeof(Component).IsAssignableFrom(type))
        {
            // A field of the plain Panel type stands for a panel of its own (each such panel is named by its field).
            foreach (var pair in _shared)
                if (type.IsAssignableFrom(pair.Key) && IsShared(type) && type != typeof(Panel)) return pair.Value;
            if (type.IsAbstract) return null;
            return Add(type, name, owner, depth + 1);
        }
        if (typeof(Object).IsAssignableFrom(type)) return Blank(type, name);
        if (Serializable(type))
        {
            object created = Activator.CreateInstance(type, true);
            Wire(created, owner, depth + 1);
            return created;
        }
        return null;
    }

    static bool Serializable(Type type)
    {
        return type.IsClass && type.IsDefined(typeof(SerializableAttribute), false) && type.Assembly != typeof(Object).Assembly
            && !type.IsAbstract && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
    }

    /// <summary>A blank placeholder for art and other assets (material, sprite, font, texture, sound).</summary>
    static Object Blank(Type type, string name)
    {
        if (type.IsAbstract || typeof(ScriptableObject).IsAssignableFrom(type)) return null;
        Object asset;
        if (type == typeof(Material)) asset = new Material((Shader)null);
        else if (type.GetConstructor(Type.EmptyTypes) != null) asset = (Object)Activator.CreateInstance(type);
        else return null;
        asset.name = name;
        return asset;
    }

    /// <summary>A row of buttons for a panel's array field, each one's OnClick calling the panel's method
    /// of the same place, as the scene's persistent listeners do.</summary>
    public void Buttons<T>(Component panel, string field, params string[] methods) where T : CustomButton
    {
        T[] buttons = new T[methods.Length];
        for (int i = 0; i < methods.Length; i++)
        {
            buttons[i] = (T)Add(typeof(T), methods[i], panel.transform, 1);
            Get<UnityEngine.UI.Text>(buttons[i], "_text").text = methods[i].Substring(2, methods[i].Length - 9).TrimEnd('_');
            buttons[i].OnClick.AddPersistentListener((UnityEngine.Events.UnityAction)Delegate.CreateDelegate(
                typeof(UnityEngine.Events.UnityAction), panel, methods[i]));
        }
        Set(panel, field, buttons);
    }

    /// <summary>A settings row (a SettingsButton or SettingsField) under a panel, of the given type id.</summary>
    public T Setting<T>(Component panel, object typeId) where T : MonoBehaviour
    {
        T row = Add<T>(typeId.ToString(), panel.transform);
        Set(row, "_typeId", Convert.ToInt32(typeId));
        return row;
    }

    /// <summary>Makes a settings button's select call the method, as the scene's persistent listener does.</summary>
    public static SettingsButton OnSelect(SettingsButton button, UnityEngine.Events.UnityAction call)
    {
        Get<UnityEngine.Events.UnityEvent>(button, "_selectCallback_Serialized").AddPersistentListener(call);
        return button;
    }

    /// <summary>Makes a settings field's next/previous call the method, as the scene's persistent listener does.</summary>
    public static SettingsField OnChosen(SettingsField field, UnityEngine.Events.UnityAction<bool> call)
    {
        Get<SettingsField.BoolEvent>(field, "_onChosen_Serialized").AddPersistentListener(call);
        return field;
    }

    /// <summary>A track for every music and sound id, each with a blank clip.</summary>
    public static void AudioTracks(AudioManager audio)
    {
        Set(audio, "_musicTracks", Tracks(typeof(AudioManager).GetNestedType("MusicTrack", BindingFlags.NonPublic), typeof(MUSIC)));
        Set(audio, "_sfxTracks", Tracks(typeof(AudioManager.SFXTrack), typeof(SFX)));
    }

    static Array Tracks(Type track, Type ids)
    {
        object[] values = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Distinct(System.Linq.Enumerable.Cast<object>(Enum.GetValues(ids))));
        Array tracks = Array.CreateInstance(track, values.Length);
        for (int i = 0; i < values.Length; i++)
        {
            object t = Activator.CreateInstance(track, true);
            Set(t, "Id", values[i]);
            Set(t, "Clip", new AudioClip());
            tracks.SetValue(t, i);
        }
        return tracks;
    }

    public static void Set(object target, string field, object value) { FindField(target.GetType(), field).SetValue(target, value); }

    public static T Get<T>(object target, string field) { return (T)FindField(target.GetType(), field).GetValue(target); }

    static FieldInfo FindField(Type type, string field)
    {
        for (Type t = type; t != null; t = t.BaseType)
        {
            FieldInfo f = t.GetField(field, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
            if (f != null) return f;
        }
        throw new MissingFieldException(type.Name, field);
    }
}
