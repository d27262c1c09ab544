using UnityEngine;

/// <summary>
/// Makes this camera produce a depth texture for shaders that sample it.
/// </summary>
public class nk_TurnOnDepthBuffer : MonoBehaviour {

	// Use this for initialization
	void Start () {
		camera.depthTextureMode = DepthTextureMode.Depth;
	}
}
