/*
 * Each frame sets the chosen local Euler axis to a random angle from 0 to 360 and keeps the other
 * two axes, so the object jitters on that axis.
 */
using UnityEngine;

public class nk_RandomRotAnimeEachFrame : MonoBehaviour {

	public enum eRot{x,y,z}
	public eRot rot = new eRot();
	float x;
	float y;
	float z;
	void Start () {
			
	}
	
	// Update is called once per frame
	void Update () {
		x=transform.localEulerAngles.x;
		y=transform.localEulerAngles.y;
		z=transform.localEulerAngles.z;
		switch (rot){
		case eRot.x:x= Random.value*360;
			break;
		case eRot.y:y= Random.value*360;
			break;
		case eRot.z:z= Random.value*360;
			break;
		}
		transform.localEulerAngles= new Vector3(x,y,z);
	}
}
