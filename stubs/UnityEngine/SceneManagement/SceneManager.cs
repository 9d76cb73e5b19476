// Stand-in for UnityEngine.SceneManagement.SceneManager: scenes by name, built by a builder registered with RegisterScene
// (scenes are not written); single or additive loads, sync or async, unloads, the active scene and the scene events.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        static readonly Dictionary<int, SceneData> s_Data = new();
        static readonly List<SceneData> s_Loaded = new();
        static readonly List<(string name, Action<Scene> build)> s_Registered = new();
        static SceneData s_Active, s_Building, s_DontDestroy;
        static int s_NextHandle;
        // Prefab assets live here: in no loaded scene.
        internal static readonly SceneData s_AssetScene = new() { handle = -1, name = "" };

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;

        /// <summary>Stand-in only: declares a scene; its builder creates the scene's objects each time it loads. Build index = registration order.</summary>
        public static void RegisterScene(string name, Action<Scene> build) => s_Registered.Add((name, build));

        internal static SceneData GetData(int handle) => s_Data.TryGetValue(handle, out var d) ? d : null;

        static SceneData NewScene(string name, int buildIndex, bool listed)
        {
            var data = new SceneData { handle = ++s_NextHandle, name = name, buildIndex = buildIndex, loaded = true };
            s_Data[data.handle] = data;
            if (listed) s_Loaded.Add(data);
            return data;
        }

        // With nothing loaded yet, objects go to an untitled scene, as in a fresh editor scene.
        static SceneData Active => s_Active ??= NewScene("Untitled", -1, true);
        internal static SceneData SceneForNewObject() => s_Building ?? Active;
        internal static SceneData DontDestroyScene => s_DontDestroy ??= NewScene("DontDestroyOnLoad", -1, false);

        public static int sceneCount => s_Loaded.Count;
        public static Scene GetActiveScene() => new Scene(Active.handle);
        public static Scene GetSceneAt(int index) => new Scene(s_Loaded[index].handle);
        public static Scene GetSceneByName(string name) => new Scene(s_Loaded.FirstOrDefault(s => s.name == name)?.handle ?? 0);

        static void SetActive(SceneData data) => s_Active = data;

        static int IndexOf(string name)
        {
            int index = s_Registered.FindIndex(r => r.name == name);
            if (index < 0) Debug.LogError($"Scene '{name}' couldn't be loaded because it has not been registered (SceneManager.RegisterScene).");
            return index;
        }

        /// <summary>Loads at once when called outside the loop, otherwise at the start of the next frame (as Unity loads "in the next frame").</summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => LoadScene(IndexOf(sceneName), mode);

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
        {
            if (sceneBuildIndex < 0 || sceneBuildIndex >= s_Registered.Count) return;
            if (EngineLoop.InStep) AsyncOperation.Schedule(null, () => Load(sceneBuildIndex, mode));
            else Load(sceneBuildIndex, mode);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            int index = IndexOf(sceneName);
            if (index < 0) return null;
            var op = new AsyncOperation();
            AsyncOperation.Schedule(op, () => Load(index, mode));
            return op;
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneParameters parameters) => LoadSceneAsync(sceneName, parameters.loadSceneMode);

        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            var data = scene.Data;
            if (data == null || !s_Loaded.Contains(data)) { Debug.LogError("Scene to unload is invalid"); return null; }
            var op = new AsyncOperation();
            AsyncOperation.Schedule(op, () => { if (s_Loaded.Contains(data)) Unload(data); });
            return op;
        }

        // Single: the loaded scenes are unloaded first (their objects destroyed, DontDestroyOnLoad ones kept).
        // The builder runs with Awake/OnEnable held back, so that it can wire fields; then sceneLoaded is raised.
        static void Load(int index, LoadSceneMode mode)
        {
            var (name, build) = s_Registered[index];
            if (mode == LoadSceneMode.Single) foreach (var s in s_Loaded.ToArray()) Unload(s);
            var data = NewScene(name, index, true);
            if (mode == LoadSceneMode.Single || s_Active == null) SetActive(data);
            var scene = new Scene(data.handle);
            var outer = s_Building;
            s_Building = data;
            EngineLoop.Suspend();
            try { build?.Invoke(scene); }
            catch (Exception e) { Debug.LogException(e); }
            finally { s_Building = outer; EngineLoop.Resume(); }
            Raise(sceneLoaded, h => h(scene, mode));
        }

        static void Unload(SceneData data)
        {
            foreach (var root in new Scene(data.handle).GetRootGameObjects()) EngineLoop.DestroyNow(root);
            data.loaded = false;
            s_Loaded.Remove(data);
            if (ReferenceEquals(s_Active, data)) s_Active = s_Loaded.FirstOrDefault();
            Raise(sceneUnloaded, h => h(new Scene(data.handle)));
        }

        static void Raise<T>(T handlers, Action<T> call) where T : Delegate
        {
            if (handlers == null) return;
            foreach (T h in handlers.GetInvocationList())
                try { call(h); } catch (Exception e) { Debug.LogException(e); }
        }

        internal static void ResetState()
        {
            s_Data.Clear(); s_Loaded.Clear(); s_Registered.Clear();
            s_Active = s_Building = s_DontDestroy = null;
            sceneLoaded = null; sceneUnloaded = null;
        }
    }
}
