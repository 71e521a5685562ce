/*
 * Looks up shaders by name, preferring ones registered with AddShader and falling back to
 * Shader.Find; a registered shader replaces any earlier one of the same name, and fallback results
 * are not cached.
 */
using UnityEngine;
using System.Collections.Generic;

public class BFShaderUtility
{
	private static Dictionary<string, Shader> _shaders = new Dictionary<string, Shader>();
	
	public static void AddShader(Shader shader)
	{
		_shaders[shader.name] = shader;
	}

	public static void ClearShaders()
	{
		_shaders.Clear();
	}

	public static Shader FindShader(string name)
	{
		Shader shader = null;
		if (_shaders.TryGetValue(name, out shader))
		{
			return shader;
		}

		shader = Shader.Find(name);

		return shader;
	}
}
