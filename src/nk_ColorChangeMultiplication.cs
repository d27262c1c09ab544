/// <summary>
/// Multiplies colors once in Start by RGBA for the first size entries of targetObj. Lights have
/// their color scaled, meshes their vertex colors on the instance mesh, and particle systems their
/// start color. Any other object has its material's _Color or _TintColor scaled, chosen by type at
/// the same index. size must not exceed either array's length (16 by default). An RGBA of (0.5, 1,
/// 1, 1) halves red.
/// </summary>
public class nk_ColorChangeMultiplication : UnityEngine.MonoBehaviour {
	private UnityEngine.Mesh mesh;
	private UnityEngine.Color[] RGB;
	private UnityEngine.Color materialRGB;
	public UnityEngine.Color RGBA = new UnityEngine.Color(1f, 1f, 1f, 1f);
	public int size = 1;
	public UnityEngine.GameObject[] targetObj = new UnityEngine.GameObject[16];
	public TYPE[] type = new TYPE[16];

	public enum TYPE
	{
		_Color = 0,
		_TintColor = 1,
	}

	private void Awake () {}

	private void Start ()
	{
		for (int i = 0; i < size; i++)
		{
			if (targetObj[i].GetComponent<UnityEngine.Light>())
			{
				targetObj[i].light.color *= RGBA;
			}
			else if (targetObj[i].GetComponent<UnityEngine.MeshFilter>())
			{
				mesh = targetObj[i].GetComponent<UnityEngine.MeshFilter>().mesh;
				mesh.MarkDynamic();
				RGB = mesh.colors;
				for (int j = 0; j < mesh.colors.Length; j++)
				{
					RGB[j] *= RGBA;
				}
				mesh.colors = RGB;
			}
			else if (targetObj[i].GetComponent<UnityEngine.ParticleSystem>())
			{
				targetObj[i].GetComponent<UnityEngine.ParticleSystem>().startColor *= RGBA;
			}
			else if (type[i] == TYPE._Color)
			{
				materialRGB = targetObj[i].renderer.material.GetColor("_Color");
				materialRGB *= RGBA;
				targetObj[i].renderer.material.SetColor("_Color", materialRGB);
			}
			else
			{
				materialRGB = targetObj[i].renderer.material.GetColor("_TintColor");
				materialRGB *= RGBA;
				targetObj[i].renderer.material.SetColor("_TintColor", materialRGB);
			}
		}
	}
}
