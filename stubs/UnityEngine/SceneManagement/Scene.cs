// Stand-in for UnityEngine.SceneManagement.Scene, LoadSceneMode and LoadSceneParameters: a handle onto a scene the stand-in SceneManager keeps.
using System;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct LoadSceneParameters
    {
        public LoadSceneMode loadSceneMode;
        public LoadSceneParameters(LoadSceneMode mode) { loadSceneMode = mode; }
    }

    internal sealed class SceneData
    {
        public int handle;
        public string name;
        public int buildIndex = -1;
        public bool loaded;
    }

    public struct Scene : IEquatable<Scene>
    {
        readonly int m_Handle;
        internal Scene(int handle) { m_Handle = handle; }

        internal SceneData Data => SceneManager.GetData(m_Handle);
        public int handle => m_Handle;
        public string name => Data?.name;
        public int buildIndex => Data?.buildIndex ?? -1;
        public bool isLoaded => Data?.loaded ?? false;
        public bool IsValid() => isLoaded;

        /// <summary>
        /// A scene that is not valid here (IsValid is just isLoaded) still gives an array from this
        /// stub, whereas Unity throws an ArgumentException for an invalid scene.
        /// </summary>
        public GameObject[] GetRootGameObjects()
        {
            var data = Data;
            return EngineLoop.s_Objects.Where(g => !g.m_Destroyed && g.transform.m_Parent is null && ReferenceEquals(g.m_Scene, data)).ToArray();
        }

        public bool Equals(Scene other) => m_Handle == other.m_Handle;
        public override bool Equals(object other) => other is Scene s && Equals(s);
        public override int GetHashCode() => m_Handle;
        public static bool operator ==(Scene a, Scene b) => a.m_Handle == b.m_Handle;
        public static bool operator !=(Scene a, Scene b) => a.m_Handle != b.m_Handle;
    }
}
