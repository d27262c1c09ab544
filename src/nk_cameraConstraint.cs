/*
 * Every frame, keeps this object at the camera's X and Z with Y zeroed, plus the pos offset;
 * without CameraObj it disables itself in Start.
 */
using UnityEngine;

public class nk_cameraConstraint : MonoBehaviour {

	public GameObject CameraObj=null;
	Transform camTransform,myTransform;
	public Vector3 	pos= new Vector3(0,0,0);

	// Use this for initialization
	void Start () {

		myTransform=gameObject.transform;
		if(CameraObj!=null){
			camTransform=CameraObj.transform;
		}
		else{
			enabled=false;
		}
	}

	void Update () {
		myTransform.position =new Vector3(camTransform.position.x,0,camTransform.position.z)+pos;
	}
}
