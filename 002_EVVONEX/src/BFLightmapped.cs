/*
 * At Start, when fast lighting is on, gathers the materials of every renderer below this object,
 * including inactive ones, and gives renderers that used the same material one shared runtime
 * copy. Each LateUpdate then writes BaseLight's position, colour and inverse squared range, plus a
 * TintLight tint, into every copy. _materials and _colors are parallel arrays with matching
 * indices.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
 
public class BFLightmapped : MonoBehaviour
{
    private Material[] _materials;
    private Color[] _colors;

    private static Vector4 _tmpVec4 = Vector4.one; 
    /// <summary>
    /// Set in Start; LateUpdate returns early until Start has filled _materials, so they are
    /// assigned before use.
    /// </summary>
    private static int FXLightPositionAttr, FXLightColorAttr, FXLightInvRangeSquaredAttr, MainColorAttr;       
    /// <summary>
    /// Public statics shared by every instance; a null BaseLight zeroes the light colour, and a
    /// null or inactive TintLight leaves the stored colours untinted.
    /// </summary>
    public static BFLight BaseLight, TintLight;
    
	private void Start()	
	{ 
		FXLightPositionAttr = Shader.PropertyToID("_FXLightPosition");
		FXLightColorAttr = Shader.PropertyToID("_FXLightColor");
		FXLightInvRangeSquaredAttr = Shader.PropertyToID("_FXLightInvRangeSquared");
		MainColorAttr = Shader.PropertyToID("_Color");
        
		if (BFLight.EnableFastLighting) 
		{ 
			List<Material> sharedMaterials = new List<Material>();
			List<Material> sharedRuntimeMaterials = new List<Material>();
			List<Color> colors = new List<Color>(); 
			Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer>(true);
			for (int index = 0, length = renderers.Length; index < length; index++) 
			{ 
				Renderer renderer = renderers[index];
				Material sharedMaterial = renderer.sharedMaterial;
				if (sharedMaterial != null && sharedMaterial.shader != null)
				{
					// A registered shader with the same name replaces the material's shader.
					Shader shader = BFShaderUtility.FindShader(sharedMaterial.shader.name);
					if (shader != null)
					{
						sharedMaterial.shader = shader;
					}

					if (sharedMaterial.shader.name.StartsWith("MiviTo/Lightmapped") || 
						sharedMaterial.shader.name.StartsWith("MiviTo/UnlitTint")) 
					{ 
						// The first renderer with a given material gets its own copy through
						// renderer.material and records its _Color; later renderers with that
						// material are pointed at the same copy.
						int sharedIndex = sharedMaterials.IndexOf(sharedMaterial);
						if (sharedIndex == -1) 
						{
							colors.Add(sharedMaterial.GetVector(MainColorAttr));
							sharedMaterials.Add(sharedMaterial); 
							sharedRuntimeMaterials.Add(renderer.material);
						}
						else 
						{ 
							renderer.sharedMaterial = sharedRuntimeMaterials[sharedIndex];
						}
					}
					else if (sharedMaterial.shader.name.StartsWith("Mobile/Unlit"))
					{
						// Mobile/Unlit materials are copied and switched to UnlitTint; the
						// original material is stored so later renderers using it find the copy.
						int sharedIndex = sharedMaterials.IndexOf(sharedMaterial);
						if (sharedIndex == -1)
						{
							renderer.sharedMaterial = renderer.material;
							renderer.sharedMaterial.shader = BFShaderUtility.FindShader("MiviTo/UnlitTint");
							colors.Add(renderer.sharedMaterial.GetVector(MainColorAttr));
							sharedMaterials.Add(sharedMaterial); 
							sharedRuntimeMaterials.Add(renderer.sharedMaterial);
						}
						else
						{
							renderer.sharedMaterial = sharedRuntimeMaterials[sharedIndex];
						}
					}
				}
			}
 
			_materials = sharedRuntimeMaterials.ToArray();
			_colors = colors.ToArray(); 
		} 
	}

	private void LateUpdate () 
	{
        if (_materials == null) 
        {
            return; 
        }
        
		for (int index = 0; index < _materials.Length; index++) 
		{
			Material material = _materials[index];

			if (BaseLight == null) 
			{
				material.SetVector(FXLightColorAttr, Vector4.zero);
			}
			else
			{
				// A range of 10 gives 1/(10*10) = 0.01.
				material.SetFloat(FXLightInvRangeSquaredAttr, 1f / (BaseLight.Light.range * BaseLight.Light.range));

				// The light position is converted into this object's local space before it is
				// sent.
				Vector3 baseLightLocalPos = transform.worldToLocalMatrix.MultiplyPoint3x4(BaseLight.Transform.position);
				_tmpVec4.x = baseLightLocalPos.x;
				_tmpVec4.y = baseLightLocalPos.y;
				_tmpVec4.z = baseLightLocalPos.z;
				_tmpVec4.w = 1f;
				material.SetVector(FXLightPositionAttr, _tmpVec4);

				Color color = BaseLight.Light.color;
				_tmpVec4.x = color.r;
				_tmpVec4.y = color.g;
				_tmpVec4.z = color.b;
				// w carries half the light intensity; an intensity of 2 becomes 1.
				_tmpVec4.w = BaseLight.Light.intensity * 0.5f;
				material.SetVector(FXLightColorAttr, _tmpVec4);
			}

			if (TintLight == null || !TintLight.isActiveAndEnabled)
			{
				material.SetVector(MainColorAttr, _colors[index]);
			}
			else
			{
				// The tint is applied to the stored original colour each frame, so it does not
				// compound across frames.
				material.SetVector(MainColorAttr, _colors[index] * TintLight.TintMultiply + TintLight.TintAdd);
			}
		}
	}
}
