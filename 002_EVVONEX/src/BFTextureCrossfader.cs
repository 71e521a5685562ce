/*
 * Each LateUpdate writes two textures chosen from Textures by index, and a blend factor, onto the
 * renderer's shared material. It turns on ENABLE_ALT_TEX when it first sees that material. Because
 * the shared material is changed, every renderer using it shows the same result. OnDisable turns
 * the keyword off on the last material touched.
 */
using UnityEngine;

public class BFTextureCrossfader : MonoBehaviour
{
	public Texture2D[] Textures;
	public int MainTextureIndex;
	public int AltTextureIndex;
	[Range(0.0f, 1.0f)]
	public float AltTextureBlend;
	
	private Renderer _renderer;
	private Material _material;
	
	private int _mainTexShaderID;
	private int _altTexShaderID;
	private int _altTexBlendShaderID;
    
    private void OnEnable()
    {
    	_mainTexShaderID = Shader.PropertyToID("_MainTex");
    	_altTexShaderID = Shader.PropertyToID("_AltTex");
    	_altTexBlendShaderID = Shader.PropertyToID("_AltTexBlend");
    	_renderer = GetComponent<Renderer>();
    }
    
    private void OnDisable()
    {
    	if (_material != null)
    	{
    		_material.DisableKeyword("ENABLE_ALT_TEX");
    		_material = null;
    	}
    }
    
    private Texture GetTexture(int textureIndex)
    {
    	// A negative or too large index, or a null array, yields null, which clears that texture
    	// slot.
    	return Textures != null && textureIndex >= 0 && textureIndex < Textures.Length
    		 ? Textures[textureIndex]
    		 : null;
    }
    
    private void LateUpdate()
    {
    	if (_renderer == null)
    	{
    		return;
    	}
    	
    	Material material = _renderer.sharedMaterial;
    	if (material == null)
    	{
    		return;
    	}
    	
    	// The keyword is enabled once per material change rather than every frame.
    	if (material != _material)
    	{
    		_material = material;
    		_material.EnableKeyword("ENABLE_ALT_TEX");
    	}
    	
    	material.SetTexture(_mainTexShaderID, GetTexture(MainTextureIndex));
    	material.SetTexture(_altTexShaderID, GetTexture(AltTextureIndex));
    	material.SetFloat(_altTexBlendShaderID, AltTextureBlend);
    }
}
