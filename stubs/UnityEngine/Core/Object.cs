// Stand-in for UnityEngine's Object: identity, destroyed-means-null, Instantiate as a deep clone, Destroy and Find.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int nextId;
        [NonSerialized] internal int instanceId = ++nextId;
        [NonSerialized] internal bool destroyed;
        [NonSerialized] internal bool destroyPending;
        string m_Name = "";

        public virtual string name { get => m_Name; set => m_Name = value; }
        public int GetInstanceID() => instanceId;
        /// <summary>
        /// The type is shown by its short name, as in (GameObject), where Unity shows its full name
        /// with namespace, as in (UnityEngine.GameObject).
        /// </summary>
        public override string ToString() => name + " (" + GetType().Name + ")";

        static bool Alive(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
        public static bool operator ==(Object a, Object b)
        {
            if (ReferenceEquals(a, b)) return true;
            if (ReferenceEquals(a, null)) return !Alive(b);
            if (ReferenceEquals(b, null)) return !Alive(a);
            return false;
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => Alive(o);

        // ---- Instantiate ----
        public static T Instantiate<T>(T original) where T : Object => Clone(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Clone(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => Clone(original, parent, worldPositionStays, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Clone(original, null, true, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => Clone(original, parent, true, position, rotation);

        static T Clone<T>(T original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation) where T : Object
        {
            if (!Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                var copies = new Dictionary<Object, Object>();
                var copy = (Object)Activator.CreateInstance(original.GetType(), true);
                copies[original] = copy;
                Cloner.CopyFields(original, copy, copies);
                copy.name = original.name + "(Clone)";
                return (T)copy;
            }
            var map = new Dictionary<Object, Object>();
            GameObject clone;
            EngineLoop.wakeHold++;
            try
            {
                clone = Cloner.CloneHierarchy(source, map);
                clone.name = source.name + "(Clone)";
                Transform t = clone.transform;
                if (parent != null) t.SetParent(parent, worldPositionStays && !position.HasValue);
                if (position.HasValue) t.SetPositionAndRotation(position.Value, rotation.Value);
            }
            finally { EngineLoop.wakeHold--; }
            clone.WakeTree();
            return (T)map[original];
        }

        // ---- Destroy ----
        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (!Alive(obj)) return;
            EngineLoop.ScheduleDestroy(obj, t);
        }
        public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);
        /// <summary>
        /// allowDestroyingAssets is ignored, so a prefab asset is destroyed as readily as a live
        /// object, where Unity refuses to destroy an asset unless that flag is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (Alive(obj)) obj.DestroyNow();
        }
        internal virtual void DestroyNow() { destroyed = true; }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            // For a child object, or a component on one, this moves its whole root hierarchy into
            // the lasting scene, where Unity acts only on root objects and only warns for others.
            if (go != null) go.transform.root.gameObject.SetSceneTree(SceneManagement.SceneManager.dontDestroyScene);
        }

        // ---- Find ----
        public static T FindObjectOfType<T>() where T : Object => FindObjectOfType<T>(false);
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object
        {
            var list = Live<T>(includeInactive, true);
            return list.Count > 0 ? list[0] : null;
        }
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object => Live<T>(includeInactive, false).ToArray();

        // Each type's objects and components in the order of GameObject.all, gathered again only after one is added.
        static readonly Dictionary<Type, (int added, List<Object> found)> byType = new Dictionary<Type, (int, List<Object>)>();
        internal static int added;

        static List<T> Live<T>(bool includeInactive, bool first) where T : Object
        {
            if (!byType.TryGetValue(typeof(T), out var known) || known.added != added)
            {
                byType[typeof(T)] = known = (added, new List<Object>());
                foreach (var go in GameObject.all)
                {
                    if (go is T) known.found.Add(go);
                    foreach (var c in go.components) if (c is T) known.found.Add(c);
                }
            }
            var list = new List<T>();
            foreach (var o in known.found)
            {
                var go = o as GameObject ?? ((Component)o).gameObject;
                if (o.destroyed || go.destroyed || !(includeInactive || go.activeInHierarchy) || !go.isLive) continue;
                list.Add((T)o);
                if (first) break;
            }
            return list;
        }
    }

    // The deep copy behind Instantiate: fields chosen per declaring type, references remapped.
    internal static class Cloner
    {
        static readonly Assembly stubs = typeof(Object).Assembly;
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        internal static GameObject CloneHierarchy(GameObject source, Dictionary<Object, Object> map)
        {
            var pairs = new List<(Object, Object)>();
            GameObject root = CreateShells(source, null, map, pairs);
            foreach (var (src, dst) in pairs) CopyFields(src, dst, map);
            return root;
        }

        static GameObject CreateShells(GameObject src, Transform parent, Dictionary<Object, Object> map, List<(Object, Object)> pairs)
        {
            var go = new GameObject(src, parent);
            map[src] = go;
            pairs.Add((src, go));
            foreach (var c in src.components)
            {
                if (c.destroyed) continue;
                Component copy = c is Transform ? go.transform : (Component)Activator.CreateInstance(c.GetType(), true);
                if (!(c is Transform)) go.Attach(copy);
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (var child in src.transform.children)
                if (!child.destroyed) CreateShells(child.gameObject, go.transform, map, pairs);
            return go;
        }

        static FieldInfo[] Fields(Type type)
        {
            lock (fieldCache)
            {
                if (fieldCache.TryGetValue(type, out var fs)) return fs;
                var list = new List<FieldInfo>();
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsNotSerialized || f.IsInitOnly || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                        bool stub = t.Assembly == stubs;
                        if (!stub && !((f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && Serializable(f.FieldType))) continue;
                        list.Add(f);
                    }
                return fieldCache[type] = list.ToArray();
            }
        }

        // Unity's rule for the game's fields: what its serializer keeps.
        static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || t.Assembly == stubs) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            return !t.IsAbstract && !t.IsInterface && t.IsDefined(typeof(SerializableAttribute), false) && !(t.Namespace ?? "").StartsWith("System");
        }

        internal static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth = 0)
        {
            foreach (var f in Fields(src.GetType()))
                f.SetValue(dst, Copy(f.GetValue(src), map, depth));
        }

        static object Copy(object v, Dictionary<Object, Object> map, int depth)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is Delegate || depth > 10) return v is Delegate ? null : v;
            if (v is Array a)
            {
                var na = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(Copy(a.GetValue(i), map, depth + 1), i);
                return na;
            }
            if (v is IList l && t.IsGenericType)
            {
                var nl = (IList)Activator.CreateInstance(t);
                foreach (var e in l) if (!(e is Delegate)) nl.Add(Copy(e, map, depth + 1));
                return nl;
            }
            if (v is IDictionary d && t.IsGenericType)
            {
                var nd = (IDictionary)Activator.CreateInstance(t);
                foreach (DictionaryEntry e in d) nd[e.Key] = Copy(e.Value, map, depth + 1);
                return nd;
            }
            if ((t.Namespace ?? "").StartsWith("System") || (t.IsValueType && t.Assembly == stubs)) return v;
            if (t.Assembly == stubs || t.IsDefined(typeof(SerializableAttribute), false))
            {
                if (t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null && !t.IsValueType)
                    return v;
                object n = Activator.CreateInstance(t, true);
                CopyFields(v, n, map, depth + 1);
                return n;
            }
            return v;
        }
    }
}
