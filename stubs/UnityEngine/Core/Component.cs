// Stand-in for UnityEngine's Component, Behaviour and MonoBehaviour: what a script sees of its GameObject, enabling, coroutines.
using System;
using System.Collections;

namespace UnityEngine
{
    public class Component : Object
    {
        [NonSerialized] internal GameObject go;

        /// <summary>
        /// After DestroyNow, go is left set, so gameObject and transform still return the old
        /// objects, where Unity throws MissingReferenceException.
        /// </summary>
        public GameObject gameObject => go;
        public Transform transform => go?.transform;
        public override string name { get => go != null ? go.name : base.name; set { if (go != null) go.name = value; else base.name = value; } }
        public string tag { get => go.tag; set => go.tag = value; }
        public bool CompareTag(string tag) => go.CompareTag(tag);

        public T GetComponent<T>() => go.GetComponent<T>();
        public Component GetComponent(Type type) => go.GetComponent(type);
        public T[] GetComponents<T>() => go.GetComponents<T>();
        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => go.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => go.GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) => go.GetComponentInParent<T>(includeInactive);
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => go.GetComponentsInParent<T>(includeInactive);

        public void SendMessage(string methodName) => go.SendMessage(methodName);
        public void SendMessage(string methodName, object value) => go.SendMessage(methodName, value);
        public void SendMessage(string methodName, SendMessageOptions options) => go.SendMessage(methodName, options);
        public void SendMessage(string methodName, object value, SendMessageOptions options) => go.SendMessage(methodName, value, options);

        internal override void DestroyNow()
        {
            if (destroyed) return;
            if (this is Transform) { Debug.LogError("Can't destroy Transform component of " + name); return; }
            if (this is Behaviour b)
            {
                b.Sleep();
                if (b.awoken) EngineLoop.Call(b, "OnDestroy");
                if (b is MonoBehaviour mb) mb.StopAllCoroutines();
                EngineLoop.Remove(b);
            }
            destroyed = true;
            go?.components.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        bool m_Enabled = true;
        [NonSerialized] internal bool awoken, enabledState, started;
        [NonSerialized] internal Action[] loopCalls;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (!value) Sleep();
                else if (!destroyed && awoken && EngineLoop.wakeHold == 0 && go.activeInHierarchy && go.isLive) Wake();
            }
        }
        public bool isActiveAndEnabled => enabledState;

        // Called when the behaviour is on a live active object: Awake once, then OnEnable if enabled.
        internal void Wake()
        {
            if (destroyed || !go.activeInHierarchy) return;
            if (!awoken) { awoken = true; EngineLoop.Call(this, "Awake"); }
            if (destroyed || !m_Enabled || enabledState || !go.activeInHierarchy) return;
            enabledState = true;
            EngineLoop.Call(this, "OnEnable");
            if (!started) EngineLoop.pendingStart.Add(this);
        }

        internal void Sleep()
        {
            if (!enabledState) return;
            enabledState = false;
            EngineLoop.Call(this, "OnDisable");
        }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (destroyed || !go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            var c = new Coroutine(this, routine);
            EngineLoop.coroutines.Add(c);
            c.Step();
            return c;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null) routine.Stop();
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (var c in EngineLoop.coroutines.ToArray())
                if (c.owner == this && c.routine == routine) c.Stop();
        }

        public void StopAllCoroutines()
        {
            foreach (var c in EngineLoop.coroutines.ToArray())
                if (c.owner == this) c.Stop();
        }
    }
}
