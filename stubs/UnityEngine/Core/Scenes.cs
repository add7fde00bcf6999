// Engine stand-in: UnityEngine.SceneManagement. No scene content exists here, so loading a scene records
// the name asked for and completes; the code stepping the loop reads what was asked.
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal string _name;
        public string name { get { return _name; } }
        public bool isLoaded { get { return SceneManager._loaded.Contains(_name); } }

        public void GetRootGameObjects(List<GameObject> rootGameObjects) { rootGameObjects.Clear(); }
    }

    public static class SceneManager
    {
        internal static readonly List<string> _loaded = new List<string>();
        static readonly List<string> _requested = new List<string>();

        /// <summary>Every scene name asked for by LoadScene or LoadSceneAsync, in order.</summary>
        public static IReadOnlyList<string> requestedScenes { get { return _requested; } }

        public static void LoadScene(string sceneName) { Load(sceneName, LoadSceneMode.Single); }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            Load(sceneName, mode);
            return new AsyncOperation();
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            _loaded.Remove(sceneName);
            return new AsyncOperation();
        }

        public static Scene GetSceneByName(string name) { return new Scene { _name = name }; }

        static void Load(string sceneName, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single) _loaded.Clear();
            _loaded.Add(sceneName);
            _requested.Add(sceneName);
        }

        internal static void Reset()
        {
            _loaded.Clear();
            _requested.Clear();
        }
    }
}
