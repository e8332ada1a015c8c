// Stand-in for UnityEngine's Animator, its controller, AnimatorStateInfo and StateMachineBehaviour: parameters held; clips that a trigger or bool starts (or the controller's default clip, when the Animator is enabled) play, send their animation events and end.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Stand-in only: one event of a clip, sent to the Animator's GameObject with SendMessage.</summary>
    [Serializable]
    public class AnimatorClipEvent
    {
        public float time;
        public string methodName;
        public object argument;

        public AnimatorClipEvent() { }
        public AnimatorClipEvent(float time, string methodName, object argument = null)
        {
            this.time = time; this.methodName = methodName; this.argument = argument;
        }
    }

    /// <summary>
    /// Stand-in only: a state of the controller. It starts when its trigger is set (the trigger is
    /// consumed) or when its bool turns to boolValue (it then plays while the bool keeps that value).
    /// One clip plays at a time on a layer: a clip that starts ends the one playing there.
    /// </summary>
    [Serializable]
    public class AnimatorClip
    {
        public string name;
        public string parameter;
        public bool isBool;
        public bool boolValue = true;
        public float length;
        public int layer;
        public List<AnimatorClipEvent> events = new List<AnimatorClipEvent>();
        public List<StateMachineBehaviour> behaviours = new List<StateMachineBehaviour>();

        public AnimatorClip() { }
        public AnimatorClip(string name, string parameter, float length, params AnimatorClipEvent[] events)
        {
            this.name = name; this.parameter = parameter; this.length = length;
            this.events.AddRange(events);
        }
    }

    /// <summary>The controller asset; in the stand-in, a list of clips and the default one.</summary>
    public class RuntimeAnimatorController : Object
    {
        public List<AnimatorClip> clips = new List<AnimatorClip>();
        /// <summary>Stand-in only: the name of the clip that plays when the Animator is enabled (the entry state), or null.</summary>
        public string defaultClip;
    }

    public struct AnimatorStateInfo
    {
        internal string name;
        public float length { get; internal set; }
        public float normalizedTime { get; internal set; }
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public class Animator : Behaviour
    {
        class Playing { public AnimatorClip clip; public List<AnimatorClipEvent> events; public float time; public int nextEvent; }

        public RuntimeAnimatorController runtimeAnimatorController;
        public float speed = 1f;

        [NonSerialized] Dictionary<string, bool> bools = new Dictionary<string, bool>();
        [NonSerialized] Dictionary<string, int> ints = new Dictionary<string, int>();
        [NonSerialized] List<string> triggers = new List<string>();
        [NonSerialized] List<string> changedBools = new List<string>();
        [NonSerialized] Dictionary<int, Playing> playing = new Dictionary<int, Playing>();

        // The animators with a clip playing or a parameter change to look at; the others have nothing to do.
        static readonly List<Animator> busy = new List<Animator>();

        static Animator()
        {
            EngineLoop.onUpdate += UpdateAll;
            EngineLoop.onReset += busy.Clear;
        }

        void MarkBusy() { if (!busy.Contains(this)) busy.Add(this); }

        // Like Unity, an Animator on an inactive GameObject ignores parameter changes.
        bool Live
        {
            get
            {
                if (gameObject.activeInHierarchy) return true;
                Debug.LogWarning("Animator is not playing an AnimatorController (" + name + ")");
                return false;
            }
        }

        /// <summary>Stand-in only: the names of the clips playing, one a layer.</summary>
        public IEnumerable<string> playingClips { get { foreach (var p in playing.Values) yield return p.clip.name; } }

        public void SetTrigger(string name) { if (Live && !triggers.Contains(name)) { triggers.Add(name); MarkBusy(); } }
        public bool GetBool(string name) => bools.TryGetValue(name, out var v) && v;
        public void SetInteger(string name, int value) { if (Live) ints[name] = value; }

        public void SetBool(string name, bool value)
        {
            if (!Live || GetBool(name) == value) return;
            bools[name] = value;
            if (!changedBools.Contains(name)) changedBools.Add(name);
            MarkBusy();
        }

        // As the engine enters the controller's default state when the Animator is enabled.
        void OnEnable()
        {
            var clip = runtimeAnimatorController?.clips.Find(c => c.name == runtimeAnimatorController.defaultClip);
            if (clip == null) return;
            StartClip(clip);
            MarkBusy();
        }

        static void UpdateAll()
        {
            foreach (var animator in busy.ToArray())
            {
                if (animator == null) { busy.Remove(animator); continue; }
                if (!animator.isActiveAndEnabled) continue;
                if (!animator.Step(Time.deltaTime * animator.speed)) busy.Remove(animator);
            }
        }

        // Returns whether the animator still has a clip playing or a trigger set.
        bool Step(float dt)
        {
            var clips = runtimeAnimatorController != null ? runtimeAnimatorController.clips : new List<AnimatorClip>();
            foreach (var changed in changedBools)
            {
                bool value = GetBool(changed);
                foreach (var clip in clips)
                {
                    if (!clip.isBool || clip.parameter != changed) continue;
                    if (clip.boolValue == value) StartClip(clip);
                    else if (playing.TryGetValue(clip.layer, out var p) && p.clip == clip) End(p);
                }
            }
            changedBools.Clear();
            foreach (var trigger in triggers.ToArray())
            {
                var clip = clips.Find(c => !c.isBool && c.parameter == trigger);
                if (clip == null) continue;
                triggers.Remove(trigger);
                StartClip(clip);
            }

            foreach (var p in new List<Playing>(playing.Values))
            {
                if (this == null || !isActiveAndEnabled) return true;
                if (!playing.TryGetValue(p.clip.layer, out var current) || current != p) continue;
                p.time = Mathf.Min(p.time + dt, p.clip.length);
                while (p.nextEvent < p.events.Count && p.events[p.nextEvent].time <= p.time)
                {
                    var e = p.events[p.nextEvent++];
                    if (e.argument == null) gameObject.SendMessage(e.methodName, SendMessageOptions.DontRequireReceiver);
                    else gameObject.SendMessage(e.methodName, e.argument, SendMessageOptions.DontRequireReceiver);
                    if (this == null || !playing.TryGetValue(p.clip.layer, out current) || current != p) break;
                }
                if (this != null && playing.TryGetValue(p.clip.layer, out current) && current == p && p.time >= p.clip.length)
                    End(p);
            }
            return playing.Count > 0 || changedBools.Count > 0 || triggers.Count > 0;
        }

        void StartClip(AnimatorClip clip)
        {
            if (playing.TryGetValue(clip.layer, out var old)) End(old);
            var events = new List<AnimatorClipEvent>(clip.events);
            events.Sort((a, b) => a.time.CompareTo(b.time));
            playing[clip.layer] = new Playing { clip = clip, events = events };
        }

        void End(Playing p)
        {
            playing.Remove(p.clip.layer);
            foreach (var b in p.clip.behaviours)
                try { b.OnStateExit(this, StateInfo(p), p.clip.layer); }
                catch (Exception e) { Debug.LogException(e); }
        }

        static AnimatorStateInfo StateInfo(Playing p) => new AnimatorStateInfo
        {
            name = p.clip.name,
            length = p.clip.length,
            normalizedTime = p.clip.length > 0f ? p.time / p.clip.length : 1f,
        };
    }
}
