using UnityEngine;

/// <summary>
/// Removes its own object a set number of seconds after it starts.
/// </summary>
public class Kill : MonoBehaviour {
	
	public float duration;
	// Use this for initialization
	void Start () {
		Destroy(gameObject, duration);
	}
}
