using UnityEngine;

public class AdjustBirdTransform : MonoBehaviour {

	public bool size;
	public bool position; 

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void LateUpdate () {
		// Runs every frame after animation, so each enabled flag halves the current local scale or
		// position again on every frame.
		if(size)this.gameObject.transform.localScale *= 0.5f;
		if(position)this.gameObject.transform.localPosition *= 0.5f;
	}
}
