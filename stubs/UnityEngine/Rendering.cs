// Stand-in for UnityEngine's renderers, Material, Shader, Texture, Light and RenderSettings (the engine is not rebuilt): their state is kept, nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum FogMode { Linear = 1, Exponential = 2, ExponentialSquared = 3 }
    public enum LightType { Spot = 0, Directional = 1, Point = 2, Area = 3 }
    public enum TextAlignment { Left = 0, Center = 1, Right = 2 }

    public class Shader : Object
    {
        static readonly Dictionary<string, int> Ids = new Dictionary<string, int>();
        static readonly Dictionary<string, Shader> Shaders = new Dictionary<string, Shader>();

        /// <summary>The shader of that name; shader programs are not part of the stand-in, so each name stands for one.</summary>
        public static Shader Find(string name)
        {
            // An unknown name never gives null here, because a new Shader is made and kept for it,
            // unlike Unity, whose Find returns null when no shader of that name exists.
            lock (Shaders)
            {
                if (!Shaders.TryGetValue(name, out var s)) Shaders[name] = s = new Shader { name = name };
                return s;
            }
        }

        /// <summary>A number for a property name, the same for the whole run.</summary>
        public static int PropertyToID(string name)
        {
            lock (Ids)
            {
                if (!Ids.TryGetValue(name, out var id)) Ids[name] = id = Ids.Count + 1;
                return id;
            }
        }
    }

    /// <summary>Property values by id in dictionaries; a property "exists" once it has a value.</summary>
    public class Material : Object
    {
        Dictionary<int, Color> _colors = new Dictionary<int, Color>();
        Dictionary<int, Vector4> _vectors = new Dictionary<int, Vector4>();
        Dictionary<int, float> _floats = new Dictionary<int, float>();
        Dictionary<int, Texture> _textures = new Dictionary<int, Texture>();
        HashSet<string> _keywords = new HashSet<string>();

        public Material(Shader shader) { this.shader = shader; name = ""; }
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            _colors = new Dictionary<int, Color>(source._colors);
            _vectors = new Dictionary<int, Vector4>(source._vectors);
            _floats = new Dictionary<int, float>(source._floats);
            _textures = new Dictionary<int, Texture>(source._textures);
            _keywords = new HashSet<string>(source._keywords);
        }

        public Shader shader { get; set; }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public string[] shaderKeywords { get { return _keywords.ToArray(); } set { _keywords = new HashSet<string>(value ?? new string[0]); } }

        static int Id(string name) { return Shader.PropertyToID(name); }
        public bool HasProperty(string name) { return HasProperty(Id(name)); }
        public bool HasProperty(int id) { return _colors.ContainsKey(id) || _vectors.ContainsKey(id) || _floats.ContainsKey(id) || _textures.ContainsKey(id); }

        // Colours and vectors share their storage, as a shader's vector property holds either.
        public void SetColor(string name, Color value) { SetColor(Id(name), value); }
        public void SetColor(int id, Color value) { _colors[id] = value; _vectors.Remove(id); }
        public Color GetColor(string name) { return GetColor(Id(name)); }
        public Color GetColor(int id) { return _colors.TryGetValue(id, out var c) ? c : _vectors.TryGetValue(id, out var v) ? (Color)v : default(Color); }
        public void SetVector(string name, Vector4 value) { SetVector(Id(name), value); }
        public void SetVector(int id, Vector4 value) { _vectors[id] = value; _colors.Remove(id); }
        public Vector4 GetVector(string name) { return GetVector(Id(name)); }
        public Vector4 GetVector(int id) { return _vectors.TryGetValue(id, out var v) ? v : _colors.TryGetValue(id, out var c) ? (Vector4)c : default(Vector4); }
        public void SetFloat(string name, float value) { SetFloat(Id(name), value); }
        public void SetFloat(int id, float value) { _floats[id] = value; }
        public float GetFloat(string name) { return GetFloat(Id(name)); }
        public float GetFloat(int id) { return _floats.TryGetValue(id, out var f) ? f : 0f; }
        public void SetTexture(string name, Texture value) { SetTexture(Id(name), value); }
        public void SetTexture(int id, Texture value) { _textures[id] = value; }
        public Texture GetTexture(string name) { return GetTexture(Id(name)); }
        public Texture GetTexture(int id) { return _textures.TryGetValue(id, out var t) ? t : null; }

        public void EnableKeyword(string keyword) { _keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { _keywords.Remove(keyword); }
        public bool IsKeywordEnabled(string keyword) { return _keywords.Contains(keyword); }
    }

    public enum TextureWrapMode { Repeat = 0, Clamp = 1 }
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    /// <summary>Size only: pixels are not kept, nothing is drawn.</summary>
    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; name = ""; }
    }

    public class Renderer : Component
    {
        Material[] _shared = new Material[0];
        bool _instanced;

        public bool enabled { get; set; } = true;
        /// <summary>
        /// Only enabled and activeInHierarchy are checked here, unlike Unity, where isVisible is
        /// true only when some camera actually renders this renderer.
        /// </summary>
        public bool isVisible { get { return enabled && gameObject.activeInHierarchy; } }
        public int sortingOrder { get; set; }

        public Material[] sharedMaterials { get { return (Material[])_shared.Clone(); } set { _shared = (Material[])(value ?? new Material[0]).Clone(); _instanced = false; } }
        public Material sharedMaterial
        {
            get { return _shared.Length > 0 ? _shared[0] : null; }
            set { if (_shared.Length == 0) _shared = new Material[1]; _shared[0] = value; _instanced = false; }
        }
        /// <summary>This renderer's own copies: the shared materials are copied once, on first use.</summary>
        public Material[] materials
        {
            get
            {
                if (!_instanced)
                {
                    _shared = _shared.Select(m => m == null ? null : new Material(m) { name = m.name + " (Instance)" }).ToArray();
                    _instanced = true;
                }
                return (Material[])_shared.Clone();
            }
            set { sharedMaterials = value; _instanced = true; }
        }
        public Material material
        {
            get { var m = materials; return m.Length > 0 ? m[0] : null; }
            set { sharedMaterial = value; _instanced = true; }
        }

        /// <summary>The world box: the local box's corners through this object's transform.</summary>
        public Bounds bounds
        {
            get
            {
                var local = LocalBox;
                var t = BoundsTransform;
                var b = new Bounds(t.TransformPoint(local.min), Vector3.zero);
                for (int i = 1; i < 8; i++)
                {
                    Vector3 lo = local.min, hi = local.max;
                    b.Encapsulate(t.TransformPoint(new Vector3((i & 1) != 0 ? hi.x : lo.x, (i & 2) != 0 ? hi.y : lo.y, (i & 4) != 0 ? hi.z : lo.z)));
                }
                return b;
            }
        }
        /// <summary>
        /// A plain Renderer, and so MeshRenderer, LineRenderer and TrailRenderer, keeps this empty
        /// box, so bounds is a zero-size box at the transform's position, unlike Unity, where it
        /// covers the drawn geometry.
        /// </summary>
        internal virtual Bounds LocalBox { get { return default(Bounds); } }
        internal virtual Transform BoundsTransform { get { return transform; } }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Transform[] bones { get; set; } = new Transform[0];
        public Transform rootBone { get; set; }
        public Bounds localBounds { get; set; }
        public bool updateWhenOffscreen { get; set; }
        internal override Bounds LocalBox { get { return localBounds; } }
        internal override Transform BoundsTransform { get { return rootBone ?? transform; } }
    }

    public class LineRenderer : Renderer { }
    public class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
    }

    public class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
        public float spotAngle { get; set; } = 30f;
        public int cullingMask { get; set; } = -1;
    }

    public static class RenderSettings
    {
        public static bool fog { get; set; }
        public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f);
        public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
        public static float fogDensity { get; set; } = 0.01f;
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; } = 300f;
        public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f);
        public static float ambientIntensity { get; set; } = 1f;
        public static Material skybox { get; set; }
    }

    /// <summary>Meshes are not drawn, so there is nothing to merge.</summary>
    public static class StaticBatchingUtility
    {
        public static void Combine(GameObject staticBatchRoot) { }
    }
}
