// Stand-in for UnityEngine's Rigidbody and Collision: velocity, gravity and forces integrated each fixed step.
using System;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    public class Rigidbody : Component
    {
        public bool isKinematic;
        public bool useGravity = true;
        public float mass = 1f;
        public float drag;
        [NonSerialized] public Vector3 velocity;
        [NonSerialized] internal Vector3 pendingAcceleration;

        public Rigidbody() { PhysicsWorld.Register(this); }

        /// <summary>Force and Acceleration act over the next fixed step; Impulse and VelocityChange at once.</summary>
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            switch (mode)
            {
                case ForceMode.Force: pendingAcceleration += force / mass; break;
                case ForceMode.Acceleration: pendingAcceleration += force; break;
                case ForceMode.Impulse: velocity += force / mass; break;
                default: velocity += force; break;
            }
        }
    }

    /// <summary>What one side of a new contact is told about the other side.</summary>
    public class Collision
    {
        public Collider collider { get; internal set; }
        public Rigidbody rigidbody => collider.attachedRigidbody;
        public Transform transform => rigidbody != null ? rigidbody.transform : collider.transform;
        public GameObject gameObject => transform.gameObject;
        public Vector3 relativeVelocity { get; internal set; }
    }
}
