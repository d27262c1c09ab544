// Stand-in for DOTween's DOTween class, enums and easing: keeps the active tweens and advances them on each engine frame.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public enum Ease { Unset, Linear, InOutSine, InQuad, OutQuad, InCubic, OutCubic, InQuart, InOutQuart, InOutExpo, InCirc, OutCirc, InBack, OutBack, InOutElastic }
    public enum AxisConstraint { None }
    public enum RotateMode { Fast, FastBeyond360 }
    public enum LogBehaviour { Verbose }
    public enum AutoPlay { All }

    public static class DOTween
    {
        public static bool defaultAutoKill = true;
        public static AutoPlay defaultAutoPlay = AutoPlay.All;
        internal static readonly List<Tween> active = new List<Tween>();
        static bool hooked;
        static DOTweenRunner runner;

        /// <summary>
        /// All three arguments are ignored here, whereas DOTween's own Init applies the recycling,
        /// safe mode and log settings it is given.
        /// </summary>
        public static void Init(bool? recycleAllByDefault = null, bool? useSafeMode = null, LogBehaviour? logBehaviour = null) { Hook(); }

        public static Sequence Sequence() { return Add(new Sequence()); }

        // Kills every active tween on the target (or with it as id); returns how many.
        public static int Kill(object targetOrId, bool complete = false)
        {
            // Only the tween's target is compared, by reference; DOTween's Kill also finds tweens
            // by their id, which this stub never checks.
            int n = 0;
            foreach (var t in active.ToArray())
                if (t.target != null && ReferenceEquals(t.target, targetOrId)) { t.Kill(complete); n++; }
            return n;
        }

        internal static T Add<T>(T t) where T : Tween
        {
            Hook();
            t.autoKill = defaultAutoKill;
            t.isPlaying = defaultAutoPlay == AutoPlay.All;
            active.Add(t);
            return t;
        }

        static void Hook()
        {
            if (hooked) return;
            hooked = true;
            EngineLoop.BeforeUpdate += Update;
        }

        static void Update()
        {
            float dt = Time.deltaTime;
            foreach (var t in active.ToArray())
            {
                if (t.killed || !t.isPlaying || t.isComplete) continue;
                if (t.TargetGone()) { t.Kill(); continue; }
                try { t.Advance(dt); }
                catch (Exception e) { Debug.LogError("DOTween: a tween was killed after an error: " + e); t.Kill(); continue; }
                if (t.isComplete && t.autoKill) t.Kill();
            }
        }

        internal static Coroutine Wait(Tween t)
        {
            if (runner == null)
            {
                var go = new GameObject("[DOTween]");
                UnityEngine.Object.DontDestroyOnLoad(go);
                runner = go.AddComponent<DOTweenRunner>();
            }
            return runner.StartCoroutine(WaitRoutine(t));
        }

        static System.Collections.IEnumerator WaitRoutine(Tween t)
        {
            while (!t.killed && !t.isComplete) yield return null;
        }

        // Real easing curves (t in 0..1).
        internal static float Evaluate(Ease ease, float t)
        {
            const float s = 1.70158f;
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InOutSine: return -0.5f * ((float)Math.Cos(Math.PI * t) - 1);
                case Ease.InQuad: return t * t;
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: t -= 1; return t * t * t + 1;
                case Ease.InQuart: return t * t * t * t;
                case Ease.InOutQuart: if (t < 0.5f) return 8 * t * t * t * t; t -= 1; return 1 - 8 * t * t * t * t;
                case Ease.InOutExpo:
                    if (t <= 0) return 0; if (t >= 1) return 1;
                    return t < 0.5f ? 0.5f * (float)Math.Pow(2, 20 * t - 10) : 1 - 0.5f * (float)Math.Pow(2, -20 * t + 10);
                case Ease.InCirc: return 1 - (float)Math.Sqrt(1 - t * t);
                case Ease.OutCirc: t -= 1; return (float)Math.Sqrt(1 - t * t);
                case Ease.InBack: return t * t * ((s + 1) * t - s);
                case Ease.OutBack: t -= 1; return t * t * ((s + 1) * t + s) + 1;
                case Ease.InOutElastic:
                    {
                        if (t <= 0) return 0; if (t >= 1) return 1;
                        const float p = 0.45f; float a = p / 4; t = t * 2 - 1;
                        float w = (float)Math.Sin((t - a) * (2 * Math.PI) / p);
                        return t < 0 ? -0.5f * (float)Math.Pow(2, 10 * t) * w : 0.5f * (float)Math.Pow(2, -10 * t) * w + 1;
                    }
                default: return -t * (t - 2); // OutQuad, DOTween's default (also for Unset)
            }
        }
    }

    // Hidden object that runs WaitForCompletion coroutines.
    public class DOTweenRunner : MonoBehaviour { }
}
