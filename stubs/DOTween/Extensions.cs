// Stand-in for DOTween's extension classes: Transform shortcuts, tween settings and controls.
using System;
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        static Tweener Make(Transform tr, Func<Vector3> get, Action<Vector3> set, Vector3 end, float duration, int axis = -1, int kind = 0)
        {
            return DOTween.Add(new Tweener { target = tr, getter = get, setter = set, endValue = end, duration = duration, axis = axis, kind = kind });
        }

        static Tweener Pos(Transform t, Vector3 end, float d, int axis = -1) { return Make(t, () => t.position, v => t.position = v, end, d, axis); }
        static Tweener LocalPos(Transform t, Vector3 end, float d, int axis = -1) { return Make(t, () => t.localPosition, v => t.localPosition = v, end, d, axis); }

        /// <summary>
        /// snapping is ignored here and in the local moves below, while DOTween smoothly snaps the
        /// tweened values to whole numbers when it is true.
        /// </summary>
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) { return Pos(target, endValue, duration); }
        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) { return LocalPos(target, endValue, duration); }
        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false) { return LocalPos(target, new Vector3(endValue, 0, 0), duration, 0); }
        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false) { return LocalPos(target, new Vector3(0, endValue, 0), duration, 1); }
        public static Tweener DOLocalMoveZ(this Transform target, float endValue, float duration, bool snapping = false) { return LocalPos(target, new Vector3(0, 0, endValue), duration, 2); }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return Make(target, () => target.localScale, v => target.localScale = v, endValue, duration);
        }

        public static Tweener DOScaleY(this Transform target, float endValue, float duration)
        {
            return Make(target, () => target.localScale, v => target.localScale = v, new Vector3(0, endValue, 0), duration, 1);
        }

        /// <summary>
        /// Every mode other than Fast turns to endValue as given in this stub, while DOTween's
        /// WorldAxisAdd and LocalAxisAdd add endValue to the current rotation.
        /// </summary>
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return Make(target, () => target.eulerAngles, v => target.eulerAngles = v, endValue, duration, -1, mode == RotateMode.Fast ? 1 : 2);
        }

        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, bool useShortest360Route)
        {
            return Make(target, () => target.eulerAngles, v => target.eulerAngles = v, endValue, duration, -1, useShortest360Route ? 1 : 2);
        }

        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return Make(target, () => target.localEulerAngles, v => target.localEulerAngles = v, endValue, duration, -1, mode == RotateMode.Fast ? 1 : 2);
        }

        // Turns to face the point (the direction is taken when the tween starts); up stays world up.
        public static Tweener DOLookAt(this Transform target, Vector3 towards, float duration, AxisConstraint axisConstraint = AxisConstraint.None, Vector3? up = null)
        {
            // axisConstraint is ignored in this stub, while in DOTween it limits the turn to the
            // given axis.
            var t = Make(target, () => target.eulerAngles, v => target.eulerAngles = v, Vector3.zero, duration, -1, 1);
            t.endFn = () => Quaternion.LookRotation(towards - target.position).eulerAngles;
            return t;
        }

        /// <summary>
        /// randomness and snapping are ignored in this stub, while DOTween uses randomness to vary
        /// the shake directions and snapping to snap to whole numbers.
        /// </summary>
        public static Tweener DOShakePosition(this Transform target, float duration, float strength = 1, int vibrato = 10, float randomness = 90, bool snapping = false, bool fadeOut = true)
        {
            var t = Make(target, () => target.position, v => target.position = v, Vector3.zero, duration, -1, 3);
            t.strength = new Vector3(strength, strength, strength); t.vibrato = vibrato; t.fadeOut = fadeOut;
            return t;
        }

        /// <summary>
        /// randomness is ignored here as well.
        /// </summary>
        public static Tweener DOShakeScale(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90, bool fadeOut = true)
        {
            var t = Make(target, () => target.localScale, v => target.localScale = v, Vector3.zero, duration, -1, 3);
            t.strength = strength; t.vibrato = vibrato; t.fadeOut = fadeOut;
            return t;
        }

        public static int DOKill(this Component target, bool complete = false) { return DOTween.Kill(target, complete); }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
        public static T SetLoops<T>(this T t, int loops) where T : Tween { t.loops = loops; return t; }
        public static T SetAutoKill<T>(this T t) where T : Tween { t.autoKill = true; return t; }
        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion) where T : Tween { t.autoKill = autoKillOnCompletion; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { t.onUpdate = action; return t; }
        public static T From<T>(this T t) where T : Tweener { t.MakeFrom(); return t; }
        public static Sequence Append(this Sequence s, Tween t) { s.Insert(s.duration, t); return s; }
        public static Sequence AppendInterval(this Sequence s, float interval) { s.duration += interval; return s; }
    }

    public static class TweenExtensions
    {
        public static void Kill(this Tween t, bool complete = false) { t.Kill(complete); }
        public static T Play<T>(this T t) where T : Tween { if (!t.killed && !t.nested) t.isPlaying = true; return t; }
        public static T Pause<T>(this T t) where T : Tween { if (!t.nested) t.isPlaying = false; return t; }
        public static void PlayForward(this Tween t) { t.Play(); }
        public static YieldInstruction WaitForCompletion(this Tween t) { return DOTween.Wait(t); }
    }
}
