// Stand-in for UnityEngine's Physics, RaycastHit, LayerMask, colliders and CharacterController: ray queries against collider shapes.
using System;
using System.Collections.Generic;
namespace UnityEngine
{
    public struct RaycastHit
    {
        internal Collider c;
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider => c;
        public Transform transform => c != null ? c.transform : null;
    }

    public struct LayerMask
    {
        static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null,
            null, "Selection", "FX", null, "skyDome", "SunAndMoon", "OffScreenPt" };
        /// <summary>
        /// Names are looked up in this fixed list, unlike Unity, which reads the project's layer
        /// settings; an empty or unknown name gives -1 in both.
        /// </summary>
        public static int NameToLayer(string name) => string.IsNullOrEmpty(name) ? -1 : Array.IndexOf(names, name);
    }

    /// <summary>
    /// Only Below is defined here; Unity also has None, Sides and Above.
    /// </summary>
    [Flags] public enum CollisionFlags { Below = 4 }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        // Local-space box (center, size) the ray test uses; spheres override Hit.
        internal virtual Bounds LocalBox => new Bounds(Vector3.zero, Vector3.zero);
        internal virtual bool Hit(Ray ray, out RaycastHit hit)
        {
            hit = default(RaycastHit);
            Matrix4x4 w2l = transform.worldToLocalMatrix, l2w = transform.localToWorldMatrix;
            Vector3 lo = w2l.MultiplyPoint3x4(ray.origin), ld = w2l.MultiplyVector(ray.direction);
            if (ld.sqrMagnitude < 1e-20f || LocalBox.size == Vector3.zero) return false;   // a shape of no size is hit by nothing
            var lray = new Ray(lo, ld); float d;
            if (!LocalBox.IntersectRay(lray, out d)) return false;
            Vector3 lp = lray.GetPoint(d), wp = l2w.MultiplyPoint3x4(lp);
            Vector3 rel = lp - LocalBox.center, ext = LocalBox.extents, n = Vector3.zero; float best = -1f;
            for (int i = 0; i < 3; i++) { float f = ext[i] > 0f ? Math.Abs(rel[i]) / ext[i] : 1f; if (f > best) { best = f; n = Vector3.zero; n[i] = Math.Sign(rel[i]); } }
            hit = new RaycastHit { c = this, point = wp, distance = Vector3.Distance(ray.origin, wp), normal = l2w.MultiplyVector(n).normalized };
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override Bounds LocalBox => new Bounds(center, size);
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        internal override Bounds LocalBox => new Bounds(center, Vector3.one * radius * 2f);
        internal override bool Hit(Ray ray, out RaycastHit hit)
        {
            hit = default(RaycastHit);
            Vector3 s = transform.lossyScale;
            float r = radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
            Vector3 c = transform.localToWorldMatrix.MultiplyPoint3x4(center), oc = ray.origin - c;
            float b = Vector3.Dot(oc, ray.direction), q = oc.sqrMagnitude - r * r, disc = b * b - q;
            if (disc < 0f) return false;
            float sq = (float)Math.Sqrt(disc), t = -b - sq;
            // A ray that starts inside the sphere is reported as a hit at distance 0, while
            // Unity's raycasts do not detect colliders that contain the ray's origin.
            if (t < 0f) t = q <= 0f ? 0f : -b + sq;
            if (t < 0f) return false;
            Vector3 p = ray.GetPoint(t);
            hit = new RaycastHit { c = this, point = p, distance = t, normal = (p - c).normalized };
            return true;
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;
        /// <summary>
        /// The capsule is tested here as its bounding box (its radius-wide sides and full height),
        /// not as a capsule shape as in Unity.
        /// </summary>
        internal override Bounds LocalBox { get { Vector3 s = Vector3.one * radius * 2f; s[direction] = Math.Max(height, radius * 2f); return new Bounds(center, s); } }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        public Mesh mesh { get { return sharedMesh; } set { sharedMesh = value; } }
        /// <summary>
        /// The ray is tested against the mesh's bounding box here, not its triangles as in Unity.
        /// </summary>
        internal override Bounds LocalBox => sharedMesh != null ? sharedMesh.bounds : base.LocalBox;
    }

    public class CharacterController : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public Vector3 velocity { get; private set; }
        internal override Bounds LocalBox => new Bounds(center, new Vector3(radius * 2f, Math.Max(height, radius * 2f), radius * 2f));
        /// <summary>
        /// Moves the transform by the full motion with no collision checks and always reports
        /// Below, whereas Unity's Move stops at colliders and returns the sides actually touched.
        /// Velocity here is motion divided by deltaTime, e.g. (0, 0, 1) over 0.02 s gives (0, 0,
        /// 50).
        /// </summary>
        public CollisionFlags Move(Vector3 motion)
        {
            transform.position += motion;
            float dt = Time.deltaTime; velocity = dt > 0f ? motion / dt : Vector3.zero;
            return CollisionFlags.Below;
        }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~4;

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = new List<RaycastHit>();
            foreach (var c in Object.FindObjectsOfType<Collider>())
            {
                if (c == null || !c.enabled || !c.gameObject.activeInHierarchy || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                RaycastHit h;
                if (c.Hit(ray, out h) && h.distance <= maxDistance) hits.Add(h);
            }
            // Results here are sorted nearest first, while Unity leaves the order of RaycastAll
            // results undefined.
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits.ToArray();
        }
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            var all = RaycastAll(ray, maxDistance, layerMask);
            hitInfo = all.Length > 0 ? all[0] : default(RaycastHit);
            return all.Length > 0;
        }
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
            => Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);
    }
}
