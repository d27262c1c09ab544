// Stand-in for UnityEngine's Mesh, MeshFilter, CombineInstance and BoneWeight: mesh arrays with real bounds, normals and combining.
using System;
using System.Collections.Generic;
namespace UnityEngine
{
    /// <summary>
    /// Has no weights or bone indices here, unlike Unity's BoneWeight, which carries four of each.
    /// </summary>
    public struct BoneWeight
    {
    }

    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public int subMeshIndex { get; set; }
        public Matrix4x4 transform { get; set; }
    }

    public class Mesh : Object
    {
        Vector3[] v = new Vector3[0], n = new Vector3[0];
        Vector2[] uv1 = new Vector2[0], uv_2 = new Vector2[0];
        Color[] col = new Color[0];
        Vector4[] tan = new Vector4[0];
        BoneWeight[] bw = new BoneWeight[0];
        Matrix4x4[] bp = new Matrix4x4[0];
        List<int[]> subs = new List<int[]> { new int[0] };
        static T[] C<T>(T[] a) => a == null ? new T[0] : (T[])a.Clone();
        public Vector3[] vertices { get { return C(v); } set { v = C(value); RecalculateBounds(); } }
        public Vector3[] normals { get { return C(n); } set { n = C(value); } }
        public Vector2[] uv { get { return C(uv1); } set { uv1 = C(value); } }
        public Color[] colors { get { return C(col); } set { col = C(value); } }
        public BoneWeight[] boneWeights { get { return C(bw); } set { bw = C(value); } }
        public Matrix4x4[] bindposes { get { return C(bp); } set { bp = C(value); } }
        public Bounds bounds { get; set; }
        public int[] triangles
        {
            get { var l = new List<int>(); foreach (var s in subs) l.AddRange(s); return l.ToArray(); }
            set { subs = new List<int[]> { C(value) }; }
        }
        /// <summary>
        /// Does nothing here, while in Unity it marks the mesh's buffers for frequent updates.
        /// </summary>
        public void MarkDynamic() { }
        public void Clear() { Clear(true); }
        /// <summary>
        /// The flag is ignored here, and every vertex array and submesh is emptied either way;
        /// Unity uses it to decide whether the vertex attribute layout survives the clear.
        /// </summary>
        public void Clear(bool keepVertexLayout)
        {
            v = new Vector3[0]; n = new Vector3[0]; uv1 = new Vector2[0]; uv_2 = new Vector2[0]; col = new Color[0];
            tan = new Vector4[0]; bw = new BoneWeight[0]; subs = new List<int[]> { new int[0] }; bounds = default(Bounds);
        }
        public void RecalculateBounds()
        {
            if (v.Length == 0) { bounds = default(Bounds); return; }
            var b = new Bounds(v[0], Vector3.zero);
            foreach (var p in v) b.Encapsulate(p);
            bounds = b;
        }
        public void RecalculateNormals()
        {
            var acc = new Vector3[v.Length];
            foreach (var s in subs)
                for (int i = 0; i + 2 < s.Length; i += 3)
                {
                    Vector3 f = Vector3.Cross(v[s[i + 1]] - v[s[i]], v[s[i + 2]] - v[s[i]]);
                    acc[s[i]] += f; acc[s[i + 1]] += f; acc[s[i + 2]] += f;
                }
            for (int i = 0; i < acc.Length; i++) acc[i] = acc[i].normalized;
            n = acc;
        }
        internal void CopyFrom(Mesh m)
        {
            v = C(m.v); n = C(m.n); uv1 = C(m.uv1); uv_2 = C(m.uv_2); col = C(m.col); tan = C(m.tan); bw = C(m.bw); bp = C(m.bp);
            subs = m.subs.ConvertAll(C); bounds = m.bounds;
        }
        internal Mesh Copy(string suffix) { var c = new Mesh(); c.CopyFrom(this); c.name = name + suffix; return c; }
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes = true, bool useMatrices = true)
        {
            var V = new List<Vector3>(); var N = new List<Vector3>(); var U = new List<Vector2>(); var U2 = new List<Vector2>(); var Cl = new List<Color>(); var T = new List<Vector4>();
            var S = new List<int[]>(); var merged = new List<int>();
            bool hasN = true, hasU = true, hasU2 = true, hasC = true, hasT = true;
            foreach (var ci in combine)
            {
                Mesh m = ci.mesh; if (m == null) continue;
                int off = V.Count; Matrix4x4 mx = useMatrices ? ci.transform : Matrix4x4.identity;
                Matrix4x4 nm = mx.inverse.transpose;
                foreach (var p in m.v) V.Add(mx.MultiplyPoint3x4(p));
                hasN &= m.n.Length == m.v.Length; hasU &= m.uv1.Length == m.v.Length; hasU2 &= m.uv_2.Length == m.v.Length;
                hasC &= m.col.Length == m.v.Length; hasT &= m.tan.Length == m.v.Length;
                foreach (var q in m.n) N.Add(nm.MultiplyVector(q).normalized);
                U.AddRange(m.uv1); U2.AddRange(m.uv_2); Cl.AddRange(m.col);
                foreach (var t in m.tan) { Vector3 d = mx.MultiplyVector(t).normalized; T.Add(new Vector4(d.x, d.y, d.z, t.w)); }
                int[] tris = ci.subMeshIndex < m.subs.Count ? m.subs[ci.subMeshIndex] : new int[0];
                tris = Array.ConvertAll(tris, i => i + off);
                if (mergeSubMeshes) merged.AddRange(tris); else S.Add(tris);
            }
            Clear();
            v = V.ToArray(); n = hasN ? N.ToArray() : new Vector3[0]; uv1 = hasU ? U.ToArray() : new Vector2[0];
            uv_2 = hasU2 ? U2.ToArray() : new Vector2[0]; col = hasC ? Cl.ToArray() : new Color[0]; tan = hasT ? T.ToArray() : new Vector4[0];
            subs = mergeSubMeshes ? new List<int[]> { merged.ToArray() } : (S.Count > 0 ? S : new List<int[]> { new int[0] });
            RecalculateBounds();
        }
    }

    public class MeshFilter : Component
    {
        Mesh shared; bool instanced;
        public Mesh sharedMesh { get { return shared; } set { shared = value; instanced = false; } }
        public Mesh mesh
        {
            get
            {
                if (!instanced || shared == null) { shared = shared != null ? shared.Copy(" Instance") : new Mesh(); instanced = true; }
                return shared;
            }
            set { shared = value; instanced = true; }
        }
    }
}
