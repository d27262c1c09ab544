/*
 * Bakes the object's layered tri-planar top texture into one compressed 4096-square texture at
 * load, then switches the renderer to a material that samples it. Awake copies textures and tiling
 * from the current material into a bake material and a target material. It renders the bake into a
 * temporary render texture and reads the result back with mipmaps. The _R, _G and _B switches come
 * from fixed keyword slots 1 to 3, so the source material needs at least four keywords in that
 * order.
 */
using UnityEngine;

[RequireComponent (typeof (Camera))]
public class nk_Island_TriPlanarToonTexCombine : MonoBehaviour{
    /// <summary>
    /// Side length in pixels of both the bake render texture and the combined texture.
    /// </summary>
    private const int resorution = 4096;

	public Material  material;
	public Material TriPlanarTexMakeMaterial;
	public Material TriPlanarToonLodMaterial;

	public RenderTexture rt;

	public Texture2D CombineTex;
	public Vector4 uvTile,uvTile2;
	public int i = 0;

	/// <summary>
	/// Looked up in Awake where not set, as Shader.Find is not allowed in the constructor.
	/// </summary>
	public Shader TriPlanarTexMakeShader;
	public Shader TriPlanarToonLodShader;

	void Awake(){
		if (TriPlanarTexMakeShader == null) TriPlanarTexMakeShader = Shader.Find("nk_Shader/nk_TriPlanarTexMake");
		if (TriPlanarToonLodShader == null) TriPlanarToonLodShader = Shader.Find("nk_Shader/nk_TriPlanarToonLod");
		rt = RenderTexture.GetTemporary(resorution, resorution);
		CombineTex = new Texture2D(resorution, resorution, TextureFormat.RGB24, true);
		material = gameObject.renderer.material;
		TriPlanarTexMakeMaterial = new Material(TriPlanarTexMakeShader);
		TriPlanarToonLodMaterial = new Material(TriPlanarToonLodShader);
		TriPlanarTexMakeMaterial.SetTexture("_Top", material.GetTexture("_Top"));
		TriPlanarToonLodMaterial.SetTexture("_Top", material.GetTexture("_Top"));

		uvTile =  material.GetVector("_Top_ST");
		uvTile2 = material.GetVector("_Mask_ST");
		// Tiling and offset are multiplied by the mask's, component by component. For example,
		// _Top_ST (2,2,0,0) with _Mask_ST (3,3,0,0) gives (6,6,0,0).
		for(i = 0; i < 4; ++i){
			uvTile[i] *= uvTile2[i];
		}
		TriPlanarTexMakeMaterial.SetVector("_Top_ST",uvTile);
		TriPlanarTexMakeMaterial.SetTexture("_Mask", material.GetTexture("_Mask"));

		// IndexOf greater than 0 means _ON appears somewhere after the first character of the
		// keyword. A keyword that starts with _ON counts as off.
		if (material.shaderKeywords[1].IndexOf("_ON") > 0) {
			TriPlanarTexMakeMaterial.SetInt ("_R", 1);
			TriPlanarToonLodMaterial.SetInt ("_R", 1);
			print(material.shaderKeywords[1]);
		} else {
			TriPlanarTexMakeMaterial.SetInt ("_R", 0);
			TriPlanarToonLodMaterial.SetInt ("_R", 0);
		}
		TriPlanarTexMakeMaterial.SetTexture("_LayerR", material.GetTexture("_LayerR"));
		TriPlanarToonLodMaterial.SetTexture("_LayerR", material.GetTexture("_LayerR"));
        uvTile = material.GetVector("_LayerR_ST");
		uvTile2 = material.GetVector("_Mask_ST");
		for(i = 0; i < 4; ++i){
			uvTile[i] *= uvTile2[i];
		}
		TriPlanarTexMakeMaterial.SetVector("_LayerR_ST", uvTile);


		if (material.shaderKeywords[2].IndexOf("_ON") > 0) {
			TriPlanarTexMakeMaterial.SetInt ("_G", 1);
			TriPlanarToonLodMaterial.SetInt ("_G", 1);
		} else {
			TriPlanarTexMakeMaterial.SetInt ("_G", 0);
			TriPlanarToonLodMaterial.SetInt ("_G", 0);
		}
		TriPlanarTexMakeMaterial.SetTexture("_LayerG", material.GetTexture("_LayerG"));
		TriPlanarToonLodMaterial.SetTexture("_LayerG", material.GetTexture("_LayerG"));
        uvTile = material.GetVector("_LayerG_ST");
		uvTile2 = material.GetVector("_Mask_ST");
		for(i = 0; i < 4; ++i){
			uvTile[i] *= uvTile2[i];
		}
		TriPlanarTexMakeMaterial.SetVector("_LayerG_ST", uvTile);

		if (material.shaderKeywords[3].IndexOf("_ON") > 0) {
			TriPlanarTexMakeMaterial.SetInt ("_B", 1);
			TriPlanarToonLodMaterial.SetInt ("_B", 1);
		} else {
			TriPlanarTexMakeMaterial.SetInt ("_B", 0);
			TriPlanarToonLodMaterial.SetInt ("_B", 0);
		}
		TriPlanarTexMakeMaterial.SetTexture("_LayerB", material.GetTexture("_LayerB"));
		TriPlanarToonLodMaterial.SetTexture("_LayerB", material.GetTexture("_LayerB"));
        uvTile = material.GetVector("_LayerB_ST");
		uvTile2 = material.GetVector("_Mask_ST");
		for(i = 0; i < 4; ++i){
			uvTile[i] *= uvTile2[i];
		}
		TriPlanarTexMakeMaterial.SetVector("_LayerB_ST", uvTile);

		// With a null source, the bake shader fills the whole rt from its own inputs. Blit leaves
		// rt active, which is the surface ReadPixels reads next.
		Graphics.Blit(null, rt, TriPlanarTexMakeMaterial);

		CombineTex.ReadPixels(new Rect(0, 0, resorution, resorution), 0, 0);
		// The texture is unset as active before it is released, and rt is nulled so the field
		// holds no released texture.
		RenderTexture.active = null;
		RenderTexture.ReleaseTemporary(rt);
		rt = null;
		// Apply uploads the pixels and rebuilds mipmaps. Compress(true) then compresses at high
		// quality.
		CombineTex.Apply(true);
		CombineTex.Compress(true);

		TriPlanarToonLodMaterial.SetTexture("_Top", material.GetTexture("_Top"));
		// _Mix carries the baked layers, while the top, side, mask, ramp and color values are
		// copied straight from the source material.
		TriPlanarToonLodMaterial.SetTexture("_Mix", CombineTex);
		TriPlanarToonLodMaterial.SetTexture("_Side", material.GetTexture("_Side"));
		TriPlanarToonLodMaterial.SetVector("_Side_ST", material.GetVector("_Side_ST"));
		TriPlanarToonLodMaterial.SetTexture("_Mask", material.GetTexture("_Mask"));
		TriPlanarToonLodMaterial.SetVector("_Mask_ST", material.GetVector("_Mask_ST"));
		TriPlanarToonLodMaterial.SetTexture("_Ramp", material.GetTexture("_Ramp"));
		TriPlanarToonLodMaterial.SetColor("_Color", material.GetColor("_Color"));

		// From here the renderer draws with the baked material. The source instance stays in
		// material and is destroyed in OnDestroy.
		gameObject.renderer.material = TriPlanarToonLodMaterial;
	}

	void OnDestroy(){
		if (material != null) Destroy(material);
		if (TriPlanarTexMakeMaterial != null) Destroy(TriPlanarTexMakeMaterial);
		if (TriPlanarToonLodMaterial != null) Destroy(TriPlanarToonLodMaterial);
		if (CombineTex != null) Destroy(CombineTex);
	}
}
