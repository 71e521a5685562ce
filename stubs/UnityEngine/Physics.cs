// Stand-in for UnityEngine's Ray, RaycastHit, Physics, Collider, BoxCollider and LayerMask (the engine is not rebuilt): ray casts against the scene's box colliders.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct Ray
    {
        Vector3 _direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; _direction = direction.normalized; }

        public Vector3 origin { get; set; }
        public Vector3 direction { get { return _direction; } set { _direction = value.normalized; } }
        public Vector3 GetPoint(float distance) { return origin + _direction * distance; }
        public override string ToString() { return "Origin: " + origin + ", Dir: " + _direction; }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; internal set; }
        public Transform transform { get { return collider == null ? null : collider.transform; } }
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        /// <summary>Every hit of the ray on an enabled collider of an active object in the mask, in no particular order.</summary>
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = new List<RaycastHit>();
            foreach (var c in Object.FindObjectsOfType<Collider>())
                if (c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0 && c.Hit(ray, out var hit) && hit.distance <= maxDistance)
                    hits.Add(hit);
            return hits.ToArray();
        }
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return RaycastAll(new Ray(origin, direction), maxDistance, layerMask);
        }
    }

    public abstract class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public abstract Bounds bounds { get; }
        internal abstract bool Hit(Ray ray, out RaycastHit hit);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        /// <summary>The world-space box around the collider's eight corners.</summary>
        public override Bounds bounds
        {
            get
            {
                var local = new Bounds(center, size);
                var b = new Bounds(transform.TransformPoint(local.min), Vector3.zero);
                for (int i = 1; i < 8; i++)
                {
                    Vector3 lo = local.min, hi = local.max;
                    b.Encapsulate(transform.TransformPoint(new Vector3((i & 1) != 0 ? hi.x : lo.x, (i & 2) != 0 ? hi.y : lo.y, (i & 4) != 0 ? hi.z : lo.z)));
                }
                return b;
            }
        }

        // Slab test in the collider's own space (so rotation and scale count); a ray starting inside does not hit.
        internal override bool Hit(Ray ray, out RaycastHit hit)
        {
            hit = default(RaycastHit);
            var o = transform.InverseTransformPoint(ray.origin);
            var d = transform.InverseTransformPoint(ray.origin + ray.direction) - o;
            Vector3 lo = center - size * 0.5f, hi = center + size * 0.5f;
            float enter = 0f, exit = float.PositiveInfinity;
            int axis = -1;
            for (int i = 0; i < 3; i++)
            {
                float oi = i == 0 ? o.x : i == 1 ? o.y : o.z, di = i == 0 ? d.x : i == 1 ? d.y : d.z;
                float l = i == 0 ? lo.x : i == 1 ? lo.y : lo.z, h = i == 0 ? hi.x : i == 1 ? hi.y : hi.z;
                if (Math.Abs(di) < 1e-12f) { if (oi < l || oi > h) return false; continue; }
                float t0 = (l - oi) / di, t1 = (h - oi) / di;
                if (t0 > t1) { var t = t0; t0 = t1; t1 = t; }
                if (t0 > enter) { enter = t0; axis = i; }
                exit = Math.Min(exit, t1);
                if (enter > exit) return false;
            }
            if (axis < 0) return false;
            var local = o + d * enter;
            var n = Vector3.zero;
            float sign = (axis == 0 ? d.x : axis == 1 ? d.y : d.z) > 0f ? -1f : 1f;
            if (axis == 0) n.x = sign; else if (axis == 1) n.y = sign; else n.z = sign;
            var point = transform.TransformPoint(local);
            hit = new RaycastHit { point = point, normal = transform.TransformDirection(n), distance = Vector3.Distance(ray.origin, point), collider = this };
            return true;
        }
    }

    /// <summary>A set of layers as bits. Layer names: the engine's built-in ones, and project layers numbered from 8 as they are first named.</summary>
    public struct LayerMask
    {
        static readonly List<string> Names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null };

        public int value { get; set; }

        public static implicit operator int(LayerMask mask) { return mask.value; }
        public static implicit operator LayerMask(int value) { return new LayerMask { value = value }; }

        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            lock (Names)
            {
                int i = Names.IndexOf(layerName);
                if (i >= 0 || Names.Count == 32) return i;
                Names.Add(layerName);
                return Names.Count - 1;
            }
        }
        public static string LayerToName(int layer) { lock (Names) return layer >= 0 && layer < Names.Count ? Names[layer] ?? "" : ""; }
        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (var n in layerNames) { int l = NameToLayer(n); if (l >= 0) mask |= 1 << l; }
            return mask;
        }
    }
}
