/*
 * Drives the base scene's camera during tutorial sequences. Awake finds the BaseCamera object and
 * its nested "Camera" child, caches that child's local pose, and publishes the component through
 * the static Instance. The public moves tween the "Camera_root" object, the BaseCamera parent or
 * the camera itself with DOTween, and most report completion through a one-shot UniRx observable.
 * RotateAround and RotateAround2 reparent the camera under a target and orbit it every frame,
 * keeping those subscriptions in a shared CompositeDisposable. RestorePosRot cancels any orbit and
 * puts the camera back under the BaseCamera's "GameObject" child at the cached local pose, so it
 * belongs after any reparenting call.
 */
namespace Island.Tutorial
{
	using Island.Base;
	using System.Linq;
	using UnityEngine;
	using System;
	using UniRx;
	using DG.Tweening;

	public class TutorialBaseCameraWork : MonoBehaviour {

		/// <summary>
		/// Camera transform that almost every move acts on; it is found by a deep search in Awake,
		/// so it is null until Awake has run.
		/// </summary>
		public Transform mainbaseCamera {
			get;
			private set;
		}
		private Transform parentBaseCamera;
		
		/// <summary>
		/// Local pose captured once in Awake by SavePosRot and reapplied by RestorePosRot and
		/// ZoomOutFrom.
		/// </summary>
		private Vector3 cacheLocalPosition;
		private float cacheFieldOfView;
		private Quaternion chacheLocalRotation;

		/// <summary>
		/// Orbit subscriptions; StopRotation replaces the container after disposing it, because a
		/// disposed CompositeDisposable immediately disposes anything added to it later.
		/// </summary>
		private CompositeDisposable disposables = new CompositeDisposable();

		private GrayscaleEffect gsf;

		void Awake()
		{
			parentBaseCamera = FindObjectOfType<global::Island.Base.BaseCamera>().transform;
			mainbaseCamera = parentBaseCamera.gameObject.FindDeep("Camera", true).transform;
			gsf = mainbaseCamera.gameObject.GetComponent<GrayscaleEffect>();
			// Starts with the grayscale effect off; if the camera has no GrayscaleEffect this does
			// nothing.
			GrayScaleFx = false;
			SavePosRot();
			Debug.Log("AwakeAwakeAwakeAwakeAwakeAwake");
			Instance = this;
		}

		void Start () {
		}

		public static TutorialBaseCameraWork Instance { get; private set; }

		public IObservable<Unit> MoveCameraRootOnTopOf (Transform target, bool isimmediate=false)
		{
			Subject<Unit> result = new Subject<Unit> ();
			var root = GameObject.Find ("Camera_root").transform;
			// Keeps the root's current height and moves it only in X and Z so it sits directly
			// above the target.
			var pos = new Vector3 (target.position.x, root.position.y, target.position.z);
			if (isimmediate) {
				root.position = pos;
				return Observable.Return (Unit.Default);
			} else {
				// Over one second with an InBack ease; the subject emits once and completes when
				// the tween ends.
				root.DOMove (pos, 1f)
					.SetEase (Ease.InBack)
					.SetAutoKill (true)
					.OnComplete (() => {
					result.OnNext (Unit.Default);
					result.OnCompleted ();
				});
			}

			return result;
		}

		public IObservable<Unit> MoveCameraTransform(PosRot from, PosRot To, float duration=1.0f)
		{
			Subject<Unit> result = new Subject<Unit> ();
			// Snaps to the start pose so the motion always begins there. Position and rotation
			// tween in parallel over the same duration, and only the rotation tween signals
			// completion.
			mainbaseCamera.transform.position = from.position;
			mainbaseCamera.transform.eulerAngles = from.eulerangles;
			mainbaseCamera.transform.DOMove (To.position, duration)
				.SetEase (Ease.OutQuad)
				.SetAutoKill (true);
			// FastBeyond360 rotates through the full Euler difference instead of taking the
			// shortest path.
			mainbaseCamera.transform.DORotate (To.eulerangles, duration, RotateMode.FastBeyond360)
				.SetEase (Ease.InOutSine)
					.SetAutoKill (true)
					.OnComplete (()=> {
						result.OnNext (Unit.Default);
						result.OnCompleted ();})
				;
			
			return result.AsObservable ();
		}

		public IObservable<Unit> LookCloseAt(Transform target, bool isimmediate=true)
		{
			Subject<Unit> result = new Subject<Unit> ();
			// Distance from the world origin picks the side to approach from. At 5 or more units
			// the camera goes toward the origin, otherwise toward (15,0,15). For a target at
			// (3,0,4), the magnitude is 5, the direction is (-0.6,0,-0.8), and 6 units out plus
			// 0.4 up gives (-0.6,0.4,-0.8).
			float magni = (target.position - Vector3.zero).magnitude;
			Vector3 crystalpos;
			if (magni >= 5) {
				crystalpos = new Vector3 (0, 0);
			} else {
				crystalpos = new Vector3 (15, 0, 15);
			}

			var point = (crystalpos - target.position).normalized * 6 + target.position;
			point.y += 0.4f;

			if (isimmediate) {
				mainbaseCamera.position = point;
				mainbaseCamera.LookAt(target);
				return Observable.Return (Unit.Default);
			} else {
				// The animated path turns toward the target for 2 s and then moves for 4 s while
				// re-aiming every frame, so it keeps facing a moving target and completes after
				// about 6 s.
				mainbaseCamera.DOLookAt (target.position, 2.0f)
					.OnComplete (() => {
						mainbaseCamera.DOMove(point, 4.0f)
						.SetAutoKill(true)
						.OnUpdate(()=>{
							var targetPosition = target.position - mainbaseCamera.position;
							var targetRotation = Quaternion.LookRotation(targetPosition);
							mainbaseCamera.rotation = targetRotation;
						})
						.OnComplete(()=>{
						result.OnNext (Unit.Default);
						result.OnCompleted ();})
						.SetAutoKill(true);
					})
					.SetAutoKill (true);
			}

			return result.AsObservable ();
		}

