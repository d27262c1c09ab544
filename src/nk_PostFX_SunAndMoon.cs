/*
 * Bloom-style image effect for the SunAndMoon layer. Start creates the material and a child camera
 * that draws only that layer. Each OnRenderImage renders that layer with the replacement shader at
 * screen size divided by factor, blurs it blurIterations times with passes 2 and 3 plus passOffs,
 * binds the result as _Bloom and composites it over the source with pass 0.
 */
using UnityEngine;

[AddComponentMenu ("Image Effects/nk_PostFX/nk_PostFX_SunAndMoon")]
[RequireComponent(typeof(Camera))]
public class nk_PostFX_SunAndMoon : MonoBehaviour
{
	[HideInInspector]
	public Material material = null;
	GameObject shaderCamera;
	Camera cam;
	public RenderTexture rt;
	Vector2 texelOffset;
	int screenWidth;
	int screenHeight;
	public RenderTexture rt2;
	int i = 0;
	public int passOffs = 0;
	/// <summary>
	/// Downscale divisor for the bloom texture; 4 turns 1920x1080 into 480x270.
	/// </summary>
	public int factor = 4;
	public Shader shader = Shader.Find ("Hidden/nk_PostFX/nk_PostFX_SunAndMoon1");
	public float blurSize = 3.0f;
	public float threshhold = 0.25f;
	public float intensity = 0.75f;
	public int blurIterations = 1;
	public float widthMod = 0.5f;
	
	void Awake ()
	{
		camera.depthTextureMode = DepthTextureMode.Depth;
	}
	
	void Start ()
	{
		material = new Material(shader);

		shaderCamera = new GameObject ("ShaderCamera(SunAndMoon)", typeof(Camera));
		shaderCamera.transform.parent = transform;
		cam = shaderCamera.GetComponent<Camera> ();
		cam.CopyFrom (camera);
		// The child camera draws only the SunAndMoon layer onto black.
		cam.cullingMask = 1 << LayerMask.NameToLayer ("SunAndMoon");
		cam.backgroundColor = Color.black;
		cam.clearFlags = CameraClearFlags.SolidColor;
		cam.depthTextureMode = DepthTextureMode.None;

		cam.targetTexture = rt;
		screenWidth=Screen.width / factor;
		screenHeight=Screen.height / factor;
		
		Shader.SetGlobalVector ("_CameraDepthTexture_Size", new Vector4 (camera.pixelWidth, camera.pixelHeight, 0, 0));
		texelOffset = Vector2.Scale (new Vector2 (0.0f, 0.0f), new Vector2 ((float)Screen.width, (float)Screen.height));
	}
	
	void OnRenderImage (RenderTexture source, RenderTexture destination)
	{
		screenWidth=Screen.width / factor;
		screenHeight=Screen.height / factor;
		material.SetVector ("_Parameter", new Vector4 (blurSize * widthMod, 0.0f, threshhold, intensity));
		source.filterMode = FilterMode.Bilinear;
		rt = RenderTexture.GetTemporary (screenWidth, screenHeight, 0);
		rt.filterMode = FilterMode.Bilinear;
		cam.targetTexture = rt;
		cam.RenderWithShader (shader, null);
		for (i = 0; i < blurIterations; i++) 
		{
			// Each iteration widens the blur by one: with blurSize 3 and widthMod 0.5, iteration 0
			// uses 1.5 and iteration 1 uses 2.5.
			material.SetVector ("_Parameter", new Vector4 (blurSize * widthMod + (i*1.0f), 0.0f, threshhold, intensity));		
			rt2 = RenderTexture.GetTemporary (screenWidth, screenHeight, 0);		
			rt2.filterMode = FilterMode.Bilinear;
			// Two passes per iteration ping-pong through fresh temporaries, and each source is
			// released right after use, so only one texture survives the loop.
			Graphics.Blit (rt, rt2, material, 2 + passOffs);
			RenderTexture.ReleaseTemporary (rt);
			rt = rt2;											 
			rt2 = RenderTexture.GetTemporary (screenWidth, screenHeight, 0);		
			rt2.filterMode = FilterMode.Bilinear;
			Graphics.Blit (rt, rt2, material, 3 + passOffs);
			RenderTexture.ReleaseTemporary (rt);
			rt = rt2;					
		}
		material.SetTexture ("_Bloom", rt);	
		Graphics.Blit (source, destination, material, 0);
		RenderTexture.ReleaseTemporary (rt);
	}
}
