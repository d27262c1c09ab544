/*
 * Spins the object about Y at 100 degrees per second, about 1.67 degrees per frame at 60 fps.
 */
using UnityEngine;

public class Rotate : MonoBehaviour {
	
	//角度
	Vector3 angle;
	
	void Start () {
		//角度初期値
		angle = this.transform.eulerAngles;
	}
	
	void Update () {
		//Y軸を1秒100度で回転
		angle.y += Time.deltaTime * 100;
		//回転角度を反映
		this.transform.eulerAngles = angle;
	}
}
