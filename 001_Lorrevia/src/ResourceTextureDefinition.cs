/*
 * Texture resource that sets its Texture on a material, either under a given property id or under
 * the _MainTex or _RampTex id, looked up once on first use.
 */
using UnityEngine;

/**
 * A resource for storing textures
 */ 
[CreateAssetMenu(menuName = "Definitions/Resources (Texture)")]
public class ResourceTextureDefinition : ResourceDefinition
{
	static int ShaderMainTex = 0;
	static int ShaderRampTex;

	static bool hashInitialized;

	static void initHashes()
	{
		ShaderMainTex = Shader.PropertyToID("_MainTex");
		ShaderRampTex = Shader.PropertyToID("_RampTex");
	}

	public Texture Texture;

	public void Apply(Material mat, int textureId)
	{
		mat.SetTexture(textureId, Texture);
	}

	/// <summary>
	/// Sets the flag and then fills both ids. ApplyMain and ApplyRamp call this before reading the
	/// ids.
	/// </summary>
	static void checkInit()
	{
		if (!hashInitialized)
		{
			hashInitialized = true;
			initHashes();
		}
	}

	public void ApplyMain(Material mat)
	{
		checkInit();
		Apply(mat, ShaderMainTex);
	}

	public void ApplyRamp(Material mat)
	{
		checkInit();
		Apply(mat, ShaderRampTex);
	}
}
