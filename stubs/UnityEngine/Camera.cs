// Stand-in for UnityEngine's Camera: keeps its settings and projects points between world, viewport and screen.
using System;
using System.Collections.Generic;
namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2 }
    [Flags] public enum DepthTextureMode { None = 0, Depth = 1 }

    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float depth { get; set; }
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.192f, 0.302f, 0.475f, 0.02f);
        public int cullingMask { get; set; } = -1;
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
        public RenderTexture targetTexture { get; set; }
        public DepthTextureMode depthTextureMode { get; set; }
        public bool hdr { get; set; }
        float? _aspect;
        public float aspect { get { return _aspect ?? (pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f); } set { _aspect = value; } }
        float TargetW => targetTexture != null ? targetTexture.width : Screen.width;
        float TargetH => targetTexture != null ? targetTexture.height : Screen.height;
        public Rect pixelRect
        {
            get { Rect r = rect; return new Rect(r.x * TargetW, r.y * TargetH, r.width * TargetW, r.height * TargetH); }
            set { rect = new Rect(value.x / TargetW, value.y / TargetH, value.width / TargetW, value.height / TargetH); }
        }
        public int pixelWidth => (int)pixelRect.width;
        public int pixelHeight => (int)pixelRect.height;

        static List<Camera> Enabled()
        {
            var l = new List<Camera>();
            foreach (var c in Object.FindObjectsOfType<Camera>())
                if (c != null && c.enabled && c.gameObject.activeInHierarchy) l.Add(c);
            return l;
        }
        public static Camera main { get { foreach (var c in Enabled()) if (c.gameObject.tag == "MainCamera") return c; return null; } }

        /// <summary>
        /// Render and RenderWithShader have empty bodies and draw nothing, unlike Unity, and
        /// SetReplacementShader only stores the shader and ignores the tag.
        /// </summary>
        public void Render() { }
        public void RenderWithShader(Shader shader, string replacementTag) { }
        public Shader replacementShader { get; private set; }
        public void SetReplacementShader(Shader shader, string replacementTag) { replacementShader = shader; }
        public void CopyFrom(Camera other)
        {
            if (other == null) return;
            fieldOfView = other.fieldOfView; orthographic = other.orthographic; orthographicSize = other.orthographicSize;
            nearClipPlane = other.nearClipPlane; farClipPlane = other.farClipPlane; depth = other.depth; clearFlags = other.clearFlags;
            backgroundColor = other.backgroundColor; cullingMask = other.cullingMask; rect = other.rect; targetTexture = other.targetTexture;
            depthTextureMode = other.depthTextureMode; hdr = other.hdr; _aspect = other._aspect;
            transform.position = other.transform.position; transform.rotation = other.transform.rotation;
            gameObject.layer = other.gameObject.layer;
        }

        // Camera space: x right, y up, z forward (distance in front of the camera).
        Vector3 ToCam(Vector3 w) => Quaternion.Inverse(transform.rotation) * (w - transform.position);
        Vector3 FromCam(Vector3 c) => transform.rotation * c + transform.position;
        void HalfExtents(float z, out float hw, out float hh)
        {
            hh = orthographic ? orthographicSize : z * (float)Math.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f);
            hw = hh * aspect;
        }
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 c = ToCam(position); float hw, hh;
            HalfExtents(orthographic ? 1f : c.z, out hw, out hh);
            if (hw == 0f || hh == 0f) return new Vector3(0.5f, 0.5f, c.z);
            return new Vector3(0.5f + 0.5f * c.x / hw, 0.5f + 0.5f * c.y / hh, c.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float hw, hh; HalfExtents(position.z, out hw, out hh);
            return FromCam(new Vector3((position.x - 0.5f) * 2f * hw, (position.y - 0.5f) * 2f * hh, position.z));
        }
        public Vector3 ViewportToScreenPoint(Vector3 p) { Rect r = pixelRect; return new Vector3(r.x + p.x * r.width, r.y + p.y * r.height, p.z); }
        public Vector3 ScreenToViewportPoint(Vector3 p)
        {
            Rect r = pixelRect;
            return new Vector3(r.width != 0 ? (p.x - r.x) / r.width : 0f, r.height != 0 ? (p.y - r.y) / r.height : 0f, p.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 position) => ViewportToScreenPoint(WorldToViewportPoint(position));
        public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));
        public Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 near = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            Vector3 dir = orthographic ? transform.rotation * Vector3.forward : near - transform.position;
            return new Ray(near, dir);
        }
        public Ray ScreenPointToRay(Vector3 position) => ViewportPointToRay(ScreenToViewportPoint(position));
    }
}
