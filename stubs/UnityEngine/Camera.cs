// Stand-in for UnityEngine's Camera and Screen (the engine is not rebuilt): projection maths between world, viewport and screen, nothing drawn.
using System;
using System.Linq;

namespace UnityEngine
{
    /// <summary>The stand-in device's screen: the host sets its size with SetResolution.</summary>
    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        /// <summary>0 when the host has not said, as the engine reports an unknown density.</summary>
        public static float dpi { get; set; }
        public static int sleepTimeout { get; set; }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
        }
    }

    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public Color backgroundColor { get; set; } = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public int cullingMask { get; set; } = -1;
        public float depth { get; set; }
        /// <summary>The normalized part of the screen this camera draws to.</summary>
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

        public Rect pixelRect { get { return new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height); } }
        public int pixelWidth { get { return (int)pixelRect.width; } }
        public int pixelHeight { get { return (int)pixelRect.height; } }
        public float aspect { get { return pixelHeight == 0 ? 1f : (float)pixelWidth / pixelHeight; } }

        /// <summary>The enabled cameras in active objects, deepest last as the engine draws them.</summary>
        public static Camera[] allCameras { get { return FindObjectsOfType<Camera>().Where(c => c.enabled).OrderBy(c => c.depth).ToArray(); } }
        public static int allCamerasCount { get { return allCameras.Length; } }
        /// <summary>The first enabled camera tagged "MainCamera", or null.</summary>
        public static Camera main { get { return allCameras.FirstOrDefault(c => c.tag == "MainCamera"); } }

        // Half the view's height and width at distance 1 (perspective) or in world units (orthographic).
        Vector2 HalfExtents()
        {
            float h = orthographic ? orthographicSize : (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector2(h * aspect, h);
        }

        /// <summary>x, y in 0..1 across the view, z the distance in front of the camera along its forward axis.</summary>
        Vector3 WorldToViewportPoint(Vector3 position)
        {
            var d = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            var half = HalfExtents();
            float s = orthographic ? 1f : d.z;
            if (s == 0f) s = 1e-6f;
            return new Vector3(0.5f + d.x / (s * half.x) * 0.5f, 0.5f + d.y / (s * half.y) * 0.5f, d.z);
        }
        Vector3 ViewportToWorldPoint(Vector3 p)
        {
            var half = HalfExtents();
            float s = orthographic ? 1f : p.z;
            var d = new Vector3((p.x - 0.5f) * 2f * half.x * s, (p.y - 0.5f) * 2f * half.y * s, p.z);
            return transform.position + transform.rotation * d;
        }

        Vector3 ViewportToScreenPoint(Vector3 p) { var r = pixelRect; return new Vector3(r.x + p.x * r.width, r.y + p.y * r.height, p.z); }
        Vector3 ScreenToViewportPoint(Vector3 p)
        {
            var r = pixelRect;
            return new Vector3(r.width == 0f ? 0f : (p.x - r.x) / r.width, r.height == 0f ? 0f : (p.y - r.y) / r.height, p.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 position) { return ViewportToScreenPoint(WorldToViewportPoint(position)); }
        public Vector3 ScreenToWorldPoint(Vector3 position) { return ViewportToWorldPoint(ScreenToViewportPoint(position)); }

        /// <summary>A ray from the near plane through the viewport point.</summary>
        Ray ViewportPointToRay(Vector3 p)
        {
            var origin = ViewportToWorldPoint(new Vector3(p.x, p.y, nearClipPlane));
            return new Ray(origin, orthographic ? transform.forward : origin - transform.position);
        }
        public Ray ScreenPointToRay(Vector3 position) { return ViewportPointToRay(ScreenToViewportPoint(position)); }
    }
}
