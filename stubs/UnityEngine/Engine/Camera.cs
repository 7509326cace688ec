// Stand-in for UnityEngine.Camera and GeometryUtility: cameras are tracked components with a real
// perspective/orthographic projection for the points the code maps; Render draws nothing.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

    public enum RenderingPath { UsePlayerSettings = -1, VertexLit = 0, Forward = 1, DeferredLighting = 2, DeferredShading = 3 }

    public sealed class Camera : Behaviour
    {
        private readonly List<KeyValuePair<CameraEvent, CommandBuffer>> commandBuffers = new List<KeyValuePair<CameraEvent, CommandBuffer>>();
        private float? m_Aspect;

        public float fieldOfView { get; set; } = 60f;
        /// <summary>
        /// Fixed at Unity's default values and not settable here, unlike Unity, where both clip
        /// planes are public properties.
        /// </summary>
        private readonly float nearClipPlane = 0.3f;
        private readonly float farClipPlane = 1000f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
        public RenderingPath renderingPath { get; set; } = RenderingPath.UsePlayerSettings;
        public RenderTexture targetTexture { get; set; }
        public bool allowHDR { get; set; } = true;
        public bool allowMSAA { get; set; } = true;
        public bool useOcclusionCulling { get; set; } = true;
        public bool useJitteredProjectionMatrixForTransparentRendering { get; set; } = true;

        private int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        private int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;

        // follows the target size unless set
        public float aspect
        {
            get => m_Aspect ?? (pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f);
            set => m_Aspect = value;
        }

        // the first enabled camera tagged "MainCamera"
        public static Camera main
        {
            get
            {
                foreach (Camera c in allCameras)
                    if (c.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        public static Camera[] allCameras
        {
            get
            {
                var list = new List<Camera>();
                foreach (Camera c in FindObjectsOfType<Camera>())
                    if (c.isActiveAndEnabled) list.Add(c);
                list.Sort((a, b) => a.depth.CompareTo(b.depth));
                return list.ToArray();
            }
        }

        public static int allCamerasCount => allCameras.Length;

        public void Render() { }

        /// <summary>
        /// Buffers are only stored and never run, unlike Unity, which executes them at the given
        /// camera event.
        /// </summary>
        public void AddCommandBuffer(CameraEvent evt, CommandBuffer buffer)
        {
            commandBuffers.Add(new KeyValuePair<CameraEvent, CommandBuffer>(evt, buffer));
        }

        // camera space: +z looks forward, scale of the transform is ignored (as Unity's view matrix does)
        private Vector3 ToCameraSpace(Vector3 world) => Quaternion.Inverse(transform.rotation) * (world - transform.position);

        private float HalfHeightAt(float z) => orthographic ? orthographicSize : z * (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 c = ToCameraSpace(position);
            float hh = HalfHeightAt(c.z);
            if (hh == 0f) return new Vector3(0.5f, 0.5f, c.z);
            return new Vector3(0.5f + c.x / (hh * aspect) * 0.5f, 0.5f + c.y / hh * 0.5f, c.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }

        internal Plane[] FrustumPlanes()
        {
            Quaternion r = transform.rotation;
            Vector3 pos = transform.position;
            Vector3 fwd = r * Vector3.forward, right = r * Vector3.right, up = r * Vector3.up;
            float hh = HalfHeightAt(1f), hw = hh * aspect;
            var planes = new Plane[6];
            if (orthographic)
            {
                planes[0] = new Plane(right, pos - right * hw);
                planes[1] = new Plane(-right, pos + right * hw);
                planes[2] = new Plane(up, pos - up * hh);
                planes[3] = new Plane(-up, pos + up * hh);
            }
            else
            {
                planes[0] = new Plane(Vector3.Cross(up, fwd - right * hw), pos);
                planes[1] = new Plane(Vector3.Cross(fwd + right * hw, up), pos);
                planes[2] = new Plane(Vector3.Cross(fwd - up * hh, right), pos);
                planes[3] = new Plane(Vector3.Cross(right, fwd + up * hh), pos);
            }
            planes[4] = new Plane(fwd, pos + fwd * nearClipPlane);
            planes[5] = new Plane(-fwd, pos + fwd * farClipPlane);
            return planes;
        }
    }

    public static class GeometryUtility
    {
        // planes face inwards: left, right, bottom, top, near, far
        public static Plane[] CalculateFrustumPlanes(Camera camera) => camera.FrustumPlanes();

        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            Vector3 c = bounds.center, e = bounds.extents;
            foreach (Plane p in planes)
            {
                Vector3 n = p.normal;
                float reach = Math.Abs(n.x) * e.x + Math.Abs(n.y) * e.y + Math.Abs(n.z) * e.z;
                if (p.GetDistanceToPoint(c) + reach < 0f) return false;
            }
            return true;
        }
    }
}
