/*
 * Renders a single snapshot of the scene from a given pose into a temporary RenderTexture.
 * RenderToTarget activates the camera object, moves it, allocates the texture and stores a
 * callback; the first OnPostRender afterwards hands the texture to that callback one frame later
 * and clears it. CleanUp must follow to release the texture and deactivate the object. FadeInFx
 * wraps this cycle for a UITexture, fading it in and cleaning up afterwards.
 */
using UnityEngine;
using System;
using UniRx;

namespace Island.Tutorial{
/*Backgroundの仕組み
 * Backgroundcameraから見える専用のcamera(depth100)を用意
 * {FOREGROUND-VIEW => FOREGROUND-CAMERA - rendertexture - BACKGROUND-CAMERA => BACKGROUND-VIEW}
 */
[RequireComponent(typeof(Camera))]
public class BackgroundRender : MonoBehaviour {
	UITexture targettexture;
	[SerializeField][Range(1,10)] int scale = 1;
	public bool andfadein = false;
	public static BackgroundRender Instance{ get; private set; }
	public System.Action<RenderTexture> onfinished;
	public RenderTexture texture{ get; private set; }
	GlobalFog fog;
	GlobalFog originalfog;
	public bool Fog{
		get{
			if(fog != null)return fog.enabled;
			return false;
		}
		set{
			if(fog != null)fog.enabled = value;
		}
	}
	CompositeDisposable disposablesondestroy = new CompositeDisposable();

	void Awake(){
		Instance = this;
	}

	void Start(){
		var lowerResolutionCamera = gameObject.FindDeep("lowerResolutionCamera");
		if(lowerResolutionCamera != null){
			fog = lowerResolutionCamera.GetComponent<GlobalFog>();
			// Fog starts off, so RenderToTarget keeps lowerResolutionCamera inactive unless Fog is
			// set true later.
			Fog = false;
			lowerResolutionCamera.SetActive(false);
		}
		gameObject.SetActive(false);
	}

	void LateUpdate(){
		//ほんとは処理重いので、やらないままにしたい。
	}

	public BackgroundRender SetPosRot(PosRot posrot){
		this.transform.position = posrot.position;
		this.transform.eulerAngles = posrot.eulerangles;
		return this;
	}


	public void RenderToTarget(PosRot posrot, System.Action<RenderTexture> onfinished){
		var lowerResolutionCamera = gameObject.FindDeep("lowerResolutionCamera");
		gameObject.SetActive(true);
		lowerResolutionCamera.SetActive(Fog);
		SetPosRot(posrot);
		// Size is the screen divided by scale, e.g. 1920x1080 with scale 2 gives 960x540, with a
		// 16-bit depth buffer.
		texture = RenderTexture.GetTemporary(Screen.width/scale, Screen.height/scale, 16);
		texture.enableRandomWrite = false;
		camera.targetTexture = texture;
		this.onfinished = onfinished;
	}

	public void CleanUp(){
		RenderTexture.ReleaseTemporary(texture);
		texture = null;
		camera.targetTexture = null;
		gameObject.SetActive(false);
	}

	void OnPostRender(){
		// OnPostRender fires every rendered frame while active; the null check limits delivery to
		// frames after RenderToTarget.
		if(onfinished == null)return;
		Observable.Return(Unit.Default).DelayFrame(1).Subscribe(_=>{
			onfinished.Call(texture);
			onfinished = null;
		}).AddTo(disposablesondestroy);
	}

	void OnDestroy(){
		Instance = null;
		disposablesondestroy.Dispose();
	}
}

public static class BackgroundRenderExtention{
	public static IObservable<Unit> FadeInFx(this UITexture target, PosRot posrot){
		var whenRenderd = new Subject<Unit>();
		var manager = BackgroundRender.Instance;
		Debug.Log(manager);
		// Without an instance the target is left untouched and the observable emits at once.
		if(manager == null)return Observable.Return(Unit.Default);
		manager.RenderToTarget(posrot, Tex=>{
			target.mainTexture = Tex;
			whenRenderd.OnNext(Unit.Default);
			// Subscribers see OnNext when the snapshot is assigned and completion only after the
			// fade ends and the texture has been released.
			target.PlayAlphaForward(()=>{
				target.mainTexture = null;
				whenRenderd.OnCompleted();
				manager.CleanUp();
			});
		});
		return whenRenderd.AsObservable().DelayFrame(1);//理由は不明だけれど、DelayFrame(1)が必要。またTextureのクリーンアップにも必要。
	}
}
}
