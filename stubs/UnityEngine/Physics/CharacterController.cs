// Stand-in for UnityEngine's CharacterController: an upright box body that slides along solid colliders, steps up small ledges and reports what it touched.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Flags]
    public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

    public class ControllerColliderHit
    {
        public CharacterController controller { get; internal set; }
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public Vector3 moveDirection { get; internal set; }
        public float moveLength { get; internal set; }
        public GameObject gameObject => collider.gameObject;
        public Transform transform => collider.transform;
        public Rigidbody rigidbody => collider.attachedRigidbody;
    }

    public class CharacterController : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;
        public float stepOffset = 0.3f;
        [NonSerialized] bool m_Grounded;

        public bool isGrounded => m_Grounded;

        // Upright whatever the yaw: a capsule turned about its axis keeps its box.
        public override Bounds bounds
        {
            get
            {
                Vector3 sc = transform.lossyScale;
                float r = radius * Math.Max(Math.Abs(sc.x), Math.Abs(sc.z)), h = Math.Max(height * Math.Abs(sc.y), 2f * r);
                return new Bounds(transform.position + Vector3.Scale(center, sc), new Vector3(2f * r, h, 2f * r));
            }
        }

        internal override bool RaycastShape(Ray ray, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            Bounds b = bounds;
            if (!PhysicsWorld.Slab(b.min, b.max, ray.origin, ray.direction, out float t, out Vector3 n) || t > maxDistance) return false;
            hit = new RaycastHit { point = ray.GetPoint(t), normal = n, distance = t, collider = this };
            return true;
        }

        /// <summary>Moves by motion, vertical part first, stopping at solid colliders (a ledge up to stepOffset is climbed);
        /// sets isGrounded and sends OnControllerColliderHit for each collider touched.</summary>
        public CollisionFlags Move(Vector3 motion)
        {
            // Every motion is applied, however short, with no skin gap or slope limit. Unity's
            // controller ignores moves under minMoveDistance, keeps a skinWidth gap and won't
            // climb slopes steeper than slopeLimit.
            var hits = new List<(Collider c, Vector3 n)>();
            Bounds start = bounds;
            Bounds area = start;
            area.Encapsulate(start.min + motion);
            area.Encapsulate(start.max + motion);
            area.extents += Vector3.one * stepOffset;
            var obstacles = PhysicsWorld.Obstacles(area, this);
            Bounds b = PhysicsWorld.Sweep(start, motion, obstacles, stepOffset, hits, out CollisionFlags flags);
            Vector3 delta = b.center - start.center;
            transform.position += delta;
            m_Grounded = (flags & CollisionFlags.Below) != 0;
            foreach (var (c, n) in hits)
            {
                if (c.destroyed || destroyed) continue;
                var hit = new ControllerColliderHit
                {
                    controller = this, collider = c, normal = n, moveDirection = motion.normalized, moveLength = delta.magnitude,
                    point = c.bounds.ClosestPoint(b.center - Vector3.Scale(n, b.extents)),
                };
                gameObject.SendMessage("OnControllerColliderHit", hit, SendMessageOptions.DontRequireReceiver);
            }
            return flags;
        }
    }
}
