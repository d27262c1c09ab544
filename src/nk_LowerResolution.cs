/*
 * Halves the screen resolution once at load, in full screen. For example, 1920x1080 becomes
 * 960x540.
 */
using UnityEngine;

public class nk_LowerResolution : MonoBehaviour {

	private int width;
	private int height;
	
	void Awake () {
    	width = Screen.width;
		height = Screen.height;
		Screen.SetResolution(width / 2, height / 2, true);
	}
}
