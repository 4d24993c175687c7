// Stand-in for UnityEngine.SceneManagement (Scene, SceneManager, LoadSceneMode) (Unity engine core).
// There are no scene files: the active scene is a name and its content is whatever root objects
// exist. LoadScene (Single) takes effect at the end of the current frame (or at the start of the next
// Step when called between frames): every root object not kept by DontDestroyOnLoad is destroyed,
// the name changes, EngineLoop.SceneBuilder (the host) builds the new content, then sceneLoaded is
// raised. No additive or async loading, no build index list.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
    }

    public struct Scene
    {
        private readonly string m_Name;
        private readonly bool m_DontDestroyOnLoadScene;

        internal Scene(string name, bool ddol)
        {
            m_Name = name;
            m_DontDestroyOnLoadScene = ddol;
        }

        public string name => m_Name;

        /// <summary>The scene's root GameObjects (active or not) in sibling order.</summary>
        public GameObject[] GetRootGameObjects()
        {
            var list = new List<GameObject>();
            if (m_Name == null) return list.ToArray();
            foreach (GameObject go in EngineLoop.RootGameObjects())
                if (go.m_DontDestroyOnLoad == m_DontDestroyOnLoadScene) list.Add(go);
            return list.ToArray();
        }

        public override string ToString() => m_Name ?? "";
    }

    public static class SceneManager
    {
        private const string DefaultSceneName = "SampleScene";
        private static string s_ActiveName = DefaultSceneName;
        private static string s_PendingLoad;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() => new Scene(s_ActiveName, false);

        /// <summary>Loads the named scene at the end of the frame (see the file comment).</summary>
        public static void LoadScene(string sceneName)
        {
            if (string.IsNullOrEmpty(sceneName)) { Debug.LogError("LoadScene: no scene name given"); return; }
            s_PendingLoad = sceneName;
        }

        /// <summary>Host/tests: names the scene that is active from the start, without loading anything.</summary>
        public static void SetActiveSceneName(string sceneName) => s_ActiveName = sceneName ?? DefaultSceneName;

        internal static void ProcessPendingLoad()
        {
            if (s_PendingLoad == null) return;
            string next = s_PendingLoad;
            s_PendingLoad = null;
            foreach (GameObject go in EngineLoop.RootGameObjects())
                if (!go.m_DontDestroyOnLoad && Object.IsAlive(go)) EngineLoop.DestroyNow(go);
            s_ActiveName = next;
            Debug.Log("Scene loaded: " + next);
            EngineLoop.SceneBuilder?.Invoke(next);
            Action<Scene, LoadSceneMode> handlers = sceneLoaded;
            if (handlers == null) return;
            foreach (Action<Scene, LoadSceneMode> h in handlers.GetInvocationList())
            {
                try { h(new Scene(next, false), LoadSceneMode.Single); }
                catch (Exception e) { EngineLoop.ReportException(e); }
            }
        }

        internal static void ResetState()
        {
            s_ActiveName = DefaultSceneName;
            s_PendingLoad = null;
            sceneLoaded = null;
        }
    }
}
