/*
 * Draws an outline over objects on the Selection layer after the camera renders. Awake finds the
 * two hidden shaders, and Start builds the blend material and a disabled child camera limited to
 * that layer. Each OnPostRender renders that layer with Shader1 into a temporary texture at screen
 * size divided by factor, then blits it with the blend material using the line size and colour.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
[AddComponentMenu("Image Effects/nk_PostFX/nk_PostFX_selection")]
public class nk_PostFX_selection : MonoBehaviour {
	[HideInInspector]
	public Material blendMaterial;
	GameObject shaderCamera;
	Camera cam;
	RenderTexture particlesRT;
	Vector2 texelOffset;
	int screenWidth;
	int screenHeight;
	/// <summary>
	/// Downscale divisor; 2 turns 1920x1080 into 960x540.
	/// </summary>
	public int factor = 2;
	public float lineSize = 0.5f;
	public Color inColor = new Color(1.0f,0.0f,0.0f,0.5f);
	[HideInInspector]
	public Shader Shader1;
	[HideInInspector]
	public Shader Shader2;

	void Awake () {
		Shader1 = Shader.Find("Hidden/nk_PostFX/nk_selection1");
		Shader2 = Shader.Find("Hidden/nk_PostFX/nk_selection2");

	}
	
	void Start () {
		blendMaterial = new Material(Shader2);
		
		// create shader camera stuff
		shaderCamera = new GameObject ("ShaderCamera", typeof(Camera));
		// Disabled, so it draws only through RenderWithShader in OnPostRender.
		shaderCamera.camera.enabled = false;
		shaderCamera.transform.parent = transform;
		cam = shaderCamera.GetComponent<Camera> ();
		cam.CopyFrom (camera);
		cam.cullingMask = 1 << LayerMask.NameToLayer ("Selection");
		cam.backgroundColor = Color.black;
		cam.clearFlags = CameraClearFlags.SolidColor;
		cam.depthTextureMode = DepthTextureMode.None;
		
		cam.targetTexture = particlesRT;
		screenWidth=Screen.width / factor;
		screenHeight=Screen.height / factor;
		
		// set manual depth texture
		Shader.SetGlobalVector("_CameraDepthTexture_Size", new Vector4(camera.pixelWidth, camera.pixelHeight, 0f, 0f));
		texelOffset = Vector2.Scale(new Vector2(0,0), new Vector2((float)Screen.width, (float)Screen.height));
	}
	
	void OnPostRender () {
		screenWidth=Screen.width / factor;
		screenHeight=Screen.height / factor;
		blendMaterial.SetFloat("_LineSize", lineSize);
		blendMaterial.SetColor("_InColor", inColor);
		
		particlesRT = RenderTexture.GetTemporary(screenWidth, screenHeight, 0);
		
		// render particle image into the main image
		cam.targetTexture = particlesRT;
		cam.RenderWithShader(Shader1, string.Empty);
		// A null destination draws to the screen; texelOffset is always zero.
		Graphics.BlitMultiTap(particlesRT, null, blendMaterial,texelOffset);
		RenderTexture.ReleaseTemporary(particlesRT);
	}
}
