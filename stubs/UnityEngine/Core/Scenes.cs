// Engine stand-in: UnityEngine.SceneManagement. No scene content exists here, so loading a scene records
// the name asked for and completes (making the root objects given for it in sceneContents, if any);
// the code stepping the loop reads what was asked.
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal string _name;
        public string name { get { return _name; } }

        public void GetRootGameObjects(List<GameObject> rootGameObjects)
        {
            rootGameObjects.Clear();
            GameObject[] roots;
            if (SceneManager._roots.TryGetValue(_name ?? "", out roots))
                foreach (GameObject go in roots)
                    if (go) rootGameObjects.Add(go);
        }
    }

    public static class SceneManager
    {
        static readonly List<string> _requested = new List<string>();
        internal static readonly Dictionary<string, GameObject[]> _roots = new Dictionary<string, GameObject[]>();

        /// <summary>What a scene holds, by name, standing for its scene file: called when the scene is
        /// loaded, it makes the scene's root objects; unloading the scene destroys them.</summary>
        public static readonly Dictionary<string, System.Func<GameObject[]>> sceneContents = new Dictionary<string, System.Func<GameObject[]>>();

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
            GameObject[] roots;
            if (_roots.TryGetValue(sceneName, out roots))
                foreach (GameObject go in roots) Object.Destroy(go);
            _roots.Remove(sceneName);
            return new AsyncOperation();
        }

        public static Scene GetSceneByName(string name) { return new Scene { _name = name }; }

        static void Load(string sceneName, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single) GameObject.UnloadScenes();
            _requested.Add(sceneName);
            System.Func<GameObject[]> build;
            if (sceneContents.TryGetValue(sceneName, out build)) _roots[sceneName] = build();
        }

        internal static void Reset()
        {
            _requested.Clear();
            _roots.Clear();
            sceneContents.Clear();
        }
    }
}
