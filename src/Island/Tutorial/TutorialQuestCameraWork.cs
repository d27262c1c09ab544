/*
 * Drives scripted tutorial camera moves by reparenting the main camera under a generated
 * "cameraParent" rig and moving that rig. MakeCameraWorkReady must run first. It caches the
 * camera's parent, local pose and field of view plus the local player's pose, then disables the
 * tracking camera and cut manager. ResetImmediately later restores those caches and re-enables
 * both. In between, the movement methods tween or step the rig and return observables that emit
 * once on completion, so steps can be chained. Image effects on the camera start disabled and are
 * switched through setters or the vortex methods.
 */
using UniRx;
using UnityEngine;
using System;
using Quest = Island.Quest;
using DG;
using DG.Tweening;
using System.Linq;
using Island;

namespace Island.Tutorial{
public class TutorialQuestCameraWork : MonoBehaviour
{
	public Quest.TrackingCamera trackingcamera;
	private CameraCutManager cameracutmgr;
	private Transform cacheTransform;

	public Transform mainquestcameraparent{get;private set;}
	/// <summary>
	/// World pose of the camera rig; GetPosRot returns the same values.
	/// </summary>
	public PosRot currentposrot{ 
		get{
			return new PosRot(this.mainquestcameraparent.transform.position,this.mainquestcameraparent.transform.eulerAngles);
		}
	}
	
	
	/////////NoiseFx
	private NoiseEffect noisefx;
	public bool NoiseFx{
		set{
			if(noisefx != null)
				noisefx.enabled = value;
		}
	}

	/////////GrayscaleFx
	private GrayscaleEffect gsf;
	public bool GrayScaleFx{
		set{
			if(gsf != null)
				gsf.enabled = value;
		}
	}

	/////////JitterFx
	private JitterMotion tebure;

	////DOF
	DepthOfField34 dof;
	
	/////////VortexFx
	private VortexEffect vortexfx;
	private UniRx.CompositeDisposable vortexdis = new UniRx.CompositeDisposable();
	
	/// <summary>
	/// Both vortex methods return at once unless this is true.
	/// </summary>
	private bool enableImageEffect;

	private bool iscameracutmgr{
		set{
			if(cameracutmgr != null)
				cameracutmgr.enabled = value;
			
		}
	}
	private Quest.InputManager questInputManager;
	
	public Transform mainquestcamera{get;private set;}
	public PosRot currentmaincamposrot{
		get{
			return new PosRot(mainquestcamera.position,mainquestcamera.eulerAngles);
		}
	}
	
	
	private CompositeDisposable disposablesOnDestroy = new CompositeDisposable();
	
	public static TutorialQuestCameraWork Instance
	{
		get; private set;
	}
	
	private void Awake(){
		trackingcamera = FindObjectOfType<Quest.TrackingCamera>();
		cameracutmgr = FindObjectOfType<CameraCutManager>();
		mainquestcamera = Camera.main.gameObject.transform;
		// The camera is placed under this rig only by SavePosRot.
		this.mainquestcameraparent = new GameObject("cameraParent").transform;
		
		this.noisefx = this.mainquestcamera.GetComponent<NoiseEffect>();
		this.NoiseFx = false;
		
		tebure = this.mainquestcamera.GetComponent<JitterMotion>();
		tebure.enabled = false;
		
		
		gsf = mainquestcamera.GetComponent<GrayscaleEffect>();
		GrayScaleFx = false;


		
		vortexfx = mainquestcamera.GetComponent<VortexEffect>();
		if(vortexfx != null)
			vortexfx.enabled = false;
		
		Instance = this;
	}
	
	void Start()
	{
	}
	
	/// <summary>
	/// Applies the pose at once and returns an already-completed observable, so this step can sit
	/// in a chain with the tweened steps.
	/// </summary>
	public IObservable<Unit> SetTransform(PosRot posrot){
		
		this.mainquestcameraparent.position = posrot.position;
		this.mainquestcameraparent.eulerAngles = posrot.eulerangles;
		
		return Observable.Return(Unit.Default);
	}
	

	
	public void ChangeJitterSetting(int mode = 0)
	{
		
		// Any mode other than Off enables jitter. Only Setting1 and Setting2 also switch the
		// preset; other values keep the current one.
		this.tebure.enabled = mode == (int)JiiterMode.Off ? false:true;
		
		if(mode == (int)JiiterMode.Setting2)
		{
			this.tebure.Setting2();
		}else if(mode == (int)JiiterMode.Setting1)
		{
			this.tebure.Setting1();
			
		}
		
	}
	
