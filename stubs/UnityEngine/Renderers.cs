// Stand-in for UnityEngine's Renderer family (Mesh/Skinned/Sprite/Line/Trail renderers): keeps materials and settings, draws nothing.
using System;
namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] shared = new Material[0];
        bool instanced;
        public bool enabled { get; set; } = true;
        public bool castShadows { get; set; } = true;
        public bool receiveShadows { get; set; } = true;
        public bool isVisible => enabled && gameObject.activeInHierarchy;
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public int lightmapIndex { get; set; } = -1;
        public Material sharedMaterial
        {
            get { return shared.Length > 0 ? shared[0] : null; }
            set { if (shared.Length == 0) shared = new Material[1]; shared[0] = value; instanced = false; }
        }
        public Material[] sharedMaterials { get { return (Material[])shared.Clone(); } set { shared = value != null ? (Material[])value.Clone() : new Material[0]; instanced = false; } }
        void Instance()
        {
            if (instanced) return;
            if (shared.Length == 0) shared = new Material[] { new Material((Shader)null) };
            for (int i = 0; i < shared.Length; i++)
                if (shared[i] != null) { var m = new Material(shared[i]); m.name = shared[i].name + " (Instance)"; shared[i] = m; }
            instanced = true;
        }
        public Material material
        {
            get { Instance(); return shared[0]; }
            set { sharedMaterial = value; instanced = true; }
        }
        public Material[] materials { get { Instance(); return (Material[])shared.Clone(); } set { sharedMaterials = value; instanced = true; } }
        internal virtual Mesh BoundsMesh { get { var f = GetComponent<MeshFilter>(); return f != null ? f.sharedMesh : null; } }
        public Bounds bounds
        {
            get
            {
                Mesh m = BoundsMesh; Matrix4x4 w = transform.localToWorldMatrix;
                if (m == null) return new Bounds(transform.position, Vector3.zero);
                Bounds lb = m.bounds; var b = new Bounds(w.MultiplyPoint3x4(lb.center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                    b.Encapsulate(w.MultiplyPoint3x4(lb.center + Vector3.Scale(lb.extents, new Vector3((i & 1) != 0 ? 1 : -1, (i & 2) != 0 ? 1 : -1, (i & 4) != 0 ? 1 : -1))));
                return b;
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        public Transform[] bones { get; set; } = new Transform[0];
        public Transform rootBone { get; set; }
        public bool updateWhenOffscreen { get; set; }
        internal override Mesh BoundsMesh => sharedMesh;
        public void BakeMesh(Mesh mesh) { if (mesh != null && sharedMesh != null) mesh.CopyFrom(sharedMesh); }
    }

    public class SpriteRenderer : Renderer
    {
        public Color color { get; set; } = Color.white;
    }

    public class LineRenderer : Renderer
    {
        public Color startColor { get; private set; } = Color.white;
        public Color endColor { get; private set; } = Color.white;
        public float startWidth { get; private set; } = 1f;
        public float endWidth { get; private set; } = 1f;
        public bool useWorldSpace { get; set; } = true;
        public Vector3[] positions { get; private set; } = new Vector3[2];
        public void SetColors(Color start, Color end) { startColor = start; endColor = end; }
        public void SetWidth(float start, float end) { startWidth = start; endWidth = end; }
        public void SetVertexCount(int count) { var p = positions; Array.Resize(ref p, Math.Max(0, count)); positions = p; }
        public void SetPosition(int index, Vector3 position) { positions[index] = position; }
    }

    public class TrailRenderer : Renderer
    {
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public float time { get; set; } = 5f;
        public bool autodestruct { get; set; }
    }
}
