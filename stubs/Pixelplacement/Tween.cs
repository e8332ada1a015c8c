// Stand-in for Pixelplacement's Tween: moves a transform along a Spline over time, advanced each frame by the player loop.
using System.Collections.Generic;
using UnityEngine;

namespace Pixelplacement
{
    public static class Tween
    {
        /// <summary>
        /// Surge's LoopType also has PingPong, which this stub lacks.
        /// </summary>
        public enum LoopType { None, Loop }

        static readonly List<TweenBase> running = new List<TweenBase>();
        static bool hooked;

        /// <summary>
        /// Unlike Surge's Tween.Spline, this takes no start or complete callbacks; every tween it
        /// makes advances by Time.deltaTime from EngineLoop's update and is dropped on EngineLoop's
        /// reset.
        /// </summary>
        public static TweenBase Spline(Spline spline, Transform target, float startPercentage, float endPercentage, bool faceDirection, float duration, float delay, AnimationCurve easeCurve, LoopType loop)
        {
            if (!hooked)
            {
                hooked = true;
                EngineLoop.onUpdate += Advance;
                EngineLoop.onReset += running.Clear;
            }
            var tween = new TweenBase(spline, target, startPercentage, endPercentage, faceDirection, duration, delay, easeCurve, loop);
            running.Add(tween);
            return tween;
        }

        static void Advance()
        {
            foreach (TweenBase tween in running.ToArray())
                if (!tween.Tick(Time.deltaTime)) running.Remove(tween);
        }
    }

    // A running spline tween.
    public class TweenBase
    {
        readonly Spline spline;
        readonly Transform target;
        readonly float start, end, duration;
        readonly bool faceDirection;
        readonly AnimationCurve curve;
        readonly Tween.LoopType loop;
        float delayLeft, elapsed;

        internal TweenBase(Spline spline, Transform target, float start, float end, bool faceDirection, float duration, float delay, AnimationCurve curve, Tween.LoopType loop)
        {
            this.spline = spline; this.target = target; this.start = start; this.end = end;
            this.faceDirection = faceDirection; this.duration = duration; delayLeft = delay;
            this.curve = curve; this.loop = loop;
        }

        // Moves the target one frame on; false once finished or its target or spline is destroyed.
        internal bool Tick(float deltaTime)
        {
            if (target == null || spline == null) return false;
            if (delayLeft > 0f)
            {
                delayLeft -= deltaTime;
                if (delayLeft > 0f) return true;
                deltaTime = -delayLeft;
            }
            elapsed += deltaTime;
            bool finished = duration <= 0f || elapsed >= duration;
            if (finished && loop == Tween.LoopType.Loop && duration > 0f)
            {
                elapsed %= duration;
                finished = false;
            }
            float t = finished ? 1f : elapsed / duration;
            if (curve != null) t = curve.Evaluate(t);
            float percentage = start + (end - start) * t;
            Vector3 position = spline.GetPosition(percentage);
            if (faceDirection)
            {
                float step = end >= start ? 0.001f : -0.001f;
                Vector3 ahead = spline.GetPosition(percentage + step) - spline.GetPosition(percentage - step);
                if (ahead.sqrMagnitude > 0f) target.rotation = Quaternion.LookRotation(ahead);
            }
            target.position = position;
            return !finished;
        }
    }
}
