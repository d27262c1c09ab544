/*
 * After the first frame has finished rendering, finds the scene object named "Cam1" and keeps its
 * Camera.
 */
using UnityEngine;
using System.Collections;

public class Intro : MonoBehaviour {
    private Camera cam1;
    
	private IEnumerator Start() {
       yield return new WaitForEndOfFrame();
       cam1 = GameObject.Find("Cam1").GetComponent<Camera>();
	}
	
	private void Update() {
	
	}
}
