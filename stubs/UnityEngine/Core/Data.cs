// Engine stand-in: JsonUtility (the work handed to Newtonsoft.Json, over the fields the engine would
// serialize), Resources (text assets from the Resources folder beside the build), Application (the save
// folder from the UNITY_PERSISTENT_DATA_PATH environment variable), Debug (to the console) and the
// attributes the scripts carry.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        sealed class FieldsResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                return Serialization.SerializedFields(objectType)
                    .Where(f => !typeof(Object).IsAssignableFrom(f.FieldType) && !typeof(Delegate).IsAssignableFrom(f.FieldType))
                    .Cast<MemberInfo>().ToList();
            }

            /// <summary>A type with no parameterless constructor is made without one, as the engine does.</summary>
            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                JsonObjectContract contract = base.CreateObjectContract(objectType);
                if (contract.DefaultCreator == null && !objectType.IsAbstract && !objectType.IsInterface)
                    contract.DefaultCreator = () => Serialization.Create(objectType);
                return contract;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty p = base.CreateProperty(member, memberSerialization);
                p.Readable = p.Writable = true;
                p.Ignored = false;
                return p;
            }
        }

        static readonly JsonSerializerSettings _settings = new JsonSerializerSettings
        {
            ContractResolver = new FieldsResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
        };

        public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            return JsonConvert.DeserializeObject(json, type, _settings);
        }

        public static string ToJson(object obj) { return ToJson(obj, false); }

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            return JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, _settings);
        }
    }

    public class TextAsset : Object
    {
        readonly string _text;
        public TextAsset(string text) { _text = text; }
        public string text { get { return _text; } }
        public override string ToString() { return _text; }
    }

    public static class Resources
    {
        static string Folder { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

        /// <summary>Text assets are files under the Resources folder, named by path without extension;
        /// other assets (prefabs, art) don't exist here, so null.</summary>
        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

        static Object Load(string path, Type type)
        {
            if (!type.IsAssignableFrom(typeof(TextAsset))) return null;
            string full = Path.Combine(Folder, path);
            string dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir)) return null;
            string file = Directory.GetFiles(dir, Path.GetFileName(full) + ".*").OrderBy(f => f).FirstOrDefault();
            if (file == null) return null;
            return new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) };
        }

        /// <summary>
        /// Does nothing and returns an operation that is already done; Unity unloads the
        /// unreferenced assets before its operation completes.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }

        /// <summary>
        /// Empty in this stub; Unity frees the asset from memory.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload) { }
    }

    public static class Application
    {
        /// <summary>The save folder: $UNITY_PERSISTENT_DATA_PATH, else a folder under the user's local data.</summary>
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path))
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "UnityStandIn");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static string version
        {
            // Comes from the entry assembly's version cut to three parts, or 1.0.0 when there is
            // none; Unity reads the version from the player settings.
            get { return Assembly.GetEntryAssembly()?.GetName().Version?.ToString(3) ?? "1.0.0"; }
        }

        /// <summary>Whether the game has asked to quit (the example stops then).</summary>
        public static bool isQuitRequested { get; private set; }

        /// <summary>
        /// Only raises the flag here; Unity closes the running player.
        /// </summary>
        public static void Quit() { isQuitRequested = true; }
    }

    public static class Debug
    {
        public static bool developerConsoleVisible { get; set; }

        static void Write(string prefix, object message)
        {
            string text = prefix + (message == null ? "Null" : message.ToString());
            Console.WriteLine(text);
        }

        public static void Log(object message) { Write("", message); }
        public static void LogWarning(object message) { Write("Warning: ", message); }
        public static void LogError(object message) { Write("Error: ", message); }
        public static void LogException(Exception exception) { Write("Exception: ", exception); }
        /// <summary>
        /// Both draw nothing in this stub; Unity draws the line in the Scene view.
        /// </summary>
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public abstract class PropertyAttribute : Attribute { }

    public sealed class HeaderAttribute : PropertyAttribute
    {
        public readonly string header;
        public HeaderAttribute(string header) { this.header = header; }
    }

    public sealed class SpaceAttribute : PropertyAttribute
    {
        public readonly float height;
        public SpaceAttribute() { height = 8; }
        public SpaceAttribute(float height) { this.height = height; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
        public int order { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute
    {
        public AddComponentMenu(string menuName) { }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        /// <summary>
        /// The type is dropped, so adding the script adds no required component here; Unity adds
        /// the required component along with it.
        /// </summary>
        public RequireComponent(Type requiredComponent) { }
    }
}
