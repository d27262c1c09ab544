/*
 * Camera image effect that runs one material over the rendered frame with several optional inputs.
 * Awake registers a static Instance, subscribes to the high-quality-graphics option to rescale the
 * screen, and builds disabled helper cameras that copy the main camera; Start finds the sky-time
 * component. Each OnRenderImage checks support, pushes parameters, renders the needed helper
 * cameras into temporary textures and picks a shader pass: selection outline, heat haze, or the
 * plain pass offset by AirDistance. OnDestroy clears Instance and disposes the subscription.
 */
using UnityEngine;
using System;
using UniRx;
using Island;

[AddComponentMenu("Image Effects/nk_PostFX/nk_PostFX_FakeHDR")]
[RequireComponent(typeof(Camera))]
public class nk_PostFX_FakeHDR : PostEffectsBase
{
	/// <summary>
	/// Holds the last instance whose Awake ran; OnDestroy sets it back to null.
	/// </summary>
	public static nk_PostFX_FakeHDR Instance { get; private set; }

	/// <summary>
	/// Divisor applied to the stored original screen size; the resolution subscription sets it to 1
	/// or 2.
	/// </summary>
	public int resolutionFactor = 2;
	public GameObject lowerResolutionCamera;
	Camera cam;
	Vector2 originalScreenSize;
	[HideInInspector]
	public  Material material = null;
	public Shader shader = null;
	public Shader shaderNoDepth = null;
	public GameObject SkyAndLight;
	private nk_Island_SkyTime nk_Island_SkyTime;
	[Range(0.0f,2.0f)]
	public float tone = 1f;
	public RenderTexture rt0;
	/// <summary>
	/// Added to shader pass 0: it is 0 when the sky dome texture is rendered and 1 otherwise.
	/// </summary>
	int passOffs = 0;
	GlobalFog globalFog;
	[Range(1.0f,10.0f)]
	public float fakeHDRstrength = 2.0f;
	[Range(1.0f,10.0f)]
	public int bloomFactor = 4;
	[Range(0.0f,10.0f)]
	public float blurSize = 2.0f;
	[Range(1.0f,10.0f)]
	public int blurIterations = 3;
	[Range(0.0f,10.0f)]
	public float threshhold = 1.0f;
	/// <summary>
	/// Holds threshhold divided by fakeHDRstrength, recomputed every frame; for example, 1.0 / 2.0
	/// gives 0.5.
	/// </summary>
	float threshholdResults=0.0f;
	[Range(0.0f,10.0f)]
	public float intensity = 1.0f;
	[Range(0.0f,10.0f)]
	public float bloomStrength = 1.25f;
	RenderTexture rt1;
	RenderTexture rt2;
	int screenWidth;
	int screenHeight;
	[Range(0.0f,10.0f)]
	public float widthMod = 1.0f;
	int i = 0;
	[Tooltip("空気遠近")]
	public bool AirDistance=true;
	public bool hardShadow=true;
	public bool cameraDepth=true;
	public bool selectionShader=false;
	GameObject skyDomeCamera;
	Camera skyDomeCam;
	public RenderTexture skyDomeRT;
	GameObject DepthCamera;
	Camera DepthCam;
	public RenderTexture DepthRT;
	nk_Island_DepthCam nk_Island_DepthCam;
	public Shader DepthCamShader = null;
	GameObject selectionCamera;
	Camera selectionCam;
	public RenderTexture selectionRT;
	/// <summary>
	/// Divisor for the size of the selection and heat-haze textures; with 2, a 1920x1080 source
	/// gives 960x540.
	/// </summary>
	public int selectionfactor=2;
	public float lineSize = 0.5f;
	public Color inColor = new Color(1.0f,0.0f,0.0f,0.5f);
	public bool heatHazeShader=false;
	public bool heatHazeDepthShader=false;
	public Texture2D heatHaze;
	[Range(0.0f,2.0f)]
	public float heatHazeVal = 1f;
	/// <summary>
	/// Set in Awake when the device reports one specific graphics device name; it switches to
	/// shaderNoDepth and adds the depth camera.
	/// </summary>
	bool Tegra3=false;

	IDisposable resolutionDisposable;
	
