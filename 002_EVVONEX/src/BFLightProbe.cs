/*
 * Computes per-object lighting on the CPU as nine spherical harmonic coefficients per colour
 * channel and writes them into the renderer's material. When fast lighting is on, OnEnable runs
 * Initialize, which picks a material, switches it to the runtime shader and can add probes to
 * child renderers. The material is either a per-renderer copy or a reference-counted shared entry.
 * Each LateUpdate, UpdateLighting clears the coefficients, adds ambient light and each matching
 * point or directional BFLight, then UpdateMaterial packs them into seven vector properties. A
 * per-material updated flag, cleared in Update and set in UpdateMaterial, lets only the first
 * probe sharing a material write it each frame.
 */
using System.Collections.Generic;
using UnityEngine;
 
public class BFLightProbe : MonoBehaviour
{
	private const float k2SqrtPI = 3.5449078f;
	private const float kInv2SqrtPI = 0.2820948f;
	private const float kSqrt3Div2SqrtPI = 0.48860252f;
	private const float kSqrt15Div2SqrtPI = 1.0925485f;
	private const float k3Sqrt5Div4SqrtPI = 0.9461747f;
	private const float kSqrt15Div4SqrtPI = 0.54627424f;
	private const float kOneThird = 0.33333334f;
	private const float kNormalization = 2.956793f;
	private const float kSqrtPI = 1.7724539f;
	private const float kSqrt3Div3SqrtPI = 0.325735f;// sqrt(3 / pi) / 3
	private const float kSqrt15Div8SqrtPI = 0.27313712f;// sqrt(15 / pi) / 8
	private const float kSqrt5Div16SqrtPI = 0.07884789f;// sqrt(5 / pi) / 16
	private const float k3Sqrt5Div16SqrtPI = 0.23654367f;// 3 * sqrt(5 / pi) / 16
	private const float kHalfSqrt8Div15SqrtPI = 0.13656856f;
	/// <summary>
	/// Contributions whose scaled intensity lies strictly between -0.05 and 0.05 are dropped; a
	/// point light of intensity 1 at the edge of its range is attenuated to about 0.038 and so adds
	/// nothing.
	/// </summary>
	private const float kIntensityThreshold = 0.05f;
 
	/// <summary>
	/// Scratch buffers shared by every probe and overwritten on each use, so packing and basis
	/// evaluation allocate no arrays per call.
	/// </summary>
	private static Vector4[] _tmpVectors = new Vector4[3];
	private static float[] _tmpFloats = new float[9];
	/// <summary>
	/// Maps each shared material to one entry, so probes on renderers with the same material share
	/// its reference count and updated flag.
	/// </summary>
	private static Dictionary<Material, MaterialInfo> _sharedMaterials = new Dictionary<Material, MaterialInfo>();
 
	private class MaterialInfo
	{
		/// <summary>
		/// Number of probes using a shared entry; when OnDisable drops it to zero the original
		/// shader is restored and the entry is removed.
		/// </summary>
		public int refCount;
	 	/// <summary>
	 	/// Set by UpdateMaterial and cleared in Update, so within a frame probes sharing this
	 	/// material skip their calculation once the first probe has written it.
	 	/// </summary>
	 	public bool updated;
	 	public Material material;
	 	/// <summary>
	 	/// Set only on the instantiated path; OnDisable treats a null value as a shared,
	 	/// reference-counted entry.
	 	/// </summary>
	 	public Material originalMaterial;
	 	public Shader originalShader;
	}
	
	public bool FindChildRenderers;       // whether to find child renderers
	public bool InstantiateMaterial;      // whether to instantiate materials at runtime
	public Shader RuntimeShader;          // runtime shader to use
	// name of the bone to attach to, empty to attach to the gameobject's transform
	public string AttachToBone;

	/// <summary>
	/// Null until Initialize finds a usable renderer, and again after OnDisable.
	/// </summary>
	[HideInInspector]
	public Material Material
	{
		get
		{
			return _material == null ? null : _material.material;
		}
	}

	private MaterialInfo _material;
	private Renderer _renderer;
	private Transform _transform;
	/// <summary>
	/// Holds only the bit for this object's layer; lights whose culling mask lacks that bit are
	/// ignored.
	/// </summary>
	private LayerMask _mask;
	/// <summary>
	/// Probes this one added to child renderers; they are destroyed when this probe is disabled.
	/// </summary>
	private List<BFLightProbe> _children = new List<BFLightProbe>();

