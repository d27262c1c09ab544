/*
 * Scales the TrailRenderer's start and end widths once by the object's world X scale, so a
 * 0.5-wide trail under scale 2 becomes 1.
 */
using UnityEngine;

public class nk_Trail_Scale_x : MonoBehaviour {
	void Awake(){
		gameObject.GetComponent<TrailRenderer>().startWidth *= gameObject.transform.lossyScale.x;
		gameObject.GetComponent<TrailRenderer>().endWidth *= gameObject.transform.lossyScale.x;
	}
}
