// Stand-in for UnityEngine.Events' UnityEvent, UnityEvent<T0> and UnityAction: runtime listeners that really fire.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>Listeners added at run time. Like Unity's runtime listeners they are not copied by Instantiate.</summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized] List<Delegate> calls;

        internal void Add(Delegate call) => (calls ??= new List<Delegate>()).Add(call);

        // Unity removes every listener with the same target and method.
        internal void Remove(Delegate call) => calls?.RemoveAll(c => c.Equals(call));


        // A copy, so listeners added or removed while invoking take effect from the next Invoke.
        internal Delegate[] Snapshot() => calls == null ? Array.Empty<Delegate>() : calls.ToArray();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => Add(call);
        public void RemoveListener(UnityAction call) => Remove(call);

        public void Invoke()
        {
            foreach (UnityAction call in Snapshot())
                call();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void RemoveListener(UnityAction<T0> call) => Remove(call);

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in Snapshot())
                call(arg0);
        }
    }
}
