// Stand-in for UnityEngine's Gradient, GradientColorKey and GradientAlphaKey: keyed colour blending.
using System;
namespace UnityEngine
{
    public struct GradientColorKey
    {
        public Color color; public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }
    public struct GradientAlphaKey
    {
        public float alpha, time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    [Serializable]
    public class Gradient
    {
        GradientColorKey[] ck = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        GradientAlphaKey[] ak = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };
        /// <summary>
        /// Any number of keys is kept here, whereas Unity allows at most eight colour keys and
        /// eight alpha keys in a gradient.
        /// </summary>
        public GradientColorKey[] colorKeys { get { return (GradientColorKey[])ck.Clone(); } set { ck = Sorted(value, c => c.time); } }
        public GradientAlphaKey[] alphaKeys { get { return (GradientAlphaKey[])ak.Clone(); } set { ak = Sorted(value, c => c.time); } }
        static T[] Sorted<T>(T[] a, Func<T, float> t) { a = a == null ? new T[0] : (T[])a.Clone(); Array.Sort(a, (x, y) => t(x).CompareTo(t(y))); return a; }
        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys) { this.colorKeys = colorKeys; this.alphaKeys = alphaKeys; }
        static void Seg(float[] times, float t, out int i, out float f)
        {
            i = 0; f = 0f;
            if (times.Length < 2 || t <= times[0]) return;
            if (t >= times[times.Length - 1]) { i = times.Length - 1; return; }
            while (t > times[i + 1]) i++;
            float d = times[i + 1] - times[i];
            f = d > 0f ? (t - times[i]) / d : 1f;
        }
        public Color Evaluate(float time)
        {
            Color c = Color.white; int i; float f;
            if (ck.Length > 0)
            {
                Seg(Array.ConvertAll(ck, x => x.time), time, out i, out f);
                c = i + 1 < ck.Length ? Color.Lerp(ck[i].color, ck[i + 1].color, f) : ck[i].color;
            }
            if (ak.Length > 0)
            {
                Seg(Array.ConvertAll(ak, x => x.time), time, out i, out f);
                c.a = i + 1 < ak.Length ? Mathf.Lerp(ak[i].alpha, ak[i + 1].alpha, f) : ak[i].alpha;
            }
            return c;
        }
    }
}
