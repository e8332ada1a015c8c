// Stand-in for UnityEngine's Collider, BoxCollider, SphereCollider, CapsuleCollider and MeshCollider: shapes kept as boxes in their transform's space.
using System;

namespace UnityEngine
{
    public class Collider : Component
    {
        bool m_Enabled = true;
        public bool isTrigger;
        [NonSerialized] internal PhysicsWorld.Entry entry;

        public Collider() { PhysicsWorld.Register(this); }

        public bool enabled { get => m_Enabled; set { m_Enabled = value; if (go != null) PhysicsWorld.Moved(transform); } }

        /// <summary>The Rigidbody on this GameObject or the nearest ancestor that has one; none for a CharacterController, a body of its own.</summary>
        public Rigidbody attachedRigidbody
        {
            get
            {
                if (this is CharacterController) return null;
                for (Transform t = transform; t != null; t = t.parent)
                {
                    var rb = t.gameObject.GetComponent<Rigidbody>();
                    if (!ReferenceEquals(rb, null) && !rb.destroyed) return rb;
                }
                return null;
            }
        }

        /// <summary>World axis-aligned box around the shape.</summary>
        public virtual Bounds bounds
        {
            // Computed even when the collider is disabled or its object is inactive. Unity's
            // bounds are then an empty box.
            get
            {
                LocalBox(out Vector3 c, out Vector3 s);
                Matrix4x4 m = WorldMatrix();
                Vector3 e = s * 0.5f;
                var we = new Vector3(
                    Math.Abs(m.m00) * e.x + Math.Abs(m.m01) * e.y + Math.Abs(m.m02) * e.z,
                    Math.Abs(m.m10) * e.x + Math.Abs(m.m11) * e.y + Math.Abs(m.m12) * e.z,
                    Math.Abs(m.m20) * e.x + Math.Abs(m.m21) * e.y + Math.Abs(m.m22) * e.z);
                return new Bounds(m.MultiplyPoint3x4(c), we * 2f);
            }
        }

        internal Matrix4x4 WorldMatrix() => transform.WorldTRS();

        // The shape as a box (center, size) in the transform's own space.
        internal virtual void LocalBox(out Vector3 center, out Vector3 size) { center = Vector3.zero; size = Vector3.zero; }

        // A ray against the box in local space, so rotated boxes are hit exactly. A ray starting inside misses.
        internal virtual bool RaycastShape(Ray ray, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            LocalBox(out Vector3 c, out Vector3 s);
            Matrix4x4 m = WorldMatrix(), inv = m.inverse;
            Vector3 o = inv.MultiplyPoint3x4(ray.origin), d = inv.MultiplyVector(ray.direction);
            if (!PhysicsWorld.Slab(c - s * 0.5f, c + s * 0.5f, o, d, out float t, out Vector3 n) || t > maxDistance) return false;
            hit = new RaycastHit { point = ray.GetPoint(t), normal = (transform.rotation * n).normalized, distance = t, collider = this };
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal override void LocalBox(out Vector3 c, out Vector3 s) { c = center; s = size; }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        internal Vector3 worldCenter => WorldMatrix().MultiplyPoint3x4(center);
        internal float worldRadius
        {
            get { Vector3 s = transform.lossyScale; return radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z))); }
        }

        internal override void LocalBox(out Vector3 c, out Vector3 s) { c = center; s = Vector3.one * (2f * radius); }

        public override Bounds bounds => new Bounds(worldCenter, Vector3.one * (2f * worldRadius));

        internal override bool RaycastShape(Ray ray, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            Vector3 c = worldCenter, oc = ray.origin - c;
            float r = worldRadius, bq = Vector3.Dot(oc, ray.direction), cq = oc.sqrMagnitude - r * r;
            if (cq < 0f) return false;
            float disc = bq * bq - cq;
            if (disc < 0f) return false;
            float t = -bq - (float)Math.Sqrt(disc);
            if (t < 0f || t > maxDistance) return false;
            Vector3 p = ray.GetPoint(t);
            hit = new RaycastHit { point = p, normal = (p - c).normalized, distance = t, collider = this };
            return true;
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;
        public int direction = 1;

        /// <summary>
        /// Rays and overlaps meet this whole box, corners included, where Unity's capsule is
        /// rounded. A height under the diameter gives a cube here, where Unity's gives a sphere.
        /// </summary>
        internal override void LocalBox(out Vector3 c, out Vector3 s)
        {
            c = center;
            float d = 2f * radius, h = Math.Max(height, d);
            s = direction == 0 ? new Vector3(h, d, d) : direction == 2 ? new Vector3(d, d, h) : new Vector3(d, h, d);
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;

        /// <summary>
        /// Only the mesh's bounding box counts, so rays and overlaps meet the whole box rather than
        /// the triangles, as Unity's would. With no mesh the box has zero size.
        /// </summary>
        internal override void LocalBox(out Vector3 c, out Vector3 s)
        {
            if (sharedMesh == null) { c = Vector3.zero; s = Vector3.zero; return; }
            Bounds b = sharedMesh.bounds;
            c = b.center; s = b.size;
        }
    }
}
