/*
 * Randomly yaws the object at start by 0, 90, 180 or 270 degrees.
 */
using UnityEngine;

public class nk_Island_FacilitiesRandomRot : MonoBehaviour {
	
	// Use this for initialization
	void Start () {
		transform.localRotation = Quaternion.Euler(new Vector3(0,Random.Range(0,4)*90,0));
	}
	
	
}
