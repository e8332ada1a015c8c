// Stand-in for UnityEngine.SceneManagement: scenes built by registered builders, loaded single or additive.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal readonly int handle;
        internal Scene(int handle) { this.handle = handle; }

        SceneManager.Info info => SceneManager.infos.TryGetValue(handle, out var i) ? i : null;
        public string name => info?.name;
        public bool isLoaded => info != null && info.loaded;

        public GameObject[] GetRootGameObjects()
        {
            var list = new List<GameObject>();
            foreach (var go in GameObject.all.ToArray())
                if (go.sceneHandle == handle && go.transform.parentT == null && !go.destroyed && go.isLive) list.Add(go);
            return list.ToArray();
        }

        public static bool operator ==(Scene a, Scene b) => a.handle == b.handle;
        public static bool operator !=(Scene a, Scene b) => a.handle != b.handle;
        public override bool Equals(object o) => o is Scene s && s.handle == handle;
        public override int GetHashCode() => handle;
    }

    public static class SceneManager
    {
        internal class Info { public string name; public bool loaded; }

        internal const int dontDestroyScene = -1;
        const int firstScene = 1;
        internal static readonly Dictionary<int, Info> infos = new Dictionary<int, Info>();
        /// <summary>
        /// Scenes here are made by running the Action registered under their name, where Unity
        /// instead loads scene assets added to the build settings.
        /// </summary>
        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static int nextHandle, activeHandle, buildingHandle;
        static (string name, LoadSceneMode mode)? pendingLoad;

        static SceneManager() => ResetScenes();

        /// <summary>Objects made now belong to this scene: the one being built, else the active one.</summary>
        internal static int creatingScene => buildingHandle != 0 ? buildingHandle : activeHandle;

        /// <summary>(Stand-in only.) Registers the code that builds a scene; loading the scene runs it.</summary>
        public static void Register(string name, Action build) => builders[name] = build;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        // Before any load there is one empty untitled scene, active. Registrations are kept.
        internal static void ResetScenes()
        {
            infos.Clear();
            infos[dontDestroyScene] = new Info { name = "DontDestroyOnLoad", loaded = true };
            infos[firstScene] = new Info { name = "", loaded = true };
            nextHandle = activeHandle = firstScene;
            buildingHandle = 0;
            pendingLoad = null;
        }

        /// <summary>Loads at once between frames; called inside a frame it loads at the end of that frame, as Unity does.</summary>
        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            if (EngineLoop.inFrame) pendingLoad = (sceneName, mode);
            else Load(sceneName, mode);
        }

        /// <summary>The load runs in the next frame, before EngineLoop.onUpdate; the operation is then done.</summary>
        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            // The whole load runs in one step when EngineLoop runs the operation, where Unity
            // spreads an async load over several frames, reporting progress and honouring
            // allowSceneActivation.
            var op = new AsyncOperation { run = () => Load(sceneName, mode) };
            EngineLoop.operations.Add(op);
            return op;
        }

        internal static void RunPendingLoad()
        {
            if (pendingLoad is var (name, mode)) { pendingLoad = null; Load(name, mode); }
        }

        static void Load(string sceneName, LoadSceneMode mode)
        {
            if (!builders.TryGetValue(sceneName, out var build))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it is not registered");
                return;
            }
            if (mode == LoadSceneMode.Single)
                foreach (var pair in new List<KeyValuePair<int, Info>>(infos))
                    if (pair.Key != dontDestroyScene && pair.Value.loaded) Unload(pair.Key);
            int handle = ++nextHandle;
            infos[handle] = new Info { name = sceneName };
            if (mode == LoadSceneMode.Single) activeHandle = handle;
            int outer = buildingHandle;
            buildingHandle = handle;
            EngineLoop.wakeHold++;
            try { build(); }
            finally { EngineLoop.wakeHold--; buildingHandle = outer; }
            infos[handle].loaded = true;
            if (EngineLoop.wakeHold == 0)
                foreach (var go in GameObject.all.ToArray())
                    if (go.transform.parentT == null) go.WakeTree();
            var scene = new Scene(handle);
            if (sceneLoaded != null)
                foreach (Action<Scene, LoadSceneMode> h in sceneLoaded.GetInvocationList())
                    try { h(scene, mode); } catch (Exception e) { Debug.LogException(e); }
        }

        static void Unload(int handle)
        {
            foreach (var root in new Scene(handle).GetRootGameObjects()) root.DestroyNow();
            infos[handle].loaded = false;
        }

        public static Scene GetActiveScene() => new Scene(activeHandle);

        public static Scene GetSceneByName(string name)
        {
            foreach (var pair in infos)
                if (pair.Value.loaded && pair.Value.name == name) return new Scene(pair.Key);
            return default;
        }

        /// <summary>Moves every object of the source scene into the destination; the source is unloaded.</summary>
        public static void MergeScenes(Scene sourceScene, Scene destinationScene)
        {
            // Neither scene is checked here, where Unity throws an ArgumentException when a scene
            // passed to MergeScenes is invalid or not loaded.
            foreach (var root in sourceScene.GetRootGameObjects()) root.SetSceneTree(destinationScene.handle);
            if (infos.TryGetValue(sourceScene.handle, out var info)) info.loaded = false;
            if (activeHandle == sourceScene.handle) activeHandle = destinationScene.handle;
        }
    }
}
