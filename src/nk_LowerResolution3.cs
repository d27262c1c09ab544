/*
 * On every rendered image, asks for the start-up screen size divided by factor, then copies the
 * image through unchanged.
 */
using UnityEngine;

public class nk_LowerResolution3 : MonoBehaviour {

	private int width;
	private int height;
	
	public int factor = 4;
	
	void Start () {
    	width = Screen.width;
		height = Screen.height;
		
	}
	
	void OnRenderImage(RenderTexture source, RenderTexture destination) {
		// Width and height are fixed in Start, so each call requests the same size. For example,
		// 1920 / 4 is 480 in integer division.
		Screen.SetResolution(width / factor, height / factor, true);
		Graphics.Blit(source, destination);
		print (camera.depth);
	}

}
