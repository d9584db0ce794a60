// Stand-in for the Unity engine (UnityEngine.SceneManagement.Scene): a handle to a loaded scene and its root objects.
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public struct Scene
    {
        internal int m_Handle;

        internal Scene(int handle) { m_Handle = handle; }

        public int handle { get { return m_Handle; } }
        public string name { get { var d = SceneManager.Data(m_Handle); return d == null ? null : d.Name; } }
        /// <summary>
        /// The path is always built from a fixed Assets/Scenes folder and the scene name, unlike
        /// Unity, which reports the scene asset's real path.
        /// </summary>
        public string path { get { var d = SceneManager.Data(m_Handle); return d == null ? null : "Assets/Scenes/" + d.Name + ".unity"; } }
        public int buildIndex { get { var d = SceneManager.Data(m_Handle); return d == null ? -1 : d.BuildIndex; } }
        public bool isLoaded { get { var d = SceneManager.Data(m_Handle); return d != null && d.IsLoaded; } }
        /// <summary>
        /// Always false here, unlike Unity, where in the editor it reports unsaved changes.
        /// </summary>
        public bool isDirty { get { return false; } }
        public int rootCount { get { return GetRootGameObjects().Length; } }

        public bool IsValid() { return SceneManager.Data(m_Handle) != null; }

        public GameObject[] GetRootGameObjects()
        {
            var list = new List<GameObject>();
            GetRootGameObjects(list);
            return list.ToArray();
        }

        public void GetRootGameObjects(List<GameObject> rootGameObjects)
        {
            rootGameObjects.Clear();
            foreach (var r in Engine.s_Roots)
                if (!r.m_Destroyed && r.gameObject.m_SceneHandle == m_Handle) rootGameObjects.Add(r.gameObject);
        }

        public static bool operator ==(Scene lhs, Scene rhs) { return lhs.m_Handle == rhs.m_Handle; }
        public static bool operator !=(Scene lhs, Scene rhs) { return lhs.m_Handle != rhs.m_Handle; }
        public override bool Equals(object other) { return other is Scene && ((Scene)other).m_Handle == m_Handle; }
        public override int GetHashCode() { return m_Handle; }
    }
}
