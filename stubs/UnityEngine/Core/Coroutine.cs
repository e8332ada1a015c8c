// Stand-in for UnityEngine's coroutines and yield instructions: Coroutine, WaitForSeconds, WaitForFixedUpdate, WaitForEndOfFrame, AsyncOperation.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    /// <summary>
    /// Unity's AsyncOperation also has isDone, allowSceneActivation, priority and a completed
    /// event, none of which this stub has. Unity's progress also climbs through values between 0
    /// and 1, while here it is 0 until done and then 1.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        internal bool done;
        internal Action run;
        internal int requestFrame = Time.frameCount;
        public float progress => done ? 1f : 0f;
    }

    // A running coroutine. Nested enumerators run on its own stack; the phase it waits for is kept in `wait`.
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal bool done;
        int waitFrame, waitFixedStep;
        double waitUntil;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
            stack.Push(routine);
        }

        internal void Stop()
        {
            done = true;
            EngineLoop.coroutines.Remove(this);
        }

        // Those that yielded this coroutine go on as soon as it ends.
        void ResumeWaiters()
        {
            foreach (var c in EngineLoop.coroutines.ToArray())
                if (!c.done && c.wait == this) c.Step();
        }

        internal void Step()
        {
            while (!done)
            {
                IEnumerator top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Stop(); return; }
                if (done) return;
                if (!more)
                {
                    stack.Pop();
                    if (stack.Count == 0) { Stop(); ResumeWaiters(); return; }
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested) { stack.Push(nested); continue; }
                wait = current;
                waitFrame = Time.frameCount;
                waitFixedStep = EngineLoop.fixedSteps;
                if (current is WaitForSeconds w) waitUntil = Time.timeD + w.seconds;
                return;
            }
        }

        // Whether the wait is over in the given phase of the frame.
        internal bool Ready(EngineLoop.Phase phase)
        {
            switch (wait)
            {
                case WaitForFixedUpdate _: return phase == EngineLoop.Phase.Fixed && EngineLoop.fixedSteps > waitFixedStep;
                // A WaitForEndOfFrame resumes right after LateUpdate here, since no rendering
                // runs, where Unity resumes it only after the frame's cameras and GUI have
                // rendered.
                case WaitForEndOfFrame _: return phase == EngineLoop.Phase.EndOfFrame;
                case AsyncOperation op: return phase == EngineLoop.Phase.Async && op.done && Time.frameCount > waitFrame;
                case WaitForSeconds _: return phase == EngineLoop.Phase.Update && Time.frameCount > waitFrame && Time.timeD >= waitUntil - 1e-6;
                case Coroutine c: return phase == EngineLoop.Phase.Update && c.done;
                default: return phase == EngineLoop.Phase.Update && Time.frameCount > waitFrame;
            }
        }
    }
}
