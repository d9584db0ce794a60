// Stand-in for the Unity engine (UnityEngine.Collider and its shapes): keeps the shape and works out its
// world bounds; there is no physics simulation here, only the trigger messages of overlapping bounds (Rigidbody.cs).
using System;

namespace UnityEngine
{
    public class Collider : Component
    {
        bool m_Enabled = true;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public bool isTrigger { get; set; }
        public float contactOffset { get; set; }

        /// <summary>World-space bounds of the shape (empty when disabled or inactive, as in the engine).</summary>
        public Bounds bounds
        {
            get
            {
                if (!m_Enabled || gameObject == null || !gameObject.activeInHierarchy) return new Bounds(Vector3.zero, Vector3.zero);
                Bounds local = LocalBounds();
                Transform t = transform;
                if (t == null) return local;
                Vector3 c = t.TransformPoint(local.center);
                Vector3 s = t.lossyScale;
                Vector3 e = local.extents;
                // Rotate the scaled box's extents into world axes.
                Quaternion r = t.rotation;
                Vector3 ax = r * new Vector3(e.x * s.x, 0f, 0f), ay = r * new Vector3(0f, e.y * s.y, 0f), az = r * new Vector3(0f, 0f, e.z * s.z);
                Vector3 we = new Vector3(Math.Abs(ax.x) + Math.Abs(ay.x) + Math.Abs(az.x), Math.Abs(ax.y) + Math.Abs(ay.y) + Math.Abs(az.y), Math.Abs(ax.z) + Math.Abs(ay.z) + Math.Abs(az.z));
                return new Bounds(c, we * 2f);
            }
        }

        internal virtual Bounds LocalBounds() { return new Bounds(Vector3.zero, Vector3.zero); }

        public Vector3 ClosestPoint(Vector3 position) { return bounds.ClosestPoint(position); }
        public Vector3 ClosestPointOnBounds(Vector3 position) { return bounds.ClosestPoint(position); }
    }

    public class BoxCollider : Collider
    {
        Vector3 m_Size = Vector3.one;
        public Vector3 center { get; set; }
        public Vector3 size { get { return m_Size; } set { m_Size = value; } }
        internal override Bounds LocalBounds() { return new Bounds(center, m_Size); }
    }

    public class SphereCollider : Collider
    {
        float m_Radius = 0.5f;
        public Vector3 center { get; set; }
        public float radius { get { return m_Radius; } set { m_Radius = value; } }
        internal override Bounds LocalBounds() { return new Bounds(center, Vector3.one * (m_Radius * 2f)); }
    }

    public class CapsuleCollider : Collider
    {
        float m_Radius = 0.5f;
        float m_Height = 2f;
        int m_Direction = 1;
        public Vector3 center { get; set; }
        public float radius { get { return m_Radius; } set { m_Radius = value; } }
        public float height { get { return m_Height; } set { m_Height = value; } }
        /// <summary>Axis of the capsule: 0 = X, 1 = Y, 2 = Z.</summary>
        public int direction { get { return m_Direction; } set { m_Direction = value; } }
        internal override Bounds LocalBounds()
        {
            var size = Vector3.one * (m_Radius * 2f);
            size[m_Direction] = Math.Max(m_Height, m_Radius * 2f);
            return new Bounds(center, size);
        }
    }
}
