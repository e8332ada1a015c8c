// Stand-in for the engine's physics scene: the live colliders and bodies, the box sweep behind movement, and the fixed step
// that moves Rigidbodies and sends the trigger and collision messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class PhysicsWorld
    {
        const float Eps = 1e-4f;            // overlap needed before boxes count as intersecting
        const float ContactMargin = 0.01f;  // gap still counted as touching, for collisions
        const float GroundFriction = 5f;    // per second, on the horizontal velocity of a body sliding on something

        static readonly List<Collider> colliders = new List<Collider>();
        static readonly List<Rigidbody> rigidbodies = new List<Rigidbody>();
        static HashSet<(Collider, Collider)> triggerPairs = new HashSet<(Collider, Collider)>();
        static HashSet<(Collider, Collider)> contactPairs = new HashSet<(Collider, Collider)>();
        static bool hooked;

        // Each live collider's entry (Collider.entry) is made again at a Refresh only when the collider is a body's or
        // something that moves or shows it may have changed (Moved). Those without a body are filed in the cells of a
        // grid over x and z, so a box looks only at the cells it touches; the rest (the bodies, and colliders over many
        // cells) are in wide, always looked at.
        const float CellSize = 64f;
        static readonly List<Entry> wide = new List<Entry>();
        static readonly Dictionary<long, List<Entry>> cells = new Dictionary<long, List<Entry>>();
        static readonly HashSet<Transform> moved = new HashSet<Transform>();
        static readonly List<Collider> added = new List<Collider>();
        static readonly List<Rigidbody> addedBodies = new List<Rigidbody>();

        // A collider as seen at one moment: its world box, its body, and for a sphere its world center and radius.
        internal sealed class Entry
        {
            public Collider c;
            public Rigidbody rb;
            public Bounds b;
            public bool sphere;
            public Vector3 sc;
            public float sr;
            // The grid cells it is filed in.
            public int x0, x1, z0, z1;
            public bool filed;
            public bool body => rb != null || c is CharacterController;

            public Entry(Collider c, Rigidbody rb)
            {
                this.c = c;
                this.rb = rb;
                b = c.bounds;
                if (c is SphereCollider s) { sphere = true; sc = b.center; sr = b.extents.x; }
            }
        }

        static void Hook()
        {
            if (hooked) return;
            hooked = true;
            EngineLoop.onFixedStep += Step;
            EngineLoop.onReset += Reset;
        }

        internal static void Register(Collider c) { Hook(); colliders.Add(c); added.Add(c); }
        internal static void Register(Rigidbody rb) { Hook(); rigidbodies.Add(rb); addedBodies.Add(rb); }

        /// <summary>The transform (or a parent) moved or changed, or its object's activation or a collider on it did: its colliders and its children's are looked at again.</summary>
        internal static void Moved(Transform t) { if (hooked) moved.Add(t); }

        static void Reset()
        {
            colliders.Clear();
            rigidbodies.Clear();
            triggerPairs.Clear();
            contactPairs.Clear();
            wide.Clear();
            cells.Clear();
            moved.Clear();
            added.Clear();
            addedBodies.Clear();
            Physics.gravity = new Vector3(0f, -9.81f, 0f);
            Physics.queriesHitTriggers = true;
            Array.Clear(Physics.ignoredLayers);
        }

        // The layer collision matrix: whether the two colliders' layers meet.
        static bool Meet(Collider a, Collider b) => !Physics.GetIgnoreLayerCollision(a.gameObject.layer, b.gameObject.layer);

        static bool Live(GameObject go) => !ReferenceEquals(go, null) && !go.destroyed && go.activeInHierarchy && go.isLive;

        /// <summary>Brings the entries up to date with the colliders taking part now: enabled, on a live active object.</summary>
        static void Refresh()
        {
            colliders.RemoveAll(c => { if (c.destroyed) Drop(c); return c.destroyed; });
            // A body that comes or goes changes the body of the colliders under it.
            rigidbodies.RemoveAll(r => { if (r.destroyed && r.gameObject != null) moved.Add(r.transform); return r.destroyed; });
            foreach (var rb in addedBodies)
                if (rb.gameObject != null) moved.Add(rb.transform);
            var map = BodyMap();
            foreach (var c in added) Make(c, map);
            foreach (var t in moved)
                foreach (var c in t.GetComponentsInChildren<Collider>(true)) Make(c, map);
            foreach (var e in wide.ToArray())
                if (e.body) Make(e.c, map);
            added.Clear();
            addedBodies.Clear();
            moved.Clear();
        }

        static void Make(Collider c, Dictionary<Transform, Rigidbody> map)
        {
            Drop(c);
            if (c.destroyed || !c.enabled || !Live(c.gameObject)) return;
            var e = c.entry = new Entry(c, BodyOf(c, map));
            e.x0 = Cell(e.b.min.x); e.x1 = Cell(e.b.max.x); e.z0 = Cell(e.b.min.z); e.z1 = Cell(e.b.max.z);
            e.filed = !e.body && (e.x1 - e.x0) * (e.z1 - e.z0) <= 16;
            if (!e.filed)
            {
                int i = wide.FindIndex(w => w.c.GetInstanceID() > c.GetInstanceID());
                wide.Insert(i < 0 ? wide.Count : i, e);
                return;
            }
            for (int x = e.x0; x <= e.x1; x++)
                for (int z = e.z0; z <= e.z1; z++)
                {
                    if (!cells.TryGetValue(Key(x, z), out var list)) cells[Key(x, z)] = list = new List<Entry>();
                    list.Add(e);
                }
        }

        static void Drop(Collider c)
        {
            var e = c.entry;
            c.entry = null;
            if (e == null) return;
            if (!e.filed) { wide.Remove(e); return; }
            for (int x = e.x0; x <= e.x1; x++)
                for (int z = e.z0; z <= e.z1; z++)
                    cells[Key(x, z)].Remove(e);
        }

        static int Cell(float v) => (int)Math.Floor(v / CellSize);
        static long Key(int x, int z) => ((long)x << 32) | (uint)z;

        /// <summary>The entries that may touch the box (within the contact margin), in the colliders' order; all of them for a box over much of the world.</summary>
        static List<Entry> Near(Bounds box)
        {
            int x0 = Cell(box.min.x - ContactMargin), x1 = Cell(box.max.x + ContactMargin);
            int z0 = Cell(box.min.z - ContactMargin), z1 = Cell(box.max.z + ContactMargin);
            var found = new HashSet<Entry>(wide);
            if ((long)(x1 - x0) * (z1 - z0) > 64)
            {
                foreach (var c in colliders)
                    if (c.entry != null) found.Add(c.entry);
            }
            else
            {
                for (int x = x0; x <= x1; x++)
                    for (int z = z0; z <= z1; z++)
                        if (cells.TryGetValue(Key(x, z), out var list)) found.UnionWith(list);
            }
            var near = new List<Entry>(found);
            near.Sort((p, q) => p.c.GetInstanceID() - q.c.GetInstanceID());
            return near;
        }

        /// <summary>The colliders taking part now that may touch the box, on the mask's layers, triggers as q says.</summary>
        internal static List<Collider> Query(int layerMask, QueryTriggerInteraction q, Bounds box)
        {
            bool triggers = q == QueryTriggerInteraction.Collide || (q == QueryTriggerInteraction.UseGlobal && Physics.queriesHitTriggers);
            Refresh();
            var list = new List<Collider>();
            foreach (var e in Near(box))
                if ((triggers || !e.c.isTrigger) && (layerMask & (1 << e.c.gameObject.layer)) != 0) list.Add(e.c);
            return list;
        }

        internal static bool Touch(Bounds a, Bounds b, float margin)
        {
            Vector3 al = a.min, ah = a.max, bl = b.min, bh = b.max;
            return al.x < bh.x + margin && ah.x > bl.x - margin && al.y < bh.y + margin && ah.y > bl.y - margin
                && al.z < bh.z + margin && ah.z > bl.z - margin;
        }

        static bool SphereBox(Vector3 p, float r, Bounds b) => (b.ClosestPoint(p) - p).sqrMagnitude < (r - Eps) * (r - Eps);

        internal static bool SphereOverlaps(Vector3 p, float r, Collider c) =>
            c is SphereCollider s ? (s.worldCenter - p).magnitude < r + s.worldRadius - Eps : SphereBox(p, r, c.bounds);

        internal static bool Overlaps(Bounds box, Collider c) =>
            c is SphereCollider s ? SphereBox(s.worldCenter, s.worldRadius, box) : Touch(box, c.bounds, -Eps);

        static bool Overlaps(Entry a, Entry b)
        {
            if (!Touch(a.b, b.b, -Eps)) return false;
            if (a.sphere && b.sphere) return (a.sc - b.sc).magnitude < a.sr + b.sr - Eps;
            if (a.sphere) return SphereBox(a.sc, a.sr, b.b);
            if (b.sphere) return SphereBox(b.sc, b.sr, a.b);
            return true;
        }

        // The nearest Rigidbody at or above each collider (none for a CharacterController, a body of its own), found through the few registered bodies.
        static Dictionary<Transform, Rigidbody> BodyMap()
        {
            rigidbodies.RemoveAll(r => r.destroyed);
            var map = new Dictionary<Transform, Rigidbody>();
            foreach (var rb in rigidbodies) map[rb.transform] = rb;
            return map;
        }

        static Rigidbody BodyOf(Collider c, Dictionary<Transform, Rigidbody> map)
        {
            if (c is CharacterController) return null;
            for (Transform t = c.transform; t != null; t = t.parent)
                if (map.TryGetValue(t, out Rigidbody rb)) return rb;
            return null;
        }

        /// <summary>Ray o + t d against the box lo..hi: the entry distance and the face normal; a ray starting inside misses
        /// unless fromInside (then t is 0).</summary>
        internal static bool Slab(Vector3 lo, Vector3 hi, Vector3 o, Vector3 d, out float t, out Vector3 normal, bool fromInside = false)
        {
            t = 0f;
            normal = Vector3.zero;
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            int axis = -1;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-12f)
                {
                    if (o[i] < lo[i] || o[i] > hi[i]) return false;
                    continue;
                }
                float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > tmin) { tmin = t1; axis = i; }
                tmax = Math.Min(tmax, t2);
                if (tmin > tmax) return false;
            }
            if (fromInside && tmax >= 0f && (axis < 0 || tmin < 0f)) return true;
            if (axis < 0 || tmin < 0f) return false;
            t = tmin;
            normal[axis] = d[axis] > 0f ? -1f : 1f;
            return true;
        }

        // Moves b along one axis by at most d, stopping at the first obstacle ahead; obstacles it already overlaps are passed through,
        // except that going down, one whose top is at most sunk above b's bottom stops it on that top (it is lifted out).
        static Bounds Axis(Bounds b, int axis, float d, List<Entry> obs, out int blocker, float sunk = 0f)
        {
            blocker = -1;
            if (d == 0f) return b;
            float allowed = d;
            Vector3 lo = b.min, hi = b.max;
            for (int i = 0; i < obs.Count; i++)
            {
                Vector3 ol = obs[i].b.min, oh = obs[i].b.max;
                bool across = true;
                for (int k = 0; k < 3 && across; k++)
                    if (k != axis && !(ol[k] < hi[k] - Eps && oh[k] > lo[k] + Eps)) across = false;
                if (!across) continue;
                if (d > 0f && ol[axis] >= hi[axis] - Eps)
                {
                    float gap = Math.Max(0f, ol[axis] - hi[axis]);
                    if (gap < allowed) { allowed = gap; blocker = i; }
                }
                else if (d < 0f && oh[axis] <= lo[axis] + Math.Max(Eps, sunk))
                {
                    float gap = Math.Min(sunk, oh[axis] - lo[axis]);
                    if (gap > allowed) { allowed = gap; blocker = i; }
                }
            }
            Vector3 c = b.center;
            c[axis] += allowed;
            b.center = c;
            return b;
        }

        /// <summary>Moves box b by motion among the solid colliders in obs: vertical first, then x and z; on the ground,
        /// a ledge up to stepOffset high is climbed. Moving down, ground it has sunk into up to stepOffset deep (carried
        /// there by a moving parent) lifts it out, as the engine's overlap recovery. Reports each collider stopped at with its normal.</summary>
        internal static Bounds Sweep(Bounds b, Vector3 motion, List<Entry> obs, float stepOffset,
            List<(Collider c, Vector3 n)> hits, out CollisionFlags flags)
        {
            flags = CollisionFlags.None;
            b = Axis(b, 1, motion.y, obs, out int blocker, stepOffset);
            if (blocker >= 0)
            {
                flags |= motion.y < 0f ? CollisionFlags.Below : CollisionFlags.Above;
                AddHit(hits, obs[blocker].c, new Vector3(0f, motion.y < 0f ? 1f : -1f, 0f));
            }
            for (int axis = 0; axis <= 2; axis += 2)
            {
                float d = motion[axis];
                Bounds moved = Axis(b, axis, d, obs, out blocker);
                if (blocker >= 0 && stepOffset > 0f && (flags & CollisionFlags.Below) != 0)
                {
                    float rise = obs[blocker].b.max.y - b.min.y;
                    Bounds lifted = b;
                    lifted.center += new Vector3(0f, rise, 0f);
                    if (rise > 0f && rise <= stepOffset && !obs.Exists(o => Touch(lifted, o.b, -Eps)))
                    {
                        Bounds stepped = Axis(lifted, axis, d, obs, out int stepBlocker);
                        if (Math.Abs(stepped.center[axis] - b.center[axis]) > Math.Abs(moved.center[axis] - b.center[axis]))
                        {
                            moved = stepped;
                            blocker = stepBlocker;
                        }
                    }
                }
                if (blocker >= 0)
                {
                    flags |= CollisionFlags.Sides;
                    var n = Vector3.zero;
                    n[axis] = d > 0f ? -1f : 1f;
                    AddHit(hits, obs[blocker].c, n);
                }
                b = moved;
            }
            return b;
        }

        static void AddHit(List<(Collider c, Vector3 n)> hits, Collider c, Vector3 n)
        {
            if (hits != null && !hits.Exists(h => h.c == c)) hits.Add((c, n));
        }

        /// <summary>Solid colliders near the area that are not the mover's own, for a CharacterController's Move.</summary>
        internal static List<Entry> Obstacles(Bounds area, Collider self)
        {
            Refresh();
            var obs = new List<Entry>();
            foreach (var e in Near(area))
            {
                if (e.c.isTrigger || Within(e.c.transform, self.transform) || !Meet(e.c, self)) continue;
                if (Touch(area, e.b, ContactMargin)) obs.Add(e);
            }
            return obs;
        }

        static bool Within(Transform t, Transform root)
        {
            for (; t != null; t = t.parent) if (t == root) return true;
            return false;
        }

        static void Step()
        {
            float dt = Time.fixedDeltaTime;
            Refresh();

            foreach (var rb in rigidbodies.ToArray())
            {
                if (rb.destroyed || !Live(rb.gameObject)) continue;
                if (rb.isKinematic) { rb.pendingAcceleration = Vector3.zero; continue; }
                MoveBody(rb, dt);
            }

            // Triggers: a body's collider and a trigger, exactly one of the two a trigger (two triggers do not meet).
            var now = new HashSet<(Collider, Collider)>();
            foreach (var a in wide)
            {
                if (!a.body) continue;
                foreach (var b in Near(a.b))
                {
                    if (a == b || a.c.isTrigger == b.c.isTrigger || (a.rb != null && a.rb == b.rb) || a.c.gameObject == b.c.gameObject || !Meet(a.c, b.c)) continue;
                    var key = a.c.isTrigger ? (a.c, b.c) : (b.c, a.c);
                    if (!now.Contains(key) && Overlaps(a, b)) now.Add(key);
                }
            }
            var before = triggerPairs;
            triggerPairs = now;
            foreach (var p in before) if (!now.Contains(p)) Send("OnTriggerExit", p.Item1, p.Item2, p.Item2, p.Item1);
            foreach (var p in now) if (!before.Contains(p)) Send("OnTriggerEnter", p.Item1, p.Item2, p.Item2, p.Item1);
            foreach (var p in now) if (before.Contains(p)) Send("OnTriggerStay", p.Item1, p.Item2, p.Item2, p.Item1);

            // Collisions: a moving (non-kinematic) body's solid collider touching another solid collider (not a CharacterController).
            var touching = new HashSet<(Collider, Collider)>();
            foreach (var a in wide)
            {
                if (a.rb == null || a.rb.isKinematic || a.c.isTrigger) continue;
                foreach (var b in Near(a.b))
                {
                    if (a == b || b.c.isTrigger || b.c is CharacterController || a.rb == b.rb || !Meet(a.c, b.c) || !Touch(a.b, b.b, ContactMargin)) continue;
                    touching.Add(a.c.GetInstanceID() < b.c.GetInstanceID() ? (a.c, b.c) : (b.c, a.c));
                }
            }
            var wasTouching = contactPairs;
            contactPairs = touching;
            foreach (var p in touching)
            {
                if (wasTouching.Contains(p)) continue;
                Vector3 va = Velocity(p.Item1), vb = Velocity(p.Item2);
                Send("OnCollisionEnter", p.Item1, p.Item2,
                    new Collision { collider = p.Item2, relativeVelocity = vb - va },
                    new Collision { collider = p.Item1, relativeVelocity = va - vb });
            }
        }

        static Vector3 Velocity(Collider c)
        {
            var rb = c.attachedRigidbody;
            return rb != null && !rb.isKinematic ? rb.velocity : Vector3.zero;
        }

        static void MoveBody(Rigidbody rb, float dt)
        {
            rb.velocity += ((rb.useGravity ? Physics.gravity : Vector3.zero) + rb.pendingAcceleration) * dt;
            rb.pendingAcceleration = Vector3.zero;
            if (rb.drag > 0f) rb.velocity *= 1f / (1f + rb.drag * dt);
            Vector3 motion = rb.velocity * dt;

            var own = wide.FindAll(e => e.rb == rb && !e.c.isTrigger);
            if (own.Count == 0) { rb.transform.position += motion; ShiftOwn(rb, motion); return; }
            Bounds b = own[0].b;
            foreach (var e in own) b.Encapsulate(e.b);
            Bounds area = b;
            area.Encapsulate(b.min + motion);
            area.Encapsulate(b.max + motion);
            var obs = Near(area).FindAll(e => e.rb != rb && !e.c.isTrigger && !(e.c is CharacterController) && own.Exists(o => Meet(o.c, e.c))
                && Touch(area, e.b, ContactMargin));
            Bounds moved = Sweep(b, motion, obs, 0f, null, out CollisionFlags flags);
            Vector3 delta = moved.center - b.center, v = rb.velocity;
            // Cut short on an axis: stopped there (beyond the rounding of floats as far out as the body is).
            for (int i = 0; i < 3; i++)
                if (Math.Abs(delta[i] - motion[i]) > 1e-6f * (1f + Math.Abs(b.center[i]))) v[i] = 0f;
            // A body resting on something slides to a stop; a sphere rolls, and keeps the speed it is pushed to.
            if ((flags & CollisionFlags.Below) != 0 && !own.TrueForAll(e => e.c is SphereCollider))
            {
                float keep = Math.Max(0f, 1f - GroundFriction * dt);
                v.x *= keep;
                v.z *= keep;
            }
            rb.velocity = v;
            rb.transform.position += delta;
            ShiftOwn(rb, delta);
        }

        static void ShiftOwn(Rigidbody rb, Vector3 delta)
        {
            foreach (var e in wide)
                if (e.rb == rb) { e.b.center += delta; e.sc += delta; }
        }

        // The message goes to each collider's GameObject and, when a Rigidbody owns it, to the Rigidbody's GameObject.
        static void Send(string message, Collider a, Collider b, object argForA, object argForB)
        {
            SendTo(message, a, argForA);
            SendTo(message, b, argForB);
        }

        static void SendTo(string message, Collider c, object arg)
        {
            GameObject go = c.gameObject;
            if (Live(go)) go.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
            var rb = c.destroyed ? null : c.attachedRigidbody;
            if (rb != null && rb.gameObject != go && Live(rb.gameObject))
                rb.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
        }
    }
}
