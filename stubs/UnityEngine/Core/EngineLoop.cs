// Stand-in for the Unity engine's player loop: the driver that the host and the tests call to run frames, and Time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Unity's Time has more members, such as fixedTime, realtimeSinceStartup and maximumDeltaTime,
    /// which this stub lacks.
    /// </summary>
    public static class Time
    {
        internal static double timeD, unscaledTimeD, fixedTimeD;
        public static float time => (float)timeD;
        public static float deltaTime { get; internal set; }
        public static float unscaledTime => (float)unscaledTimeD;
        public static float unscaledDeltaTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
    }

    public static class EngineLoop
    {
        /// <summary>Unscaled length of a frame in seconds. The fixed step is Time.fixedDeltaTime.</summary>
        public static float frameDeltaTime = 1f / 60f;
        public static int frameCount => Time.frameCount;
        /// <summary>Set by Application.Quit.</summary>
        public static bool quitRequested;
        /// <summary>Every Application.OpenURL; nothing is opened.</summary>
        public static readonly List<string> openedURLs = new List<string>();
        /// <summary>Every Debug.LogError and Debug.LogException message (exceptions thrown by scripts are logged there too).</summary>
        public static readonly List<string> errors = new List<string>();

        public static event Action onFrameStart;
        public static event Action onFixedStep;
        public static event Action onUpdate;
        public static event Action onReset;

        internal enum Phase { Fixed, Update, Async, EndOfFrame }
        internal static int wakeHold;
        internal static int fixedSteps;
        internal static bool inFrame;
        // The behaviours that have a FixedUpdate, an Update, a LateUpdate, each in the order they came.
        static readonly List<Behaviour>[] behaviours = { new List<Behaviour>(), new List<Behaviour>(), new List<Behaviour>() };
        internal static readonly List<Behaviour> pendingStart = new List<Behaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<AsyncOperation> operations = new List<AsyncOperation>();
        static readonly List<(Object obj, double due)> pendingDestroy = new List<(Object, double)>();

        public static void RunFrames(int count)
        {
            for (int i = 0; i < count; i++) Frame();
        }

        public static void RunSeconds(float seconds) => RunFrames((int)Math.Ceiling(seconds / frameDeltaTime - 1e-4));

        public static void Frame()
        {
            inFrame = true;
            try
            {
                // Each frame advances time by exactly frameDeltaTime, where Unity measures the
                // real time since the previous frame.
                Time.frameCount++;
                Time.unscaledDeltaTime = frameDeltaTime;
                float dt = Time.deltaTime = frameDeltaTime * Time.timeScale;
                Time.unscaledTimeD += frameDeltaTime;
                Time.timeD += dt;
                double frameTime = Time.timeD;
                Safe(onFrameStart);
                FlushStarts();

                // Nothing caps the fixed steps in one frame, where Unity clamps a frame's delta to
                // Time.maximumDeltaTime. With frameDeltaTime 0.1 and the default step of 0.02,
                // this loop runs five times a frame, and a larger frameDeltaTime runs as many
                // steps as fit.
                while (Time.fixedTimeD + Time.fixedDeltaTime <= frameTime + 1e-6)
                {
                    Time.fixedTimeD += Time.fixedDeltaTime;
                    fixedSteps++;
                    Time.timeD = Time.fixedTimeD;
                    Time.deltaTime = Time.fixedDeltaTime;
                    RunAll(0);
                    Safe(onFixedStep);
                    Resume(Phase.Fixed);
                    FlushStarts();
                }
                Time.timeD = frameTime;
                Time.deltaTime = dt;

                FlushStarts();
                RunAll(1);
                Resume(Phase.Update);
                // Each operation completes, with its whole job run at once, in the first frame
                // after the one it was asked for in, where Unity's operations can span many
                // frames.
                foreach (var op in operations.ToArray())
                    if (op.requestFrame < Time.frameCount)
                    {
                        operations.Remove(op);
                        op.run?.Invoke();
                        op.done = true;
                    }
                Resume(Phase.Async);
                Safe(onUpdate);
                RunAll(2);
                Resume(Phase.EndOfFrame);

                // Delayed destroys are carried out here, after the end-of-frame coroutines, where
                // Unity carries out destruction after the Update loop but before rendering, so
                // before WaitForEndOfFrame resumes.
                foreach (var p in pendingDestroy.ToArray())
                    if (p.due <= Time.timeD + 1e-6)
                    {
                        pendingDestroy.Remove(p);
                        p.obj.destroyPending = false;
                        p.obj.DestroyNow();
                    }
                SceneManager.RunPendingLoad();
            }
            finally { inFrame = false; }
        }

        /// <summary>Destroys every object, clears the loop and sets time back to 0; then raises onReset.</summary>
        public static void Reset()
        {
            foreach (var go in GameObject.all.ToArray())
                if (go.transform.parentT == null) go.DestroyNow();
            GameObject.all.Clear();
            foreach (var list in behaviours) list.Clear();
            pendingStart.Clear();
            coroutines.Clear();
            operations.Clear();
            pendingDestroy.Clear();
            Time.timeD = Time.unscaledTimeD = Time.fixedTimeD = 0;
            Time.deltaTime = Time.unscaledDeltaTime = 0f;
            Time.frameCount = 0;
            Time.timeScale = 1f;
            Time.fixedDeltaTime = 0.02f;
            fixedSteps = 0;
            wakeHold = 0;
            quitRequested = false;
            openedURLs.Clear();
            errors.Clear();
            SceneManager.ResetScenes();
            PlayerPrefs.Clear();
            Safe(onReset);
        }

        /// <summary>Marks a hierarchy as a prefab asset: never live, not found, not woken; Instantiate gives live clones.</summary>
        public static void MakePrefab(GameObject root)
        {
            bool wasLive = root.isLive && root.activeInHierarchy;
            root.prefabRoot = true;
            root.SetSceneTree(0);
            if (wasLive) root.DeactivateTree();
        }

        internal static void ScheduleDestroy(Object obj, float t)
        {
            if (obj.destroyPending && t > 0f) return;
            obj.destroyPending = true;
            pendingDestroy.Add((obj, Time.timeD + t));
        }

        static void Safe(Action a)
        {
            if (a == null) return;
            foreach (Action h in a.GetInvocationList())
                try { h(); } catch (Exception e) { Debug.LogException(e); }
        }

        static void FlushStarts()
        {
            while (pendingStart.Count > 0)
            {
                var list = pendingStart.ToArray();
                pendingStart.Clear();
                foreach (var b in list)
                {
                    if (b.destroyed || b.started || !b.enabledState) continue;
                    b.started = true;
                    Call(b, "Start");
                }
            }
        }

        internal static void Add(Behaviour b)
        {
            for (int i = 0; i < 3; i++)
                if (Find(b.GetType(), loopNames[i], 0) != null) behaviours[i].Add(b);
        }

        internal static void Remove(Behaviour b)
        {
            foreach (var list in behaviours) list.Remove(b);
        }

        // Update, FixedUpdate or LateUpdate of every started, enabled behaviour, through delegates made once per behaviour.
        static void RunAll(int which)
        {
            foreach (var b in behaviours[which].ToArray())
            {
                if (!b.started || !b.enabledState || b.destroyed) continue;
                if (b.loopCalls == null)
                {
                    b.loopCalls = new Action[3];
                    for (int i = 0; i < 3; i++)
                    {
                        var m = Find(b.GetType(), loopNames[i], 0);
                        if (m != null) b.loopCalls[i] = m.ReturnType == typeof(void) ? (Action)m.CreateDelegate(typeof(Action), b) : () => Call(b, m.Name);
                    }
                }
                var call = b.loopCalls[which];
                if (call == null) continue;
                try { call(); } catch (Exception e) { Debug.LogException(e); }
            }
        }
        static readonly string[] loopNames = { "FixedUpdate", "Update", "LateUpdate" };

        static void Resume(Phase phase)
        {
            foreach (var c in coroutines.ToArray())
                if (!c.done && c.Ready(phase)) c.Step();
        }

        // ---- calling script methods by name (any access level, inherited) ----
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();

        static MethodInfo Find(Type type, string name, int parameters)
        {
            var key = (type, name, parameters);
            if (methods.TryGetValue(key, out var m)) return m;
            for (Type t = type; t != null && m == null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
                foreach (var mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (mi.Name == name && mi.GetParameters().Length == parameters && !mi.IsGenericMethodDefinition) { m = mi; break; }
            return methods[key] = m;
        }

        static object Invoke(Behaviour b, MethodInfo m, object[] args)
        {
            try { return m.Invoke(b, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (ArgumentException e) { Debug.LogException(e); }
            return null;
        }

        // A lifecycle message (Awake, OnEnable, Start, Update, ...); an IEnumerator Start runs as a coroutine.
        internal static void Call(Behaviour b, string method)
        {
            var m = Find(b.GetType(), method, 0);
            if (m == null) return;
            object r = Invoke(b, m, null);
            if (r is IEnumerator e && b is MonoBehaviour mb && !b.destroyed) mb.StartCoroutine(e);
        }

        // SendMessage to one behaviour: the method with the argument if it takes it, else the one with no parameters.
        internal static bool Message(MonoBehaviour b, string method, object arg)
        {
            var m1 = Find(b.GetType(), method, 1);
            var m0 = Find(b.GetType(), method, 0);
            if (m1 != null && !(arg == null && m0 != null) && (arg == null ? !m1.GetParameters()[0].ParameterType.IsValueType : m1.GetParameters()[0].ParameterType.IsInstanceOfType(arg)))
            {
                object r = Invoke(b, m1, new[] { arg });
                if (r is IEnumerator e1 && !b.destroyed) b.StartCoroutine(e1);
                return true;
            }
            if (m0 == null) return false;
            object r0 = Invoke(b, m0, null);
            if (r0 is IEnumerator e0 && !b.destroyed) b.StartCoroutine(e0);
            return true;
        }
    }
}
