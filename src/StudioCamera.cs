using UnityEngine;

/// <summary>
/// スタジオ用調整カメラ
/// </summary>
public class StudioCamera : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
