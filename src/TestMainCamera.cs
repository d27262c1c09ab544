/// <summary>
/// Runs after the attached camera renders. It draws only the "OffScreenPt" layer again, through a
/// disabled copy of the camera using HiddenReplaceShader, into a temporary texture shrunk by factor
/// (1136 by 640 at factor 2 gives 568 by 320). It then blits that texture through blendMaterial
/// with CompositeShader and releases it the same frame. Awake turns on the depth texture, and the
/// full-resolution pixel size is published as _CameraDepthTexture_Size. The pass is skipped when
/// the component is disabled, the object is inactive, or no replacement shader is set.
/// </summary>
public class TestMainCamera : UnityEngine.MonoBehaviour {
	public UnityEngine.Material blendMaterial;
	public UnityEngine.Shader HiddenReplaceShader;
	public UnityEngine.Shader CompositeShader;
	public UnityEngine.GameObject shaderCamera;
	public UnityEngine.Camera cam;
	public UnityEngine.RenderTexture particlesRT;
	public UnityEngine.RenderTexture source;
	public int factor = 2;

	private void Awake ()
	{
		camera.depthTextureMode = UnityEngine.DepthTextureMode.Depth;
	}

	private void OnPostRender ()
	{
		if (!enabled || !gameObject.active || !HiddenReplaceShader)
		{
			return;
		}
		particlesRT = UnityEngine.RenderTexture.GetTemporary(UnityEngine.Screen.width / factor, UnityEngine.Screen.height / factor, 0);
		if (!shaderCamera)
		{
			shaderCamera = new UnityEngine.GameObject("ShaderCamera", typeof(UnityEngine.Camera));
			shaderCamera.camera.enabled = false;
		}
		cam = shaderCamera.GetComponent<UnityEngine.Camera>();
		cam.CopyFrom(camera);
		cam.cullingMask = 1 << UnityEngine.LayerMask.NameToLayer("OffScreenPt");
		cam.backgroundColor = UnityEngine.Color.black;
		cam.clearFlags = UnityEngine.CameraClearFlags.SolidColor;
		cam.depthTextureMode = UnityEngine.DepthTextureMode.None;
		cam.targetTexture = particlesRT;
		cam.RenderWithShader(HiddenReplaceShader, "RenderType");
		UnityEngine.Shader.SetGlobalVector("_CameraDepthTexture_Size", new UnityEngine.Vector4(camera.pixelWidth, camera.pixelHeight, 0f, 0f));
		blendMaterial.shader = CompositeShader;
		UnityEngine.Vector2 offset = UnityEngine.Vector2.Scale(new UnityEngine.Vector2(0f, 0f), new UnityEngine.Vector2(UnityEngine.Screen.width, UnityEngine.Screen.height));
		UnityEngine.Graphics.BlitMultiTap(particlesRT, null, blendMaterial, offset);
		UnityEngine.RenderTexture.ReleaseTemporary(particlesRT);
	}
}
