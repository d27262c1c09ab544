using UnityEngine;

public class nk_Island_DepthCam : MonoBehaviour {
	
	public Shader DepthCamShader;
	
	// Use this for initialization
	void Start () {
		// A null tag replaces every object's shader with DepthCamShader for this camera.
		camera.SetReplacementShader(DepthCamShader,null);
	}
	
}