	void Awake ()
	{
		if (SystemInfo.graphicsDeviceName == "NVIDIA Tegra 3") {
			Tegra3=true;
		}
		Instance = this;
		// Each value from the option stream picks the factor: 1 keeps the full original size, and
		// any other value halves it, so 1280x720 becomes 640x360 fullscreen.
		resolutionDisposable= Island.OptionManager.Instance.HighQualityGraphic
			.Subscribe( (value)=>
			{
				if (value == 1) {
					resolutionFactor=1;
				}
				else {
					resolutionFactor=2;
				}
				Vector2 o=Island.GameManager.OriginalScreenSize;
				Screen.SetResolution(((int)o.x/resolutionFactor), ((int)o.y/resolutionFactor), true);
			});
		// Helper cameras start disabled, so they draw only when Render is called on them. CopyFrom
		// gives them the main camera's settings before each one overrides its mask, clear colour
		// and depth mode.
		lowerResolutionCamera = new GameObject("lowerResolutionCamera", typeof(Camera));
		lowerResolutionCamera.camera.enabled = false;
		lowerResolutionCamera.transform.parent = transform;
		cam = lowerResolutionCamera.GetComponent<Camera> ();
		cam.CopyFrom (camera);
		cam.backgroundColor = Color.black;
		cam.clearFlags = CameraClearFlags.SolidColor;
		cam.depthTextureMode = DepthTextureMode.Depth;
		cam.targetTexture = rt0;
		lowerResolutionCamera.AddComponent ("GUILayer");
		lowerResolutionCamera.AddComponent ("FlareLayer");
		if (Tegra3) {
			shader=shaderNoDepth;

			DepthCamera = new GameObject ("DepthCamera", typeof(Camera));
			DepthCamera.camera.enabled = false;
			DepthCamera.transform.parent = transform;
			DepthCam = DepthCamera.GetComponent<Camera> ();
			DepthCam.CopyFrom (camera);
			// Clearing the FX layer bit keeps that layer out of the depth render.
			DepthCam.cullingMask &= ~(1 << LayerMask.NameToLayer ("FX"));
			DepthCam.backgroundColor = Color.black;
			DepthCam.clearFlags = CameraClearFlags.SolidColor;
			DepthCam.depthTextureMode = DepthTextureMode.None;
			nk_Island_DepthCam= DepthCamera.AddComponent<nk_Island_DepthCam>();
			nk_Island_DepthCam.DepthCamShader = DepthCamShader;
		}
		// When the main camera has a GlobalFog, a copy with the same fog shader goes on the
		// low-resolution camera and the original is disabled, so cameraDepth toggles the copy.
		if (GetComponent<GlobalFog>()) {
			globalFog = lowerResolutionCamera.AddComponent<GlobalFog> ();
			globalFog.fogShader=GetComponent<GlobalFog>().fogShader;
			GetComponent<GlobalFog>().enabled=false;
		}
		skyDomeCamera = new GameObject ("SkyDomeCamera", typeof(Camera));
		skyDomeCamera.camera.enabled = false;
		skyDomeCamera.transform.parent = transform;
		skyDomeCam = skyDomeCamera.GetComponent<Camera> ();
		skyDomeCam.CopyFrom (camera);
		// Draws only the skyDome layer, which OnRenderImage captures at 10x10 as _SkyDome.
		skyDomeCam.cullingMask = 1 << LayerMask.NameToLayer ("skyDome");
		skyDomeCam.backgroundColor = Color.black;
		skyDomeCam.clearFlags = CameraClearFlags.SolidColor;
		skyDomeCam.depthTextureMode = DepthTextureMode.None;
		selectionCamera = new GameObject ("SelectionCamera", typeof(Camera));
		selectionCamera.camera.enabled = false;
		selectionCamera.transform.parent = transform;
		selectionCam = selectionCamera.GetComponent<Camera> ();
		selectionCam.CopyFrom (camera);
		// Draws only the Selection layer, which feeds the outline pass 5.
		selectionCam.cullingMask = 1 << LayerMask.NameToLayer ("Selection");
		selectionCam.backgroundColor = Color.black;
		selectionCam.clearFlags = CameraClearFlags.SolidColor;
		selectionCam.depthTextureMode = DepthTextureMode.None;
	}
	
	void Start ()
	{
		// Without SkyAndLight the sky-time reference stays null, and OnRenderImage skips pushing
		// the HDR strength and shadow flag.
		if (SkyAndLight) {
			nk_Island_SkyTime=SkyAndLight.GetComponent<nk_Island_SkyTime> ();
		}
	}
	
	bool CheckResources ()
	{
		// Creates or reuses the material for the current shader; if the base class reports no
		// support, it reports auto-disable and OnRenderImage copies the frame unchanged.
		CheckSupport (false);
		material = CheckShaderAndCreateMaterial (shader, material);
		if (!isSupported)
			ReportAutoDisable ();
		return isSupported;
	}
	
	void OnDisable ()
	{
		// Destroys the material built by CheckResources when the component is disabled.
		if (material)
			DestroyImmediate (material);
	}
	
