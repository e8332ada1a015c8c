// Stand-in for UnityEngine's GameObject: components, activation (Awake/OnEnable/OnDisable), tags, layers, Find, SendMessage.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public sealed class GameObject : Object
    {
        [NonSerialized] internal static readonly List<GameObject> all = new List<GameObject>();
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] Transform m_Transform;
        [NonSerialized] internal int sceneHandle;
        [NonSerialized] internal bool prefabRoot;
        bool m_Active = true;
        string m_Tag = "Untagged";
        int m_Layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, Type.EmptyTypes) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Init(Array.IndexOf(components, typeof(RectTransform)) >= 0 ? new RectTransform() : new Transform(), null);
            EngineLoop.wakeHold++;
            try { foreach (var t in components) if (t != typeof(Transform) && t != typeof(RectTransform)) AddComponent(t); }
            finally { EngineLoop.wakeHold--; }
            WakeTree();
        }

        // A shell for Instantiate: the transform of the original's type, under the given parent, not woken.
        internal GameObject(GameObject original, Transform parent)
        {
            Init((Transform)Activator.CreateInstance(original.transform.GetType(), true), parent);
        }

        void Init(Transform t, Transform parent)
        {
            m_Transform = t;
            Attach(t);
            sceneHandle = SceneManager.creatingScene;
            all.Add(this);
            if (parent != null) { t.parentT = parent; parent.children.Add(t); sceneHandle = parent.gameObject.sceneHandle; }
        }

        internal void Attach(Component c)
        {
            c.go = this;
            components.Add(c);
            added++;
            if (c is Behaviour b) EngineLoop.Add(b);
        }

        public Transform transform => m_Transform;
        public GameObject gameObject => this;
        /// <summary>
        /// Any string is accepted as a tag, and CompareTag only compares strings, where Unity
        /// reports an error for a tag not defined in its tag list.
        /// </summary>
        public string tag { get => m_Tag; set => m_Tag = value; }
        public bool CompareTag(string tag) => m_Tag == tag;
        /// <summary>
        /// Any int is accepted as a layer, where Unity reports an error for a value outside 0 to
        /// 31.
        /// </summary>
        public int layer { get => m_Layer; set => m_Layer = value; }
        public bool activeSelf => m_Active;
        public bool activeInHierarchy => m_Active && (m_Transform.parentT == null || m_Transform.parentT.go.activeInHierarchy);
        public Scene scene => new Scene(sceneHandle);

        // Live: part of the running game, not of a prefab (see EngineLoop.MakePrefab).
        internal bool isLive
        {
            get
            {
                for (Transform t = m_Transform; t != null; t = t.parentT) if (t.go.prefabRoot) return false;
                return true;
            }
        }

        internal void SetSceneTree(int handle)
        {
            sceneHandle = handle;
            foreach (var c in m_Transform.children) c.go.SetSceneTree(handle);
        }

        public void SetActive(bool value)
        {
            if (m_Active == value) return;
            bool was = activeInHierarchy;
            m_Active = value;
            PhysicsWorld.Moved(m_Transform);
            if (was == activeInHierarchy) return;
            if (value) WakeTree(); else DeactivateTree();
        }

        // Awake and OnEnable for every behaviour now active, live and not held (scene builders and Instantiate hold).
        internal void WakeTree()
        {
            if (destroyed || EngineLoop.wakeHold > 0 || !activeInHierarchy || !isLive) return;
            WakeActive();
        }

        void WakeActive()
        {
            if (destroyed || !activeInHierarchy) return;
            foreach (var c in components.ToArray())
                if (c is Behaviour b) b.Wake();
            foreach (var child in m_Transform.children.ToArray()) child.go.WakeActive();
        }

        internal void DeactivateTree()
        {
            foreach (var c in components.ToArray())
                if (c is Behaviour b) { b.Sleep(); if (b is MonoBehaviour mb) mb.StopAllCoroutines(); }
            foreach (var child in m_Transform.children.ToArray())
                if (child.go.m_Active) child.go.DeactivateTree();
        }

        internal override void DestroyNow()
        {
            if (destroyed) return;
            if (activeInHierarchy) DeactivateTree();
            DestroyTree();
            var p = m_Transform.parentT;
            if (p != null) p.children.Remove(m_Transform);
            m_Transform.parentT = null;
        }

        void DestroyTree()
        {
            foreach (var c in components.ToArray())
                if (c is Behaviour b && b.awoken) EngineLoop.Call(b, "OnDestroy");
            foreach (var child in m_Transform.children.ToArray()) child.go.DestroyTree();
            foreach (var c in components)
            {
                c.destroyed = true;
                if (c is Behaviour b) EngineLoop.Remove(b);
            }
            destroyed = true;
            all.Remove(this);
        }

        // ---- components ----
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        /// <summary>
        /// Asking for Transform or RectTransform here adds one more transform component, where
        /// Unity refuses a second Transform and turns the existing Transform into a RectTransform
        /// when that is added.
        /// </summary>
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (req != null && GetComponent(req) == null && !req.IsAbstract) AddComponent(req);
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            if (c is Behaviour b && EngineLoop.wakeHold == 0 && activeInHierarchy && isLive) b.Wake();
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (var c in components) if (c is T t && !c.destroyed) return t;
            return default;
        }
        public Component GetComponent(Type type)
        {
            foreach (var c in components) if (type.IsInstanceOfType(c) && !c.destroyed) return c;
            return null;
        }
        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (var c in components) if (c is T t && !c.destroyed) list.Add(t);
            return list.ToArray();
        }
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            Collect(list, includeInactive, true);
            return list.Count > 0 ? list[0] : default;
        }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            Collect(list, includeInactive, false);
            return list.ToArray();
        }
        bool Collect<T>(List<T> list, bool includeInactive, bool first)
        {
            if (!includeInactive && !activeInHierarchy) return false;
            foreach (var c in components)
                if (c is T t && !c.destroyed) { list.Add(t); if (first) return true; }
            foreach (var child in m_Transform.children)
                if (child.go.Collect(list, includeInactive, first) && first) return true;
            return false;
        }
        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (Transform t = m_Transform; t != null; t = t.parentT)
            {
                if (!includeInactive && !t.go.activeInHierarchy) continue;
                var c = t.go.GetComponent<T>();
                if (c != null && !(c is Object o && o == null)) return c;
            }
            return default;
        }
        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            for (Transform t = m_Transform; t != null; t = t.parentT)
                if (includeInactive || t.go.activeInHierarchy) list.AddRange(t.go.GetComponents<T>());
            return list.ToArray();
        }

        // ---- messages ----
        public void SendMessage(string methodName) => SendMessage(methodName, null, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, object value) => SendMessage(methodName, value, SendMessageOptions.RequireReceiver);
        public void SendMessage(string methodName, SendMessageOptions options) => SendMessage(methodName, null, options);
        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            if (destroyed || !activeInHierarchy) return;
            bool received = false;
            foreach (var c in components.ToArray())
                if (c is MonoBehaviour mb && !c.destroyed) received |= EngineLoop.Message(mb, methodName, value);
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver on " + name);
        }

        // ---- find ----
        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
                foreach (var go in all.ToArray())
                    if (go.m_Transform.parentT == null && go.name == parts[0] && go.isLive && go.activeInHierarchy)
                    {
                        if (parts.Length == 1) return go;
                        var t = go.m_Transform.Find(parts[1]);
                        if (t != null && t.go.activeInHierarchy) return t.go;
                    }
                return null;
            }
            foreach (var go in all.ToArray())
                if (go.name == name && go.activeInHierarchy && go.isLive) return go;
            return null;
        }
    }
}
