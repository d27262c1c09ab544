// Stand-in for UnityEngine's AnimationCurve and Keyframe: Hermite curves with tangents and pre/post wrap modes.
using System;
using System.Collections.Generic;
namespace UnityEngine
{
    public enum WrapMode { Default = 0, Once = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;
        public int tangentMode;
        public Keyframe(float time, float value) { this.time = time; this.value = value; inTangent = 0f; outTangent = 0f; tangentMode = 0; }
    }

    [Serializable]
    public class AnimationCurve
    {
        List<Keyframe> k = new List<Keyframe>();
        public WrapMode preWrapMode = WrapMode.ClampForever, postWrapMode = WrapMode.ClampForever;
        public AnimationCurve(params Keyframe[] keys) { if (keys != null) { k.AddRange(keys); Sort(); } }
        public AnimationCurve() { }
        void Sort() => k.Sort((a, b) => a.time.CompareTo(b.time));

        static float WrapTime(float t, float a, float b, WrapMode m)
        {
            float len = b - a;
            if (len <= 0f) return a;
            if (m == WrapMode.Loop) return a + Mathf.Repeat(t - a, len);
            if (m == WrapMode.PingPong) return a + Mathf.PingPong(t - a, len);
            return Mathf.Clamp(t, a, b);
        }
        public float Evaluate(float time)
        {
            int n = k.Count;
            if (n == 0) return 0f;
            if (n == 1) return k[0].value;
            float a = k[0].time, b = k[n - 1].time;
            if (time < a) time = WrapTime(time, a, b, preWrapMode);
            else if (time > b) time = WrapTime(time, a, b, postWrapMode);
            int i = 0;
            while (i < n - 2 && time >= k[i + 1].time) i++;
            Keyframe k0 = k[i], k1 = k[i + 1];
            float dt = k1.time - k0.time;
            if (dt <= 0f) return k1.value;
            if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent)) return time >= k1.time ? k1.value : k0.value;
            float s = (time - k0.time) / dt, s2 = s * s, s3 = s2 * s;
            return (2f * s3 - 3f * s2 + 1f) * k0.value + (s3 - 2f * s2 + s) * dt * k0.outTangent
                 + (-2f * s3 + 3f * s2) * k1.value + (s3 - s2) * dt * k1.inTangent;
        }
    }
}
