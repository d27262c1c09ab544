// Stand-in for DOTween's Tween, Tweener and Sequence: a timeline with delay, loops, easing and callbacks.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public abstract class Tween
    {
        internal object target;
        internal float delay, duration, position;
        internal int loops = 1, curLoop;
        internal bool autoKill, isPlaying, isComplete, killed, started, nested;
        internal Ease ease = Ease.OutQuad;
        public TweenCallback onComplete, onUpdate;

        internal abstract void Startup();
        internal abstract void ApplyAt(float t);
        internal virtual void Rewind() { }
        internal virtual bool TargetGone() { var o = target as UnityEngine.Object; return !ReferenceEquals(o, null) && o == null; }

        internal void Advance(float dt) { position += dt; Goto(position); }

        // Moves to time t (since this tween was started, delay included); true once complete.
        internal bool Goto(float t)
        {
            if (isComplete) return true;
            if (t < delay) return false;
            float tt = t - delay;
            if (!started) { started = true; Startup(); }
            if (duration <= 0 || (loops >= 0 && tt >= duration * Math.Max(1, loops))) { Complete(); return true; }
            int loop = (int)(tt / duration);
            if (loop != curLoop) { ApplyAt(duration); Rewind(); curLoop = loop; }
            ApplyAt(tt - loop * duration);
            Call(onUpdate);
            return false;
        }

        internal void Complete()
        {
            if (isComplete) return;
            if (!started) { started = true; Startup(); }
            ApplyAt(duration);
            isComplete = true;
            Call(onUpdate);
            Call(onComplete);
        }

        internal void Kill(bool complete = false)
        {
            if (killed || nested) return;
            if (complete) Complete();
            killed = true;
            isPlaying = false;
            DOTween.active.Remove(this);
        }

        internal static void Call(TweenCallback cb)
        {
            if (cb == null) return;
            try { cb(); }
            catch (Exception e) { Debug.LogError("DOTween: error in a tween callback: " + e); }
        }
    }

    public class Tweener : Tween
    {
        internal Func<Vector3> getter;
        internal Action<Vector3> setter;
        internal Func<Vector3> endFn;
        internal Vector3 startValue, endValue, change, strength;
        internal int axis = -1, kind; // kind: 0 straight, 1 euler shortest way, 2 euler as given, 3 shake
        internal int vibrato;
        internal bool fadeOut;
        Vector3[] shake;

        internal override void Startup()
        {
            startValue = getter();
            if (endFn != null) endValue = endFn();
            change = endValue - startValue;
            if (kind == 1) change = new Vector3(Wrap(change.x), Wrap(change.y), Wrap(change.z));
            if (kind == 3)
            {
                int n = Math.Max(1, vibrato);
                // Because the generator is seeded with the point count, every shake with the same
                // vibrato follows the same path in this stub, while DOTween picks new random
                // directions for each shake.
                var rnd = new System.Random(n);
                shake = new Vector3[n + 1];
                for (int k = 1; k < n; k++)
                {
                    float x = (float)rnd.NextDouble() * 2 - 1, y = (float)rnd.NextDouble() * 2 - 1, z = (float)rnd.NextDouble() * 2 - 1;
                    float len = (float)Math.Sqrt(x * x + y * y + z * z) + 1e-6f, f = (fadeOut ? (n - k) / (float)n : 1f) / len;
                    shake[k] = new Vector3(x * f * strength.x, y * f * strength.y, z * f * strength.z);
                }
            }
        }

        static float Wrap(float d) { d %= 360f; if (d > 180f) d -= 360f; else if (d < -180f) d += 360f; return d; }

        internal override void ApplyAt(float t)
        {
            float f = duration > 0 ? Math.Min(1f, t / duration) : 1f;
            Vector3 v;
            if (kind == 3)
            {
                float s = f * (shake.Length - 1); int i = Math.Min((int)s, shake.Length - 2);
                v = startValue + shake[i] + (shake[i + 1] - shake[i]) * (s - i);
            }
            else v = startValue + change * DOTween.Evaluate(ease, f);
            if (axis >= 0) v = With(getter(), axis, Get(v, axis));
            setter(v);
        }

        // From(): the target jumps to the end value now and tweens back to where it was.
        internal void MakeFrom()
        {
            if (started) return;
            var cur = getter();
            setter(axis >= 0 ? With(cur, axis, Get(endValue, axis)) : endValue);
            endValue = cur;
        }

        internal static float Get(Vector3 v, int axis) { return axis == 0 ? v.x : axis == 1 ? v.y : v.z; }
        internal static Vector3 With(Vector3 v, int axis, float f)
        {
            if (axis == 0) v.x = f; else if (axis == 1) v.y = f; else v.z = f;
            return v;
        }
    }

    public sealed class Sequence : Tween
    {
        readonly List<KeyValuePair<float, Tween>> items = new List<KeyValuePair<float, Tween>>();

        internal Sequence() { }

        internal void Insert(float at, Tween t)
        {
            DOTween.active.Remove(t);
            t.nested = true;
            t.isPlaying = true;
            if (t.loops < 0) t.loops = 1;
            items.Add(new KeyValuePair<float, Tween>(at, t));
            duration = Math.Max(duration, at + t.delay + t.duration * t.loops);
        }

        internal override void Startup() { }

        // Gone once every tween in it has lost its target.
        internal override bool TargetGone() { return items.Count > 0 && items.TrueForAll(it => it.Value.TargetGone()); }

        internal override void ApplyAt(float t)
        {
            foreach (var it in items)
                if (t >= it.Key && !it.Value.isComplete && !it.Value.TargetGone()) it.Value.Goto(t - it.Key);
        }

        internal override void Rewind()
        {
            for (int i = items.Count - 1; i >= 0; i--)
            {
                var c = items[i].Value;
                if (c.started && !c.TargetGone()) { c.ApplyAt(0); c.Rewind(); }
                c.isComplete = false;
                c.curLoop = 0;
            }
        }
    }
}
