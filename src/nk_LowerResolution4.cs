/*
 * Renders the scene each frame through a disabled child camera copied from this one into a
 * temporary texture of screen size divided by factor, while this camera culls every layer. Update
 * measures frames per second every half second and adjusts factor to match. It raises factor by
 * 0.1 below 50 fps and lowers it by 0.1 above 60, so the texture shrinks when frames are slow.
 */
using UnityEngine;

public class nk_LowerResolution4 : MonoBehaviour {
	
	private GameObject lowerResolutionCamera;
    private Camera cam;
    
    public RenderTexture rt0;
    private int screenWidth;
	private int screenHeight;
	
    public float factor = 4;
    
    private const float INTERVAL = 0.5f;
    private float start_sec = 0;
    private int frameCount;
    private int last_fps;
	
	void Start () {
	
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

        camera.cullingMask = 0;
        // The first measuring interval counts from here.
        start_sec = Time.timeSinceLevelLoad;
	}
	
	void OnPostRender () {
		screenWidth = (int)(Screen.width / factor);
		screenHeight = (int)(Screen.height / factor);
          // For example, factor 4.2 on 1280x720 gives 304x171, since the cast truncates.
          rt0 = RenderTexture.GetTemporary(screenWidth, screenHeight, 16);
          cam.targetTexture = rt0;
          cam.Render();
        RenderTexture.ReleaseTemporary(rt0);
	}
	
	void Update () {
		frameCount++;
		float now = Time.timeSinceLevelLoad;
		float elapsed = now - start_sec;
		if (elapsed >= INTERVAL) {
			// For example, 27 frames in 0.54 s gives 50 fps and leaves factor alone, while 24
			// frames gives 44 fps and raises it.
			last_fps = (int)(frameCount / elapsed);
			start_sec = Time.timeSinceLevelLoad;
			frameCount = 0;
			if(last_fps < 50){
				factor += 0.1f;
			}else if(last_fps > 60){
				factor -= 0.1f;
			}
	}

	}

}