	private int _sharId;
	private int _shagId;
	private int _shabId;
	private int _shbrId;
	private int _shbgId;
	private int _shbbId;
	private int _shcId;
	
	/// <summary>
	/// Nine coefficients per colour channel, interleaved as index*3+channel; for example entry 10
	/// is coefficient 3 for green.
	/// </summary>
	private float[] _coeffs = new float[3*9];
	
	private void OnEnable()
	{
		// Without fast lighting _material stays null, so Update, LateUpdate and the material
		// handling in OnDisable do nothing.
		if (BFLight.EnableFastLighting)
			Initialize();
	}
 
	private void OnDisable()
	{
		if (_material != null)
		{
			if (_material.originalMaterial == null)
			{
				_material.refCount--;
				if (_material.refCount <= 0)
				{
					_material.material.shader = _material.originalShader;
		 			_sharedMaterials.Remove(_material.material);
		 		}
			}
			else if (_material.originalMaterial != _material.material)
			{
				// Puts the renderer back on its original material before destroying the copy made
				// in Initialize.
				_renderer.material = _material.originalMaterial;
				Destroy(_material.material);
			}
		}
		
		foreach (BFLightProbe probe in _children)
		{
			// Each child probe runs its own OnDisable as it is destroyed, releasing its material.
			DestroyImmediate(probe);
		}
		
		_children.Clear();
		// Clearing _material lets a later OnEnable run Initialize again, since Initialize returns
		// early while it is set.
		_material = null;
		_renderer = null;
		_transform = null;
	}
 
	/// <summary>
	/// Runs before any LateUpdate of the frame, re-arming each material for one new calculation.
	/// </summary>
	private void Update()
	{
		if (_material != null && _material.updated)
		{
			_material.updated = false;
		}
	}
	
	private void LateUpdate()
	{
		if (_material != null && !_material.updated)
		{
			UpdateLighting();
		}
	}
	
	private void UpdateLighting()
	{
		System.Array.Clear(_coeffs, 0, _coeffs.Length);
		AddAmbientLight(this, RenderSettings.ambientLight);
		
		var lights = BFLight.Lights;
		for (int index = 0, count = lights.Count; index < count; index++)
		{
			BFLight bfLight = lights[index];
			Light light = bfLight.Light;
			// A light counts only if its culling mask includes this object's layer and its Light
			// component is enabled; light types other than point and directional fall through the
			// switch.
			if ((bfLight.CullingMask & _mask) != 0 && light.enabled)
			{
				switch (bfLight.LightType)
				{
				case LightType.Point:
					AddPointLight(this, light.color, bfLight.Transform.position, light.range, light.intensity); 
					break;
				case LightType.Directional:
					// The negated forward vector points from the object towards the directional
					// light.
					AddDirectionalLight(this, light.color, -bfLight.Transform.forward, light.intensity);
					break;
				}
			}
		}
		
		UpdateMaterial();
	}
	
	/// <summary>
	/// Toggling enabled runs OnDisable then OnEnable, releasing the material and re-running
	/// Initialize with the current field values; nothing happens while disabled.
	/// </summary>
	public void RefreshSettings()
	{
		if (enabled)
		{
			enabled = false;
			enabled = true;
		}
	}
 
