// Stand-in for UnityEngine's Animation, AnimationState, AnimationClip and Animator: keep play state; time advances with Time.time when read.
using System;
using System.Collections;
using System.Collections.Generic;
namespace UnityEngine
{
    public enum QueueMode { CompleteOthers = 0, PlayNow = 2 }
    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

    public class AnimationClip : Object
    {
        public float length { get; set; } = 1f;
        public WrapMode wrapMode { get; set; }
    }

    public class AnimationState
    {
        internal Animation owner;
        float t;
        bool on;
        public AnimationClip clip { get; internal set; }
        public string name { get; set; }
        public float speed { get; set; } = 1f;
        public float weight { get; set; }
        public int layer { get; set; }
        public WrapMode wrapMode { get; set; }
        public float length => clip != null ? clip.length : 0f;
        public bool enabled { get { owner?.Sync(); return on; } set { owner?.Sync(); on = value; } }
        public float time { get { owner?.Sync(); return t; } set { owner?.Sync(); t = value; } }
        internal void Raw(bool enabled, float time) { on = enabled; t = time; }
        internal bool Advance(float dt)
        {
            if (!on) return false;
            t += dt * speed;
            WrapMode m = wrapMode != WrapMode.Default ? wrapMode : owner.wrapMode;
            if ((m == WrapMode.Default || m == WrapMode.Once) && length > 0f && (speed >= 0f ? t >= length : t <= 0f)) { on = false; t = 0f; weight = 0f; return true; }
            return false;
        }
    }

    public class Animation : Behaviour, IEnumerable
    {
        readonly List<AnimationState> states = new List<AnimationState>();
        readonly List<string> queued = new List<string>();
        float last = float.NaN;
        public AnimationClip clip { get; set; }
        public WrapMode wrapMode { get; set; }

        internal void Sync()
        {
            float now = Time.time;
            if (float.IsNaN(last)) { last = now; return; }
            float dt = now - last; last = now;
            if (dt <= 0f) return;
            bool finished = false;
            foreach (var s in states) finished |= s.Advance(dt);
            if (finished && queued.Count > 0 && !AnyOn()) { var q = queued[0]; queued.RemoveAt(0); Play(q); }
        }
        bool AnyOn() { foreach (var s in states) if (s.enabled) return true; return false; }
        AnimationState State(string name, bool create)
        {
            Sync();
            foreach (var s in states) if (s.name == name) return s;
            if (!create || name == null) return null;
            var c = clip != null && clip.name == name ? clip : new AnimationClip { name = name };
            return Add(c, name);
        }
        AnimationState Add(AnimationClip c, string name)
        {
            var st = new AnimationState { owner = this, clip = c, name = name, wrapMode = c != null ? c.wrapMode : WrapMode.Default };
            states.RemoveAll(s => s.name == name); states.Add(st);
            return st;
        }
        /// <summary>
        /// Unity's indexer gives null for a name with no state. This one makes a new state and clip
        /// for any non-null name, so a lookup never misses.
        /// </summary>
        public AnimationState this[string name] => State(name, true);
        public void AddClip(AnimationClip clip, string newName) { if (clip != null) Add(clip, newName); }
        public void RemoveClip(AnimationClip clip) { states.RemoveAll(s => s.clip == clip); }
        public int GetClipCount() => states.Count;
        public bool IsPlaying(string name) { var s = State(name, false); return s != null && s.enabled; }
        public bool Play() => clip != null && Play(clip.name);
        /// <summary>
        /// Play always returns true and makes a state for an unknown name. Unity logs an error and
        /// returns false when no such animation exists.
        /// </summary>
        public bool Play(string animation, PlayMode mode = PlayMode.StopSameLayer)
        {
            var st = State(animation, true);
            foreach (var s in states) if (s != st && (mode == PlayMode.StopAll || s.layer == st.layer)) s.Raw(false, 0f);
            if (!st.enabled) st.Raw(true, 0f);
            st.weight = 1f;
            return true;
        }
        /// <summary>
        /// fadeLength is ignored: the animation switches at once, with no blend over time as in
        /// Unity.
        /// </summary>
        public void CrossFade(string animation, float fadeLength = 0.3f, PlayMode mode = PlayMode.StopSameLayer) => Play(animation, mode);
        public AnimationState PlayQueued(string animation, QueueMode queue = QueueMode.CompleteOthers)
        {
            var st = State(animation, true);
            if (queue == QueueMode.PlayNow || !AnyOn()) Play(animation); else queued.Add(animation);
            return st;
        }
        public void Stop() { Sync(); queued.Clear(); foreach (var s in states) s.Raw(false, 0f); }
        public IEnumerator GetEnumerator() { Sync(); return new List<AnimationState>(states).GetEnumerator(); }
    }

    public class Animator : Behaviour
    {
        public float speed { get; set; } = 1f;
        public string currentState { get; private set; }
        /// <summary>
        /// Only the name is recorded: layer and normalizedTime are ignored and no state machine
        /// runs. currentState has no Unity counterpart.
        /// </summary>
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) { currentState = stateName; }
    }
}
