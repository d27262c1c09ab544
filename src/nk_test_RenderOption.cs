/*
 * Test hooks for render options: Shadow and Depth each flip one flag on the FakeHDR component of
 * the same object, found in Start, and OnRenderImage reads the flags on the next frame.
 */
using UnityEngine;

public class nk_test_RenderOption : MonoBehaviour {
	nk_PostFX_FakeHDR nk_PostFX_FakeHDR;
	// Use this for initialization
	void Start () {
		nk_PostFX_FakeHDR=GetComponent<nk_PostFX_FakeHDR>();
	}


	public void Shadow(){
		if(nk_PostFX_FakeHDR.hardShadow){
			nk_PostFX_FakeHDR.hardShadow=false;
		}else{
			nk_PostFX_FakeHDR.hardShadow=true;
		}
	}

	public void Depth(){
		if(nk_PostFX_FakeHDR.cameraDepth){
			nk_PostFX_FakeHDR.cameraDepth=false;
		}
		else{
			nk_PostFX_FakeHDR.cameraDepth=true;
		}
	}
}
