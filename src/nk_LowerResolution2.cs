/*
 * Renders the scene each frame through a disabled child camera into a temporary texture, one
 * factor-th of the screen size per side. Meanwhile the main camera draws no layers. Awake copies
 * the main camera's settings into the child and moves GlobalFog onto it. OnPostRender sizes,
 * renders and releases the texture.
 */
using UnityEngine;

public class nk_LowerResolution2 : MonoBehaviour {
	
	public GameObject lowerResolutionCamera;
    private Camera cam;
    
    public RenderTexture rt0;
    private int screenWidth;
	private int screenHeight;
	private GlobalFog globalFog;
	
    public float factor = 4;
	
	void Awake () {

        lowerResolutionCamera = new GameObject("lowerResolutionCamera",typeof(Camera));
        lowerResolutionCamera.camera.enabled = false;
		lowerResolutionCamera.transform.parent = transform;
		cam = lowerResolutionCamera.GetComponent<Camera>();
		cam.CopyFrom (camera);
        cam.backgroundColor = Color.black;
        cam.clearFlags = CameraClearFlags.SolidColor;
        cam.depthTextureMode = DepthTextureMode.Depth;
        cam.targetTexture = rt0;
        
  		lowerResolutionCamera.AddComponent("GUILayer");
  		lowerResolutionCamera.AddComponent("FlareLayer");

        // A culling mask of 0 leaves the main camera drawing no objects, so scene content goes
        // only through the child camera.
        camera.cullingMask = 0;
		
		// Fog is added to the child camera, which writes a depth texture, and the main camera's
		// copy is disabled.
		if(GetComponent<GlobalFog>()){
			globalFog = lowerResolutionCamera.AddComponent<GlobalFog>();
			globalFog.fogShader = GetComponent<GlobalFog>().fogShader;
			GetComponent<GlobalFog>().enabled = false;
		}
	}
	
	void OnPostRender () {
		cam.fieldOfView = camera.fieldOfView;
		  // With factor 4, a 1280x720 screen gives a 320x180 texture with a 16-bit depth buffer.
		  screenWidth = (int)(Screen.width / factor);
		  screenHeight = (int)(Screen.height / factor);
          rt0 = RenderTexture.GetTemporary(screenWidth, screenHeight, 16);
          cam.targetTexture = rt0;
          cam.Render();

        RenderTexture.ReleaseTemporary(rt0);
	}
		
	void OnDestroy () {
	    RenderTexture.ReleaseTemporary(rt0);
	}
}
