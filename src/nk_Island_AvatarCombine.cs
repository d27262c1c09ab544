/*
 * Loads the avatar's part prefabs and face textures from the Avatars bundle and merges every part
 * mesh into one mesh on this object's SkinnedMeshRenderer. It then colours that material and sets
 * the face material's part textures and colours. With RunMeshCombineOnStart set, Start runs the
 * whole chain; otherwise a caller starts MeshCombine.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Island;
using System.Linq;

/// <summary>
/// Builds the avatar as one mesh: the part prefabs named by the ids are loaded from the "Avatars"
/// bundle, as nk_Island_AvatarMake loads them, and their meshes are combined onto this object's
/// SkinnedMeshRenderer; the face part textures and the colours go on the face material.
/// </summary>
public class nk_Island_AvatarCombine : MonoBehaviour {

	public bool RunMeshCombineOnStart = true;
	public string faceItemID, headItemID, hairID, topID, bottomID, shoesID, handsID;
	public string faceEyesID, faceEyebrowsID, faceMouthID;
	public Color skinColor = new Color(0.95f, 0.8f, 0.7f, 1f);
	public Color eyeColor = new Color(0f, 0.5f, 1f, 1f);
	public Color hairColor = new Color(0.4f, 0.3f, 0.2f, 1f);

	IEnumerator Start () {
		if (RunMeshCombineOnStart) yield return StartCoroutine(MeshCombine());
	}

	static IEnumerator Load (List<string> paths) {
		// SingleOrDefault gives null when no bundle is named Avatars and throws when more than one
		// is.
		yield return Pool.CreateTempCacheFromBundleCoroutine(Pool.AssetBundles.SingleOrDefault(m => m.name == "Avatars"), paths.ToArray());
	}

	public IEnumerator MeshCombine () {
		var paths = new List<string>();
		foreach (var id in new[] { faceItemID, headItemID, hairID, topID, bottomID, shoesID, handsID })
			if (!string.IsNullOrEmpty(id)) paths.Add("Avatars/Avatar/" + id);
		yield return StartCoroutine(Load(paths));

		var combine = new List<CombineInstance>();
		foreach (var path in paths) {
			var part = Pool.LoadFromBundle<GameObject>(path);
			if (part == null) continue;
			foreach (var mf in part.GetComponentsInChildren<MeshFilter>(true))
				if (mf.sharedMesh != null) combine.Add(new CombineInstance { mesh = mf.sharedMesh, transform = mf.transform.localToWorldMatrix });
		}
		var mesh = new Mesh();
		// The two true flags merge all parts into a single submesh and apply each instance's
		// matrix.
		mesh.CombineMeshes(combine.ToArray(), true, true);
		var smr = GetComponent<SkinnedMeshRenderer>();
		if (smr == null) smr = gameObject.AddComponent<SkinnedMeshRenderer>();
		smr.sharedMesh = mesh;
		// Renderer.material gives this renderer its own material copy, so these colours do not
		// change other avatars.
		smr.material.SetColor("_SkinColor", skinColor);
		smr.material.SetColor("_HairColor", hairColor);
		yield return StartCoroutine(MakeFaceTexture());
	}

	public IEnumerator MakeFaceTexture () {
		Transform face = transform.Find("joint/jt_pelvis/jt_spine/jt_head/loc_face/face");
		if (face == null || face.renderer == null) yield break;
		var ids = new[] { faceEyebrowsID, faceEyesID, faceMouthID };
		var names = new[] { "_EyebrowsTex", "_EyesTex", "_MouthTex" };
		var paths = new List<string>();
		foreach (var id in ids) if (!string.IsNullOrEmpty(id)) paths.Add("Avatars/Face/" + id);
		yield return StartCoroutine(Load(paths));

		Material m = face.renderer.material;
		for (int i = 0; i < ids.Length; i++)
			if (!string.IsNullOrEmpty(ids[i])) m.SetTexture(names[i], Pool.LoadFromBundle<Texture2D>("Avatars/Face/" + ids[i]));
		m.SetColor("_SkinColor", skinColor);
		m.SetColor("_HairColor", hairColor);
		m.SetColor("_EyeColor", eyeColor);
	}
}
