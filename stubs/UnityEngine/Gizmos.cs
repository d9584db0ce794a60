// Stand-in for the Unity engine (UnityEngine.Gizmos): keeps the gizmo state, draws nothing.
namespace UnityEngine
{
    public static class Gizmos
    {
        static Color s_Color = Color.white;
        static Matrix4x4 s_Matrix = Matrix4x4.identity;

        public static Color color { get { return s_Color; } set { s_Color = value; } }
        public static Matrix4x4 matrix { get { return s_Matrix; } set { s_Matrix = value; } }

        /// <summary>
        /// These Draw methods have empty bodies; Unity renders them in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawIcon(Vector3 center, string name) { }
    }
}