	/// <summary>
	/// Returns the rig so callers can animate it directly; ResetImmediately depends on the values
	/// cached here.
	/// </summary>
	public Transform MakeCameraWorkReady()
	{
		this.SavePosRot();
		
		this.trackingcamera.enabled = false;
		this.iscameracutmgr = false;
		
		return this.mainquestcameraparent;
	}
	
	
	/// <summary>
	/// The spline passes through from at the start and to at the end, with fromfrom and toto only
	/// shaping the tangents; the rig first snaps to from.
	/// </summary>
	public IObservable<Unit> CatmullRomCameraTransform(PosRot fromfrom,PosRot from,PosRot to,PosRot toto,float duration = 1.0f,bool rotationtoo = false)
	{
		var subject = new Subject<Unit>();
		
		//カメラ位置
		this.mainquestcameraparent.transform.position = from.position;
		this.mainquestcameraparent.transform.eulerAngles = from.eulerangles;
		// Added to disposablesOnDestroy, so destroying this component stops the move, and the
		// returned observable then never emits.
		Util.WhileElapsed(duration)
		.Subscribe(elapsed=>{
			this.mainquestcameraparent.position = this.CatmullRom(fromfrom.position,from.position,to.position,toto.position,elapsed / duration);
			if(rotationtoo){
				// Euler angles are interpolated per component as plain numbers.
				this.mainquestcameraparent.eulerAngles = this.CatmullRom(fromfrom.eulerangles,from.eulerangles,to.eulerangles,toto.eulerangles,elapsed / duration);
			}
		},
		()=>{
			// Evaluated at t = 1 on completion so the rig lands exactly on to, whatever fraction
			// the last elapsed tick reached.
			this.mainquestcameraparent.position = this.CatmullRom(fromfrom.position,from.position,to.position,toto.position,duration / duration);
			if(rotationtoo){
				this.mainquestcameraparent.eulerAngles = this.CatmullRom(fromfrom.eulerangles,from.eulerangles,to.eulerangles,toto.eulerangles,duration / duration);
			}
			subject.OnNext(Unit.Default);
			subject.OnCompleted();
		}
		).AddTo(this.disposablesOnDestroy);
		
		if(rotationtoo == false)
		{
			// Without rotationtoo, the rotation tweens linearly to to.eulerangles over the same
			// duration, separately from the position stream.
			this.mainquestcameraparent.transform.DORotate(to.eulerangles,duration,true).SetEase(Ease.Linear).SetAutoKill(true).OnComplete(()=>{
				
			});
		}
		return subject.AsObservable();
	}

