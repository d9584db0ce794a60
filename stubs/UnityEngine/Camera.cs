// Stand-in for the Unity engine (UnityEngine.Camera): keeps its settings and does the screen/viewport/world
// conversions (orthographic and perspective); renders nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2, MotionVectors = 4 }

    public struct Ray
    {
        Vector3 m_Origin;
        Vector3 m_Direction;

        public Ray(Vector3 origin, Vector3 direction) { m_Origin = origin; m_Direction = direction.normalized; }

        public Vector3 origin { get { return m_Origin; } set { m_Origin = value; } }
        public Vector3 direction { get { return m_Direction; } set { m_Direction = value.normalized; } }
        public Vector3 GetPoint(float distance) { return m_Origin + m_Direction * distance; }
        public override string ToString() { return string.Format("Origin: {0}, Dir: {1}", m_Origin, m_Direction); }
    }

    public class Camera : Behaviour
    {
        public Camera()
        {
            orthographicSize = 5f;
            fieldOfView = 60f;
            nearClipPlane = 0.3f;
            farClipPlane = 1000f;
            clearFlags = CameraClearFlags.Skybox;
            backgroundColor = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
            cullingMask = -1;
            rect = new Rect(0f, 0f, 1f, 1f);
        }

        public float orthographicSize { get; set; }
        public bool orthographic { get; set; }
        public float fieldOfView { get; set; }
        public float nearClipPlane { get; set; }
        public float farClipPlane { get; set; }
        public CameraClearFlags clearFlags { get; set; }
        public Color backgroundColor { get; set; }
        public int cullingMask { get; set; }
        public int eventMask { get; set; }
        public float depth { get; set; }
        public RenderTexture targetTexture { get; set; }
        public int targetDisplay { get; set; }
        public Rect rect { get; set; }
        public bool allowHDR { get; set; }
        public bool allowMSAA { get; set; }
        public bool useOcclusionCulling { get; set; }
        public DepthTextureMode depthTextureMode { get; set; }
        public TransparencySortMode transparencySortMode { get; set; }

        float m_Aspect = -1f;
        public float aspect
        {
            get { return m_Aspect > 0f ? m_Aspect : (pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f); }
            set { m_Aspect = value; }
        }
        public void ResetAspect() { m_Aspect = -1f; }

        int TargetWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
        int TargetHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }

        public Rect pixelRect
        {
            get { Rect r = rect; return new Rect(r.x * TargetWidth, r.y * TargetHeight, r.width * TargetWidth, r.height * TargetHeight); }
            set { rect = new Rect(value.x / Math.Max(1, TargetWidth), value.y / Math.Max(1, TargetHeight), value.width / Math.Max(1, TargetWidth), value.height / Math.Max(1, TargetHeight)); }
        }
        public int pixelWidth { get { return (int)pixelRect.width; } }
        public int pixelHeight { get { return (int)pixelRect.height; } }
        /// <summary>
        /// These equal the unscaled pixel size here, while Unity scales them by the dynamic
        /// resolution factor.
        /// </summary>
        public int scaledPixelWidth { get { return pixelWidth; } }
        public int scaledPixelHeight { get { return pixelHeight; } }

        static bool IsUsable(Camera c)
        {
            return c != null && c.enabled && c.gameObject != null && c.gameObject.activeInHierarchy;
        }

        static List<Camera> Alive()
        {
            var list = new List<Camera>();
            foreach (var o in FindObjectsOfType(typeof(Camera), false))
            {
                var c = (Camera)o;
                if (IsUsable(c)) list.Add(c);
            }
            list.Sort((a, b) => a.depth.CompareTo(b.depth));
            return list;
        }

        /// <summary>The first enabled camera tagged "MainCamera", as in the engine; null when there is none.</summary>
        public static Camera main
        {
            get
            {
                foreach (var c in Alive()) if (c.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        public static Camera current { get; internal set; }
        public static Camera[] allCameras { get { return Alive().ToArray(); } }
        public static int allCamerasCount { get { return Alive().Count; } }
        public static int GetAllCameras(Camera[] cameras)
        {
            var all = Alive();
            int n = Math.Min(cameras.Length, all.Count);
            for (int i = 0; i < n; i++) cameras[i] = all[i];
            return n;
        }

        public delegate void CameraCallback(Camera cam);

        /// Called after each camera's render.
        public static CameraCallback onPostRender;

        /// Draws nothing; the scripts on the camera's object get OnPreRender and OnPostRender, as for a real render,
        /// then onPostRender is called.
        public void Render()
        {
            current = this;
            gameObject.SendMessage("OnPreRender", SendMessageOptions.DontRequireReceiver);
            gameObject.SendMessage("OnPostRender", SendMessageOptions.DontRequireReceiver);
            if (onPostRender != null) onPostRender(this);
            current = null;
        }
        /// <summary>
        /// The replacement-shader calls do nothing here, while in Unity they render, or set the
        /// camera up to render, with the given shader.
        /// </summary>
        public void RenderWithShader(Shader shader, string replacementTag) { }
        public void SetReplacementShader(Shader shader, string replacementTag) { }
        public void ResetReplacementShader() { }
        /// <summary>
        /// Copies only the settings listed here and leaves the transform as it is, while Unity
        /// copies all camera settings and also sets this camera's transform to match the other.
        /// </summary>
        public void CopyFrom(Camera other)
        {
            if (other == null) return;
            orthographicSize = other.orthographicSize; orthographic = other.orthographic; fieldOfView = other.fieldOfView;
            nearClipPlane = other.nearClipPlane; farClipPlane = other.farClipPlane; clearFlags = other.clearFlags;
            backgroundColor = other.backgroundColor; cullingMask = other.cullingMask; depth = other.depth;
            targetTexture = other.targetTexture; rect = other.rect; m_Aspect = other.m_Aspect;
        }

        // ---- conversions: camera space has +z forward; viewport is 0..1 over the camera's pixel rect ----

        Vector3 WorldToCameraLocal(Vector3 world)
        {
            Transform t = transform;
            if (t == null) return world;
            return Quaternion.Inverse(t.rotation) * (world - t.position);
        }

        Vector3 CameraLocalToWorld(Vector3 local)
        {
            Transform t = transform;
            if (t == null) return local;
            return t.rotation * local + t.position;
        }

        float HalfHeightAt(float z)
        {
            if (orthographic) return orthographicSize;
            return Math.Abs(z) * (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = WorldToCameraLocal(position);
            float halfH = HalfHeightAt(local.z);
            float halfW = halfH * aspect;
            if (halfH == 0f) return new Vector3(0.5f, 0.5f, local.z);
            return new Vector3(local.x / halfW * 0.5f + 0.5f, local.y / halfH * 0.5f + 0.5f, local.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float halfH = HalfHeightAt(position.z);
            float halfW = halfH * aspect;
            var local = new Vector3((position.x - 0.5f) * 2f * halfW, (position.y - 0.5f) * 2f * halfH, position.z);
            return CameraLocalToWorld(local);
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3(r.width == 0f ? 0f : (position.x - r.x) / r.width, r.height == 0f ? 0f : (position.y - r.y) / r.height, position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position) { return ViewportToScreenPoint(WorldToViewportPoint(position)); }
        public Vector3 ScreenToWorldPoint(Vector3 position) { return ViewportToWorldPoint(ScreenToViewportPoint(position)); }

        public Ray ViewportPointToRay(Vector3 position)
        {
            if (orthographic)
            {
                Vector3 origin = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
                return new Ray(origin, transform != null ? transform.rotation * Vector3.forward : Vector3.forward);
            }
            // For a perspective camera the ray starts at the camera's position, whereas Unity's
            // ray starts on the near clip plane.
            Vector3 o = transform != null ? transform.position : Vector3.zero;
            Vector3 p = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            return new Ray(o, p - o);
        }

        public Ray ScreenPointToRay(Vector3 position) { return ViewportPointToRay(ScreenToViewportPoint(position)); }

        public Matrix4x4 worldToCameraMatrix
        {
            get
            {
                Transform t = transform;
                if (t == null) return Matrix4x4.identity;
                return Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * Matrix4x4.TRS(t.position, t.rotation, Vector3.one).inverse;
            }
        }

        public Matrix4x4 cameraToWorldMatrix { get { return worldToCameraMatrix.inverse; } }

        public Matrix4x4 projectionMatrix
        {
            get
            {
                if (orthographic)
                {
                    float h = orthographicSize, w = h * aspect;
                    return Matrix4x4.Ortho(-w, w, -h, h, nearClipPlane, farClipPlane);
                }
                float f = 1f / (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
                var m = new Matrix4x4();
                m.m00 = f / aspect; m.m11 = f;
                m.m22 = -(farClipPlane + nearClipPlane) / (farClipPlane - nearClipPlane);
                m.m23 = -2f * farClipPlane * nearClipPlane / (farClipPlane - nearClipPlane);
                m.m32 = -1f;
                return m;
            }
            // A value set here is dropped and the getter keeps computing the matrix, unlike Unity,
            // which uses the set matrix until ResetProjectionMatrix.
            set { }
        }
        public void ResetProjectionMatrix() { }
    }

    public enum TransparencySortMode { Default = 0, Perspective = 1, Orthographic = 2, CustomAxis = 3 }
}
