// Stand-in for the Unity engine: scenes and SceneManager; scenes are registered by the host and composed in code.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    internal sealed class SceneData
    {
        public string name;
        public int buildIndex;
        public bool loaded;
        public bool awake;
    }

    public partial struct Scene
    {
        internal readonly SceneData data;

        internal Scene(SceneData data)
        {
            this.data = data;
        }

        public string name => data?.name;

        public bool isLoaded => data != null && data.loaded;

        public int handle => data == null ? 0 : data.GetHashCode();

        public bool IsValid() => data != null;

        public GameObject[] GetRootGameObjects()
        {
            SceneData scene = data;
            return GameObject.LiveObjects().Where(g => g.sceneData == scene && g.transform.parent == null).ToArray();
        }

        public override bool Equals(object other) => other is Scene s && s.data == data;

        public override int GetHashCode() => handle;
    }

    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public static partial class SceneManager
    {
        private static readonly List<(string name, Action build)> Registered = new List<(string, Action)>();
        private static readonly List<SceneData> Loaded = new List<SceneData>();
        private static readonly List<(AsyncOperation op, Action run)> Pending = new List<(AsyncOperation, Action)>();
        private static SceneData active;
        private static SceneData composing;
        private static SceneData dontDestroyOnLoad;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static event UnityAction<Scene> sceneUnloaded;

        public static event UnityAction<Scene, Scene> activeSceneChanged;

        public static int sceneCount => Loaded.Count;

        internal static Scene DontDestroyOnLoadScene =>
            new Scene(dontDestroyOnLoad ??= new SceneData { name = "DontDestroyOnLoad", buildIndex = -1, loaded = true, awake = true });

        internal static SceneData SceneForNewObjects
        {
            get
            {
                if (composing != null)
                {
                    return composing;
                }
                if (active == null)
                {
                    active = new SceneData { name = "Untitled", buildIndex = -1, loaded = true, awake = true };
                    Loaded.Add(active);
                }
                return active;
            }
        }

        public static void StandInRegisterScene(string name, Action build)
        {
            Registered.RemoveAll(r => r.name == name);
            Registered.Add((name, build));
        }

        internal static void StandInReset()
        {
            Loaded.Clear();
            Pending.Clear();
            active = composing = dontDestroyOnLoad = null;
        }

        public static Scene GetActiveScene() => new Scene(SceneForNewObjects);

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded)
            {
                return false;
            }
            Scene previous = new Scene(active);
            active = scene.data;
            activeSceneChanged?.Invoke(previous, scene);
            return true;
        }

        public static Scene GetSceneByName(string name) => new Scene(Loaded.FirstOrDefault(s => s.name == name));

        public static void LoadScene(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            int index = Registered.FindIndex(r => r.name == sceneName);
            if (index < 0)
            {
                Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings.");
                return null;
            }
            // Progress is 0.9 at once, the value Unity reports only after loading finishes and
            // activation waits. Here nothing is built until ProcessPending runs the queued action.
            var op = new AsyncOperation { progress = 0.9f };
            Pending.Add((op, () => Load(index, mode)));
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            // Only a scene that isn't loaded, or isn't valid, is refused here. Unity also refuses
            // to unload the last loaded scene, which this stub queues and unloads like any other.
            if (!scene.isLoaded)
            {
                return null;
            }
            var op = new AsyncOperation();
            Pending.Add((op, () => Unload(scene.data)));
            return op;
        }

        internal static void ProcessPending()
        {
            EngineLoop.EnsureMainThreadContext();
            while (Pending.Count > 0 && Pending[0].op.allowSceneActivation)
            {
                var (op, run) = Pending[0];
                Pending.RemoveAt(0);
                run();
                op.Complete();
            }
        }

        private static void Load(int index, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (SceneData old in Loaded.ToList())
                {
                    Unload(old);
                }
            }
            var scene = new SceneData { name = Registered[index].name, buildIndex = index };
            composing = scene;
            try
            {
                Registered[index].build();
            }
            finally
            {
                composing = null;
            }
            scene.loaded = true;
            Loaded.Add(scene);
            if (mode == LoadSceneMode.Single || active == null)
            {
                active = scene;
            }
            scene.awake = true;
            EngineLoop.LevelLoadTime = Time.time;
            foreach (GameObject root in new Scene(scene).GetRootGameObjects())
            {
                root.WakeHierarchy();
            }
            sceneLoaded?.Invoke(new Scene(scene), mode);
        }

        private static void Unload(SceneData scene)
        {
            foreach (GameObject root in new Scene(scene).GetRootGameObjects())
            {
                root.DestroyNow();
            }
            scene.loaded = false;
            Loaded.Remove(scene);
            if (active == scene)
            {
                active = Loaded.FirstOrDefault();
            }
            sceneUnloaded?.Invoke(new Scene(scene));
        }
    }
}