		public IObservable<Unit> LookCloseAt2(Transform target)
		{
			// Uses the same side choice as LookCloseAt, but places the camera only 2 units out at
			// height 0.1, always instantly.
			float magni = (target.position - Vector3.zero).magnitude;
			Vector3 crystalpos;
			if (magni >= 5) {
				crystalpos = new Vector3 (0, 0);
			} else {
				crystalpos = new Vector3 (15, 0, 15);
			}

			var point = (crystalpos - target.position).normalized * 2 + target.position;

			mainbaseCamera.position = point;
			mainbaseCamera.SetPosY (0.1f);
			// Briefly raises the target to y 0.8 so LookAt aims above its pivot, then sets the
			// target's y to 0.
			target.SetPosY (0.8f);
			mainbaseCamera.LookAt (target);
			target.SetPosY (0);

			return Observable.Return (Unit.Default);
		}

		public void RotateAround(Transform target, bool lookupward=false){
			mainbaseCamera.transform.parent  = target;
			// Each frame the local offset turns around the parent's Y axis at 5 degrees per second
			// and grows by 0.01 units, so the orbit spirals outward by about 0.6 units per second
			// at 60 fps.
			Observable.EveryUpdate ().Subscribe (_ => {
				var q = Quaternion.Euler(0, Time.deltaTime * 5, 0);
				mainbaseCamera.localPosition = q * mainbaseCamera.localPosition;
				mainbaseCamera.localPosition += mainbaseCamera.localPosition.normalized * 0.01f;

				var targetPosition = target.position - mainbaseCamera.position;
				var targetRotation = Quaternion.LookRotation(targetPosition);
				mainbaseCamera.rotation = targetRotation;
			}).AddTo (disposables);
		}

		public void RotateAround2(Transform target, bool lookupward=false){
			mainbaseCamera.transform.parent  = target;
			// This variant orbits at 20 degrees per second, widens by 0.005 units per frame and
			// aims 0.8 units above the target's pivot.
			Observable.EveryUpdate ().Subscribe (_ => {
				var q = Quaternion.Euler(0, Time.deltaTime * 20, 0);
				mainbaseCamera.localPosition = q * mainbaseCamera.localPosition;
				mainbaseCamera.localPosition += mainbaseCamera.localPosition.normalized * 0.005f;

				var tt = target.position + new Vector3(0,0.8f,0);
				var targetPosition = tt - mainbaseCamera.position;
				var targetRotation = Quaternion.LookRotation(targetPosition);
				mainbaseCamera.rotation = targetRotation;
			}).AddTo (disposables);
		}

		/// <summary>
		/// Restores the base pose and centres the BaseCamera over the target in X and Z. The From
		/// tween then starts the camera 30% of the way from the target to its restored position and
		/// eases it back out. For example, a target at the origin with the camera at (0,10,-10)
		/// starts the camera at (0,3,-3).
		/// </summary>
		public IObservable<Unit> ZoomOutFrom(Transform target, float duration=2.0f)
		{
			Subject<Unit> result = new Subject<Unit> ();
			RestorePosRot ();
			parentBaseCamera.position = new Vector3 (target.position.x, parentBaseCamera.position.y, target.position.z);
			Vector3 op = Vector3.Lerp (target.position, mainbaseCamera.transform.position, 0.3f);
			mainbaseCamera.transform.DOMove (op, duration).From ()
				.SetEase (Ease.InQuad)
				.SetAutoKill (true)
				.OnComplete (() => {
					result.OnNext (Unit.Default);
					result.OnCompleted ();
				});
			
			return result;
		}

		public PosRot GetPosRot()
		{
			return new PosRot ()
			{
				position = mainbaseCamera.position,
				eulerangles = mainbaseCamera.eulerAngles
			};
		}

		private void SavePosRot()
		{
			cacheLocalPosition = mainbaseCamera.localPosition;
			chacheLocalRotation = mainbaseCamera.localRotation;
			Debug.Log (cacheLocalPosition);
			Debug.Log (chacheLocalRotation.eulerAngles);
		}

		/// <summary>
		/// This property is write-only.
		/// </summary>
		public bool GrayScaleFx
		{
			set {
				if (gsf != null) {
					gsf.enabled = value;
				}
			}
		}

		public void RestorePosRot()
		{
			// The orbit must stop before the pose is reset, or the next frame's update would move
			// the camera again.
			StopRotation ();
			mainbaseCamera.parent = parentBaseCamera.Find ("GameObject");
			mainbaseCamera.localPosition = cacheLocalPosition;
			mainbaseCamera.localRotation = chacheLocalRotation;
		}

		private void StopRotation()
		{
			disposables.Dispose ();
			disposables = new CompositeDisposable ();
		}

		void OnDestroy()
		{
			// Ends any orbit and clears the singleton so stale references are not reused.
			disposables.Dispose ();
			Instance = null;
		}
	}

}
