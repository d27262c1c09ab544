/*
 * Holds the water object and its mask. On request, it swaps the water to a no-depth material when
 * the graphics device name matches, carrying the current water settings across.
 * nk_Island_TriPlanarToon calls changeWaterMaterial before it writes the mask rotation and
 * texture.
 */
using UnityEngine;

public class nk_Island_water : MonoBehaviour {

	public GameObject obj;
    public Texture2D mask;
	public Material noDepthWaterMaterial;


	void Start () {


	}

    public void changeWaterMaterial(){
        if(SystemInfo.graphicsDeviceName == "NVIDIA Tegra 3" && noDepthWaterMaterial != null){
            // Every value is read before the swap, because the assignment below replaces this
            // material on the renderer.
            Material material = obj.renderer.material;
			float _alpha = material.GetFloat("_Alpha");
			Color _color = material.GetColor("_Color");
			Texture2D _colorControl = material.GetTexture("_ColorControl") as Texture2D;
			Color _horizonColor = material.GetColor("_RegularColor");
			Texture2D bumpMap = material.GetTexture("_BumpMap") as Texture2D;
			float _bumpScale = material.GetFloat("_BumpScale");
			Vector4 _speed = material.GetVector("_BumpSpeed");
			
            obj.renderer.material = noDepthWaterMaterial;
			
			// The values are written to the noDepthWaterMaterial asset itself, not to a
			// per-renderer copy.
			noDepthWaterMaterial.SetFloat("_Alpha", _alpha);
			noDepthWaterMaterial.SetColor("_Color", _color);
			noDepthWaterMaterial.SetTexture("_ColorControl", _colorControl);
			noDepthWaterMaterial.SetColor("_RegularColor", _horizonColor);
			noDepthWaterMaterial.SetTexture("_BumpMap", bumpMap);
			noDepthWaterMaterial.SetFloat("_BumpScale", _bumpScale);
			noDepthWaterMaterial.SetVector("_BumpSpeed", _speed);
        }
    }
}