	void OnRenderImage (RenderTexture source, RenderTexture destination)
	{
		if (CheckResources () == false) {
			Graphics.Blit (source, destination);
			return;
		} else if (nk_Island_SkyTime) {
			// Pushes the HDR strength and the hardShadow flag to the sky-time component each
			// frame.
			nk_Island_SkyTime.LightIntensity_FakeHDR=fakeHDRstrength;
			nk_Island_SkyTime.hardShadow=hardShadow;

		}
		threshholdResults = threshhold / fakeHDRstrength;
		// _Parameter packs blur width (blurSize times widthMod), zero, the scaled threshold and
		// intensity; with the defaults this is 2, 0, 0.5, 1.
		material.SetVector ("_Parameter", new Vector4 (blurSize * widthMod, 0.0f, threshholdResults, intensity));
		source.filterMode = FilterMode.Bilinear;
		// With cameraDepth off, the fog copy and the low-resolution camera's depth texture are
		// turned off; with it on, the fog copy is re-enabled and the size comes from bloomFactor.
		if (cameraDepth==false) {
			if (globalFog) globalFog.enabled=false;
			cam.depthTextureMode = DepthTextureMode.None;
		}
		else {
			if (globalFog) globalFog.enabled=true;
			screenWidth = source.width / bloomFactor;
			screenHeight = source.height / bloomFactor;
		}
		// With AirDistance on, the skyDome layer is rendered into a 10x10 temporary and bound as
		// _SkyDome with passOffs 0; with it off, pass 1 is used without a sky texture.
		if (AirDistance==true) {
			passOffs=0;
			skyDomeCam.fieldOfView=camera.fieldOfView;
			skyDomeRT = RenderTexture.GetTemporary (10, 10, 0, source.format);
			skyDomeCam.targetTexture = skyDomeRT;
			skyDomeCam.Render ();
			RenderTexture.ReleaseTemporary (skyDomeRT);
			material.SetTexture ("_SkyDome", skyDomeRT);
		} else {
			passOffs=1;
		}
		material.SetFloat ("_Tone", tone);		
		// Pass choice: with selection on, pass 5 draws an outline. Otherwise, heat haze with a
		// non-zero strength draws the source through pass 0+passOffs into a reduced texture, then
		// onto the destination through pass 7 (with depth) or pass 6. Every other case uses pass
		// 0+passOffs directly.
		if (!selectionShader) {
			material.SetTexture ("_HeatHaze", heatHaze);
			if (heatHazeShader || heatHazeDepthShader) {
				if (heatHazeVal != 0.0f) {
					material.SetFloat ("_HeatHazeVal", heatHazeVal);
					screenWidth = source.width / selectionfactor;
					screenHeight = source.height / selectionfactor;
					selectionRT = RenderTexture.GetTemporary (screenWidth, screenHeight, 0, source.format);
					Graphics.Blit (source, selectionRT, material, 0 + passOffs);
					if (heatHazeDepthShader) {
						if(Tegra3){
							// On that device, depth comes from the extra camera at half the
							// reduced size, with a 16-bit depth buffer; for example, 960x540
							// becomes 480x270. The result is bound as _DepthTex.
							DepthCam.fieldOfView = camera.fieldOfView;
							DepthRT = RenderTexture.GetTemporary ((screenWidth/2), (screenHeight/2), 16, source.format);
							DepthCam.targetTexture = DepthRT;
							DepthCam.Render ();
							RenderTexture.ReleaseTemporary (DepthRT);		
							material.SetTexture ("_DepthTex", DepthRT);
						}
						Graphics.Blit (selectionRT, destination, material, 7);
					} else {
						Graphics.Blit (selectionRT, destination, material, 6);
					}
					RenderTexture.ReleaseTemporary (selectionRT);
				} else {
					Graphics.Blit (source, destination, material, 0 + passOffs);
				}
			} else {
				Graphics.Blit (source, destination, material, 0 + passOffs);
			}
		} else {
			// The Selection layer is rendered at the source size divided by selectionfactor, then
			// pass 5 draws the outline using _LineSize and _InColor.
			screenWidth = source.width / selectionfactor;
			screenHeight = source.height / selectionfactor;

			selectionCam.fieldOfView=camera.fieldOfView;
			material.SetFloat ("_LineSize", lineSize);
			material.SetColor ("_InColor", inColor);
			selectionRT = RenderTexture.GetTemporary (screenWidth, screenHeight, 0, source.format);
			selectionCam.targetTexture = selectionRT;
			selectionCam.Render ();
			RenderTexture.ReleaseTemporary (selectionRT);		
			material.SetTexture ("_Selection", selectionRT);
			Graphics.Blit (source, destination, material, 5);
		}
		RenderTexture.ReleaseTemporary (rt1);
	}
	/// <summary>
	/// Clears Instance, disposes the resolution subscription, and discards the contents of any
	/// textures still referenced before dropping the references.
	/// </summary>
	void OnDestroy(){
		Instance=null;
		if (resolutionDisposable != null) {
				resolutionDisposable.Dispose();
		}
		if (rt0 != null) {
			rt0.DiscardContents(true,true);
		}
		if (rt1 != null) {
			rt1.DiscardContents(true,true);
		}
		if (rt2 != null) {
			rt2.DiscardContents(true,true);
		}
		if (selectionRT != null) {
			selectionRT.DiscardContents(true,true);
		}
		if (skyDomeRT != null) {
			skyDomeRT.DiscardContents(true,true);
		}
		rt1=rt2=selectionRT=skyDomeRT=null;
		material=null;
		shader=null;
	}
}
