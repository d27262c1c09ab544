using UnityEngine;

/// <summary>
/// Base of the art team's avatar builders (nk_Island_AvatarMake).
/// </summary>
public class nk_Island_Avatar : MonoBehaviour {

	/// <summary>
	/// Texture offset of the eyebrows for an eyes part id: 0, the eyebrows stay where the face texture has them.
	/// </summary>
	protected float EyebrowsOffset (string eyesID) {
		return 0f;
	}
}