	private void Initialize()
	{
		if (_material != null)
			return;

		// Only mesh or skinned mesh renderers with a shared material are handled; otherwise no
		// material is chosen and the probe does no lighting, though child setup below still runs.
		if (GetComponent<Renderer>() != null && GetComponent<Renderer>().sharedMaterial != null 
		 	&& (GetComponent<Renderer>() is MeshRenderer || GetComponent<Renderer>() is SkinnedMeshRenderer)) 
		{ 
			_renderer = GetComponent<Renderer>();
			
			// Reading renderer.material gives this renderer its own copy; the original shared
			// material is kept so OnDisable can restore it.
			if (InstantiateMaterial)
			{
				_material = new MaterialInfo();
				_material.originalMaterial = _renderer.sharedMaterial;
				_material.material = _renderer.material;
			}
			else
			{
				if (!_sharedMaterials.TryGetValue(_renderer.sharedMaterial, out _material))
				{
					_material = new MaterialInfo();
					_material.material = _renderer.sharedMaterial;
					_material.originalShader = _renderer.sharedMaterial.shader;
					_sharedMaterials[_material.material] = _material;
				}
		
				_material.refCount++;
			}

			// When a bone name is set and a skinned mesh renderer is found, the bone with that
			// exact name becomes the lighting position; with no match, AddPointLight falls back to
			// the renderer's bounds centre.
			if (!string.IsNullOrEmpty(AttachToBone))
			{
				SkinnedMeshRenderer skinnedMeshRenderer = gameObject.GetComponentInChildren<SkinnedMeshRenderer>();
				if (skinnedMeshRenderer != null)
				{
					_transform = System.Array.Find<Transform>(skinnedMeshRenderer.bones, (Transform bone) => 
					{
						return bone.name == AttachToBone;
					});
				}
			}
			
			if (_transform == null && _renderer == null)
			{
				_transform = transform;
			}
	
			_mask = (LayerMask)(1 << gameObject.layer);
		}
		
		if (_material != null)
		{
			_sharId = Shader.PropertyToID("_SHAr");
			_shagId = Shader.PropertyToID("_SHAg");
			_shabId = Shader.PropertyToID("_SHAb");
			_shbrId = Shader.PropertyToID("_SHBr");
			_shbgId = Shader.PropertyToID("_SHBg");
			_shbbId = Shader.PropertyToID("_SHBb");
			_shcId = Shader.PropertyToID("_SHC");
			
			// Looks up the configured shader's name, or the default name when none is set, so a
			// shader registered in BFShaderUtility under that name wins; if nothing is found the
			// material keeps its shader.
			RuntimeShader = BFShaderUtility.FindShader(RuntimeShader != null ? RuntimeShader.name : "MiviTo/VertexLitBFSH");
			if (RuntimeShader != null)
			{
				_material.material.shader = RuntimeShader;
			}
		}
		
		if (FindChildRenderers)
		{
			SetupChildren(transform, this);
		}
	}
	
	/// <summary>
	/// Walks the hierarchy depth-first: children without a renderer are searched further, while
	/// each child with a renderer gets a new probe with copied settings and its own descendants are
	/// left to that probe.
	/// </summary>
	private static void SetupChildren(Transform parent, BFLightProbe parentProbe)
	{
		for (int i = 0, count = parent.childCount; i < count; i++)
		{
			Transform child = parent.GetChild(i);
			// Children that already have a probe, or carry a particle system, line or trail
			// renderer, are skipped together with all their descendants.
			bool setup = child.gameObject.GetComponent<BFLightProbe>() == null
					  && child.gameObject.GetComponent<ParticleSystem>() == null
					  && child.gameObject.GetComponent<LineRenderer>() == null
					  && child.gameObject.GetComponent<TrailRenderer>() == null;
			if (setup)
			{
		 		Renderer renderer = child.gameObject.GetComponent<Renderer>();
				if (renderer == null)
				{
					SetupChildren(child, parentProbe);
				}
				else
				{
					BFLightProbe probe = child.gameObject.AddComponent<BFLightProbe>();
					probe.FindChildRenderers = parentProbe.FindChildRenderers;
					probe.InstantiateMaterial = parentProbe.InstantiateMaterial;
					probe.RuntimeShader = parentProbe.RuntimeShader;
					probe.AttachToBone = parentProbe.AttachToBone;
					parentProbe._children.Add(probe);
					// AddComponent can already run OnEnable with default field values; toggling
					// enabled repeats Initialize with the copied settings.
					probe.enabled = false;
					probe.enabled = true;
				}
			}
		}
	}
	
