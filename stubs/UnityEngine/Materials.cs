// Stand-in for UnityEngine's Material, Shader, Graphics and RenderSettings: a property bag and no-op drawing.
using System.Collections.Generic;
namespace UnityEngine
{
    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
        internal static readonly Dictionary<string, object> globals = new Dictionary<string, object>();
        public static Shader Find(string name)
        {
            if (name == null) return null;
            Shader s;
            // Any name yields a shader, created on first request and cached, unlike Unity, which
            // returns null for a shader it cannot find.
            if (!found.TryGetValue(name, out s) || s == null) found[name] = s = new Shader { name = name };
            return s;
        }
        public static void SetGlobalVector(string name, Vector4 value) { globals[name] = value; }
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> props = new Dictionary<string, object>();
        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;
        public string[] shaderKeywords { get; set; } = new string[0];
        public Material(Shader shader) { this.shader = shader; name = shader != null ? shader.name : ""; }
        public Material(Material source)
        {
            if (source == null) return;
            name = source.name; shader = source.shader; renderQueue = source.renderQueue;
            shaderKeywords = (string[])source.shaderKeywords.Clone();
            CopyPropertiesFromMaterial(source);
        }
        public void CopyPropertiesFromMaterial(Material mat) { foreach (var kv in mat.props) props[kv.Key] = kv.Value; }
        T Get<T>(string n, T def) { object o; return props.TryGetValue(n, out o) && o is T ? (T)o : def; }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public void SetColor(string n, Color v) { props[n] = v; }
        public Color GetColor(string n) => Get(n, n == "_Color" ? Color.white : default(Color));
        public void SetFloat(string n, float v) { props[n] = v; }
        public float GetFloat(string n) => Get(n, 0f);
        public void SetInt(string n, int v) { props[n] = (float)v; }
        public void SetVector(string n, Vector4 v) { props[n] = v; }
        public Vector4 GetVector(string n) { object o; if (props.TryGetValue(n, out o) && o is Color c) return c; return Get(n, default(Vector4)); }
        public void SetTexture(string n, Texture t) { props[n] = t; }
        public Texture GetTexture(string n) => Get<Texture>(n, null);
        public void SetTextureScale(string n, Vector2 v) { props[n + "_ST.scale"] = v; }
    }

    public static class Graphics
    {
        /// <summary>
        /// These bodies are empty, so the destination texture is never written, unlike Unity, which
        /// draws the source into it.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass = -1) { }
        public static void BlitMultiTap(Texture source, RenderTexture dest, Material mat, params Vector2[] offsets) { }
    }

    public static class RenderSettings
    {
        public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);
    }
}
