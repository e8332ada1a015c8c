// Stand-in for UnityEngine's Physics queries and layer collision matrix, RaycastHit, QueryTriggerInteraction and LayerMask (with the game's layer names).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Collider collider;
        public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;
        public Transform transform => rigidbody != null ? rigidbody.transform : collider != null ? collider.transform : null;
    }

    [Serializable]
    public struct LayerMask
    {
        public int value;

        /// <summary>
        /// Layer names are fixed here at 0–2, 4, 5 and 8–15, where Unity reads them from the
        /// project's settings. Other layers have no name.
        /// </summary>
        static readonly string[] names = new string[32];
        static LayerMask()
        {
            names[0] = "Default"; names[1] = "TransparentFX"; names[2] = "Ignore Raycast"; names[4] = "Water"; names[5] = "UI";
            string[] game = { "Terrain", "Platform", "Airship", "Exact", "Interactive Exact", "Enemy", "Player", "Spawn Blocker" };
            for (int i = 0; i < game.Length; i++) names[8 + i] = game[i];
        }

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };

        public static int NameToLayer(string layerName) => Array.IndexOf(names, layerName);

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string n in layerNames)
            {
                int l = NameToLayer(n);
                if (l >= 0) mask |= 1 << l;
            }
            return mask;
        }
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);
        /// <summary>Whether queries with UseGlobal hit triggers (Unity's default: true).</summary>
        public static bool queriesHitTriggers = true;
        // The layer collision matrix: bit b of ignoredLayers[a] set when layers a and b do not meet.
        internal static readonly int[] ignoredLayers = new int[32];

        /// <summary>Whether colliders on the two layers meet (triggers, contacts and movement); all do unless set so.</summary>
        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            if (ignore) { ignoredLayers[layer1] |= 1 << layer2; ignoredLayers[layer2] |= 1 << layer1; }
            else { ignoredLayers[layer1] &= ~(1 << layer2); ignoredLayers[layer2] &= ~(1 << layer1); }
        }

        public static bool GetIgnoreLayerCollision(int layer1, int layer2) => (ignoredLayers[layer1] & (1 << layer2)) != 0;

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = default;
            bool found = false;
            if (ray.direction.sqrMagnitude == 0f) return false;
            var reach = new Bounds(ray.origin, Vector3.zero);
            // The search box ends 1e6 along the ray, so with an infinite maxDistance, colliders
            // beyond that are not found, unlike in Unity.
            reach.Encapsulate(ray.GetPoint(Math.Min(maxDistance, 1e6f)));
            foreach (var c in PhysicsWorld.Query(layerMask, queryTriggerInteraction, reach))
            {
                Bounds b = c.bounds;
                if (!PhysicsWorld.Slab(b.min, b.max, ray.origin, ray.direction, out float near, out _, true)
                    || near > maxDistance || (found && near > hitInfo.distance)) continue;
                if (c.RaycastShape(ray, maxDistance, out RaycastHit h) && (!found || h.distance < hitInfo.distance))
                {
                    hitInfo = h;
                    found = true;
                }
            }
            return found;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        /// <summary>Colliders whose bounds overlap the box (the world box around the oriented one).</summary>
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation,
            int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            // Unity tests the oriented box against each collider's true shape. Here world-aligned
            // boxes are compared, so extra colliders can be reported near rotated shapes.
            Matrix4x4 m = Matrix4x4.TRS(center, orientation, halfExtents * 2f);
            var box = new Bounds(center, Vector3.zero);
            for (int i = 0; i < 8; i++)
                box.Encapsulate(m.MultiplyPoint3x4(new Vector3((i & 1) - 0.5f, ((i >> 1) & 1) - 0.5f, ((i >> 2) & 1) - 0.5f)));
            var found = new List<Collider>();
            foreach (var c in PhysicsWorld.Query(layerMask, queryTriggerInteraction, box))
                if (PhysicsWorld.Overlaps(box, c)) found.Add(c);
            return found.ToArray();
        }

        public static bool CheckBox(Vector3 center, Vector3 halfExtents, Quaternion orientation,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            OverlapBox(center, halfExtents, orientation, layerMask, queryTriggerInteraction).Length > 0;

        public static bool CheckSphere(Vector3 position, float radius,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            // Only spheres are tested exactly, and other colliders by their world bounding box. So
            // near a rotated box or a capsule's end, this can report a hit that Unity wouldn't.
            foreach (var c in PhysicsWorld.Query(layerMask, queryTriggerInteraction, new Bounds(position, Vector3.one * (2f * radius))))
                if (PhysicsWorld.SphereOverlaps(position, radius, c)) return true;
            return false;
        }
    }
}
