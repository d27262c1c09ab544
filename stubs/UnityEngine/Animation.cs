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
        public float frameRate { get; set; } = 30f;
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
        public float normalizedTime { get { return length > 0f ? time / length : 0f; } set { time = value * length; } }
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
        public bool playAutomatically { get; set; } = true;
        public WrapMode wrapMode { get; set; }
        public bool animatePhysics { get; set; }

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
        public AnimationState this[string name] => State(name, true);
        public void AddClip(AnimationClip clip, string newName) { if (clip != null) Add(clip, newName); }
        public void RemoveClip(AnimationClip clip) { states.RemoveAll(s => s.clip == clip); }
        public void RemoveClip(string name) { states.RemoveAll(s => s.name == name); }
        public int GetClipCount() => states.Count;
        public AnimationClip GetClip(string name) => State(name, false)?.clip;
        public bool isPlaying { get { Sync(); return AnyOn(); } }
        public bool IsPlaying(string name) { var s = State(name, false); return s != null && s.enabled; }
        public bool Play() => clip != null && Play(clip.name);
        public bool Play(PlayMode mode) => Play();
        public bool Play(string animation, PlayMode mode = PlayMode.StopSameLayer)
        {
            var st = State(animation, true);
            foreach (var s in states) if (s != st && (mode == PlayMode.StopAll || s.layer == st.layer)) s.Raw(false, 0f);
            if (!st.enabled) st.Raw(true, 0f);
            st.weight = 1f;
            return true;
        }
        public void CrossFade(string animation, float fadeLength = 0.3f, PlayMode mode = PlayMode.StopSameLayer) => Play(animation, mode);
        public void Blend(string animation, float targetWeight = 1f, float fadeLength = 0.3f) { var s = State(animation, true); s.enabled = true; s.weight = targetWeight; }
        public AnimationState PlayQueued(string animation, QueueMode queue = QueueMode.CompleteOthers)
        {
            var st = State(animation, true);
            if (queue == QueueMode.PlayNow || !AnyOn()) Play(animation); else queued.Add(animation);
            return st;
        }
        public AnimationState CrossFadeQueued(string animation, float fadeLength = 0.3f, QueueMode queue = QueueMode.CompleteOthers) => PlayQueued(animation, queue);
        public void Stop() { Sync(); queued.Clear(); foreach (var s in states) s.Raw(false, 0f); }
        public void Stop(string name) { var s = State(name, false); if (s != null) s.Raw(false, 0f); }
        public void Rewind() { foreach (var s in states) s.time = 0f; }
        public void Rewind(string name) { var s = State(name, false); if (s != null) s.time = 0f; }
        public void Sample() { }
        public IEnumerator GetEnumerator() { Sync(); return new List<AnimationState>(states).GetEnumerator(); }
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> p = new Dictionary<string, object>();
        public float speed { get; set; } = 1f;
        public string currentState { get; private set; }
        public bool applyRootMotion { get; set; }
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) { currentState = stateName; }
        public void CrossFade(string stateName, float transitionDuration, int layer = -1, float normalizedTime = float.NegativeInfinity) { currentState = stateName; }
        T Get<T>(string n) { object o; return p.TryGetValue(n, out o) && o is T ? (T)o : default(T); }
        public void SetBool(string n, bool v) { p[n] = v; }
        public bool GetBool(string n) => Get<bool>(n);
        public void SetFloat(string n, float v) { p[n] = v; }
        public float GetFloat(string n) => Get<float>(n);
        public void SetInteger(string n, int v) { p[n] = v; }
        public int GetInteger(string n) => Get<int>(n);
        public void SetTrigger(string n) { p[n] = true; }
        public void ResetTrigger(string n) { p[n] = false; }
    }
}