	/// <summary>
	/// Cubic Hermite form of a Catmull-Rom segment with tangents half the neighbour differences; it
	/// returns p1 at t = 0 and p2 at t = 1. For 1D points 0, 0, 1, 1 both tangents are 0.5, and t =
	/// 0.5 gives -0.125 + 0.375 + 0.25 + 0 = 0.5.
	/// </summary>
	private Vector3 CatmullRom(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
	{
		var v0=( p2-p0 )*0.5f;
		var v1=( p3-p1 )*0.5f;
		return (2f*p1-2f*p2+v0+v1)*Mathf.Pow(t,3f)+(-3f*p1+3f*p2-2f*v0-v1)*Mathf.Pow(t,2f)+v0*t+p1;
	}
	
	public IObservable<Unit> MoveCameraTransform(PosRot from,PosRot To,float duration = 1.0f){
		
		var subject = new Subject<Unit>();
		
		//カメラ位置
		this.mainquestcameraparent.transform.position = from.position;
		this.mainquestcameraparent.transform.eulerAngles = from.eulerangles;
		
		// Position and rotation tween linearly over the same duration; only the rotation tween
		// signals completion.
		this.mainquestcameraparent.transform.DOMove(To.position,duration,false).SetEase(Ease.Linear).SetAutoKill(true);
		//カメラ回転
		this.mainquestcameraparent.transform.DORotate(To.eulerangles,duration,true).SetEase(Ease.Linear).SetAutoKill(true)
		.OnComplete(()=>{
			subject.OnNext(Unit.Default);
			subject.OnCompleted();
		});
		
		return subject.AsObservable();
	}
	
	public void attachCameraOnHeadOf(Quest.Player player)
	{
		// The head bone is looked up on Quest.Player.LocalPlayer under its MeshParent object. The
		// rig is parented to it 0.2 units along local z, with a roll that depends on the user's
		// recorded gender.
		GameObject head = Quest.Player.LocalPlayer.gameObject.FindDeep ("MeshParent",true);
		Transform headParent = Island.Util.FindChild(head.transform,"jt_head");
		mainquestcameraparent.parent = headParent;
		mainquestcameraparent.transform.localPosition = new Vector3(0f,0f,0.2f);
		
		Debug.Log(Model.User.Instance.user_info.looks.sex);
		if(Model.User.Instance.user_info.looks.sex == Model.Gender.Female)
		{
			mainquestcameraparent.transform.localRotation = Quaternion.Euler(0f,0f,93.5f);
		}else{
			mainquestcameraparent.transform.localRotation = Quaternion.Euler(0f,0f,90f);
		}
	}
	
	/// <summary>
	/// isplayertoo selects whether the local player's cached position and mesh rotation are also
	/// put back. The rig is detached last, which also undoes attachCameraOnHeadOf.
	/// </summary>
	public void ResetImmediately(bool isplayertoo = true)
	{
		this.ChangeJitterSetting((int)JiiterMode.Off);
		
		this.RestorePosRot(isplayertoo);
		this.tebure.enabled = false;
		
		this.trackingcamera.enabled = true;
		this.trackingcamera.ResetCameraRotation(true);
		
		this.iscameracutmgr = true;
		this.mainquestcameraparent.transform.parent = null;
	}
	
	
	public IObservable<Unit> RotateTo(Vector3 euler,float duration = 3.0f)
	{
		var subject = new Subject<Unit>();
		this.mainquestcameraparent.DORotate(euler,duration,true).SetAutoKill(true).SetEase(Ease.OutQuad).OnComplete(()=>{
			subject.OnNext(Unit.Default);
			subject.OnCompleted();
		});
		return subject.AsObservable();
	}
	public IObservable<Unit> LookAt(Transform target,float duration = 3.0f)
	{
		var subject = new Subject<Unit>();
		// Aims at the target's position as read at call time; later target movement is not
		// followed.
		this.mainquestcameraparent.DOLookAt(target.position,duration,AxisConstraint.None,null).SetAutoKill(true).SetEase(Ease.OutQuad).OnComplete(()=>{
			subject.OnNext(Unit.Default);
			subject.OnCompleted();
		});
		return subject.AsObservable();
	}
	public IObservable<Unit> CloseToParent(float duration = 2f) {
		var subject = new Subject<Unit>();
		// Scales the rig's local offset to 30 percent, so (0, 0, 0.2) under the head bone becomes
		// (0, 0, 0.06).
		this.mainquestcameraparent.DOLocalMove(this.mainquestcameraparent.transform.localPosition * 0.3f,duration,false).SetAutoKill(true).OnComplete(()=>{
			subject.OnNext(Unit.Default);
			subject.OnCompleted();
		});
		return subject.AsObservable();
	}
	public IObservable<Unit> CloseTo(Transform target,float duration = 2f)
	{
		var subject = new Subject<Unit>();
		// Ends 60 percent of the way from the rig's current position to the target.
		this.mainquestcameraparent.DOMove(Vector3.Lerp(this.mainquestcameraparent.position,target.position,0.6f),duration,false).SetAutoKill(true).OnComplete(()=>{
			subject.OnNext(Unit.Default);
			subject.OnCompleted();
		});
		return subject.AsObservable();
	}

	public IObservable<Unit> LookAtThenCloseTo(Transform target,float duration)
	{
		var subject = new Subject<Unit>();
		// Each half gets half the duration: with 2 seconds the turn takes 1 second, then the move
		// takes 1.
		var halfDur = duration * 0.5f;
		var tweenLookAt = this.mainquestcameraparent.DOLookAt(target.position,halfDur,AxisConstraint.None,null).SetEase(Ease.OutQuad);
		// The destination, 70 percent of the way toward the target, is computed from the position
		// before the turn; the turn only rotates, so that start still holds.
		var tweenMoveCloseTo = this.mainquestcameraparent.DOMove(this.mainquestcameraparent.position + (target.position - this.mainquestcameraparent.position) * 0.7f,halfDur,false).SetEase(Ease.InQuad);
		var sequence = DOTween.Sequence();
		
		sequence.Append(tweenLookAt).Append(tweenMoveCloseTo).SetAutoKill(true).OnComplete(()=>{
			subject.OnNext(Unit.Default);
			subject.OnCompleted();
		}).PlayForward();
		
		return subject.AsObservable();
	}
	
	public void VortexFx()
	{
		if(!this.enableImageEffect)
			return;
		if(vortexfx == null)
			return;
		if(vortexfx.enabled)
			return;
		vortexfx.enabled = true;
		
		Observable.EveryUpdate()
		.Select(_ => UnityEngine.Time.deltaTime)
		.Scan(0f, (a, b) => a + b)
		.Subscribe (elapsed => {
			// Oscillates between -20 and 20 with an 8-second period, since the phase advances 45
			// degrees per second; at 2 seconds the angle is 20.
			vortexfx.angle = 20f*Mathf.Sin( elapsed * 45f * Mathf.Deg2Rad );
		}).AddTo(this.vortexdis);
		
		
	}
	public void StopVortexFx()
	{
		if(!this.enableImageEffect)
			return;
		if(vortexfx == null)
			return;
		if(!vortexfx.enabled)
			return;
		
		IDisposable lDisposalb = null;
		// Leaves the oscillation running and polls each frame until the angle rounds to 0, i.e.
		// lies within 0.5 of zero, so the effect switches off near its neutral point.
		lDisposalb = Observable.EveryUpdate()
		.Select(_ => UnityEngine.Time.deltaTime)
		.Scan(0f, (a, b) => a + b)
		.Subscribe (elapsed => {
			
			if(Mathf.RoundToInt(vortexfx.angle) == 0)
			{
				vortexfx.enabled = false;
				this.vortexdis.Dispose();
				// A disposed CompositeDisposable disposes anything added to it later, so a new one
				// is needed for VortexFx to start again.
				this.vortexdis = new CompositeDisposable();
				lDisposalb.Dispose();
			}
		});
	}

	public PosRot GetPosRot(){
		
		return new PosRot(){position = mainquestcameraparent.position,eulerangles=mainquestcameraparent.eulerAngles};
	}
	
	
    Vector3 camcacheLocalPosition;
	float cacheFieldofView;
    Quaternion camcacheLocalRotation;
	
    Transform cacheParent;
	/// <summary>
	/// The rig takes the camera's world pose before the camera is reparented under it, so the
	/// camera stays where it was once its local transform is reset.
	/// </summary>
	private void SavePosRot()
	{
		this.camcacheLocalPosition = this.mainquestcamera.localPosition;
		this.camcacheLocalRotation = this.mainquestcamera.localRotation;
		this.cacheFieldofView = this.mainquestcamera.camera.fieldOfView;
		this.cacheParent = this.mainquestcamera.parent;
		
		this.mainquestcameraparent.transform.position = this.mainquestcamera.transform.position;
		this.mainquestcameraparent.transform.rotation = this.mainquestcamera.transform.rotation;
		this.mainquestcamera.parent = this.mainquestcameraparent;
		this.mainquestcamera.ResetLocally();
		
		// Without a local player, the player caches keep their earlier values or defaults.
		if(Quest.Player.LocalPlayer != null)
		{
			cachePosition = Quest.Player.LocalPlayer.transform.position;
			cacheLocalRotation = Quest.Player.LocalPlayer.meshParent.transform.localRotation;
		}
		
	}
	
	Vector3 cachePosition;
	Quaternion cacheLocalRotation;
	/// <summary>
	/// Uses only values cached by SavePosRot, so MakeCameraWorkReady must have run first.
	/// </summary>
	private void RestorePosRot(bool isplayertoo = true)
	{
		this.mainquestcamera.parent = this.cacheParent;
		this.mainquestcamera.localPosition = this.camcacheLocalPosition;
		this.mainquestcamera.localRotation = this.camcacheLocalRotation;
		this.mainquestcamera.camera.fieldOfView = this.cacheFieldofView;
		
		if(Quest.Player.LocalPlayer != null && isplayertoo)
		{
			Quest.Player.LocalPlayer.transform.position = cachePosition;
			Quest.Player.LocalPlayer.meshParent.transform.localRotation = cacheLocalRotation;
		}
	}
	
	private void OnDestroy()
	{
		// Ends any Catmull-Rom moves still running and clears the static Instance.
		this.disposablesOnDestroy.Dispose();
		Instance = null;
	}
	
}
}