	/// <summary>
	/// Packs the coefficients into _SHAr/_SHAg/_SHAb and _SHBr/_SHBg/_SHBb, one vector per channel
	/// each, and _SHC holding coefficient 8 of all three channels.
	/// </summary>
	private void UpdateMaterial()
	{
		Vector4[] vectors = _tmpVectors;
		
		for (int i = 0; i < 3; i++)
		{
			vectors[i].x = -1.0f * kSqrt3Div3SqrtPI * _coeffs[9 + i];
			vectors[i].y = -1.0f * kSqrt3Div3SqrtPI * _coeffs[3 + i];
			vectors[i].z =  1.0f * kSqrt3Div3SqrtPI * _coeffs[6 + i];
			// w folds coefficient 6 into the constant term; the same coefficient also feeds _SHB z
			// below.
			vectors[i].w =  1.0f * kInv2SqrtPI * _coeffs[0 + i] - kSqrt5Div16SqrtPI * _coeffs[18 + i];
		}
		
		_material.material.SetVector(_sharId, vectors[0]);
		_material.material.SetVector(_shagId, vectors[1]);
		_material.material.SetVector(_shabId, vectors[2]);
		
		for (int i = 0; i < 3; i++)
		{
			vectors[i].x = 1.0f * kSqrt15Div8SqrtPI * _coeffs[12 + i];
			vectors[i].y = -1.0f * kSqrt15Div8SqrtPI * _coeffs[15 + i];
			vectors[i].z = 1.0f * k3Sqrt5Div16SqrtPI * _coeffs[18 + i];
			vectors[i].w = -1.0f * kSqrt15Div8SqrtPI * _coeffs[21 + i];
		}

		_material.material.SetVector(_shbrId, vectors[0]);
		_material.material.SetVector(_shbgId, vectors[1]);
		_material.material.SetVector(_shbbId, vectors[2]);
		
		vectors[0].x = kHalfSqrt8Div15SqrtPI * _coeffs[24];
		vectors[0].y = kHalfSqrt8Div15SqrtPI * _coeffs[25];
		vectors[0].z = kHalfSqrt8Div15SqrtPI * _coeffs[26];
		vectors[0].w = 1.0f;
		
		_material.material.SetVector(_shcId, vectors[0]);
		_material.updated = true;
	}

	public static void AddAmbientLight(BFLightProbe probe, Color color)
	{
		float[] coeffs = probe._coeffs;
		// L0
		coeffs[ 0] += color.r * k2SqrtPI;
		coeffs[ 1] += color.g * k2SqrtPI;
		coeffs[ 2] += color.b * k2SqrtPI;
	}
	
	public static void AddDirectionalLight(BFLightProbe probe, Color color, Vector3 direction, float intensity)
	{
		if (intensity < kIntensityThreshold && intensity > -kIntensityThreshold)
			return;
		
		float[] coeffs = probe._coeffs;
		float[] sh = _tmpFloats;
	    // Evaluates the nine basis functions at the direction, which callers pass as a unit
	    // vector.
	    sh[0] = kInv2SqrtPI;
	    sh[1] = -direction.y * kSqrt3Div2SqrtPI;
	    sh[2] = direction.z * kSqrt3Div2SqrtPI;
	    sh[3] = -direction.x *kSqrt3Div2SqrtPI;
	    sh[4] = direction.x * direction.y * kSqrt15Div2SqrtPI;
	    sh[5] = -direction.y * direction.z * kSqrt15Div2SqrtPI;
	    sh[6] = (direction.z * direction.z - kOneThird) * k3Sqrt5Div4SqrtPI;
	    sh[7] = -direction.x * direction.z * kSqrt15Div2SqrtPI;
	    sh[8] = (direction.x * direction.x - direction.y * direction.y) * kSqrt15Div4SqrtPI;

        float coeff = intensity * kNormalization;
	    float r = color.r * coeff, g = color.g * coeff, b = color.b * coeff;
	    for (int i = 0; i < 9; i++)
	    {
		    float shCoeff = sh[i];
		    coeffs[i * 3 + 0] += shCoeff * r;
		    coeffs[i * 3 + 1] += shCoeff * g;
		    coeffs[i * 3 + 2] += shCoeff * b;
	    }
	}
	
	public static void AddPointLight(BFLightProbe probe, Color color, Vector3 position, float range, float intensity)
	{
		// Uses the bone transform when one was found, otherwise the renderer's bounds centre.
		Vector3 p = probe._transform == null ? probe._renderer.bounds.center : probe._transform.position;
		Vector3 direction = position - p;
		float radius = range * range;
		float magnitude = direction.sqrMagnitude;
		// Adds nothing unless the probe lies strictly within range; both sides are squared, so no
		// square root is taken.
		if (radius > magnitude)
		{
			direction.Normalize();
			// Attenuation is 1 at the light, 1/(1+25*0.25) ≈ 0.14 at half range and 1/26 ≈ 0.038
			// at the range edge.
			float distanceAttenuation = 1.0f / (1.0f + 25.0f * magnitude / radius);
			AddDirectionalLight(probe, color, direction, intensity * distanceAttenuation);
		}
	}
}
