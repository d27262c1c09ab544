/*
 * Camera rig built from three transforms: this root pans over the ground plane and yaws, its child
 * "GameObject" is a pivot that tilts, and the grandchild "Camera" sits on the pivot's local Y axis
 * at a height interpolated from currentCameraRatio to zoom. Input managers call Rotate, Tilt,
 * ZoomIn/ZoomOut and the Drag methods. Drags project screen points onto the Y=0 plane and move the
 * root by the opposite world delta, and a quick release adds a momentum glide through
 * MoveToAnimate. Every move keeps the root within MaxDistance of the origin. The Raycast helpers
 * filter hits by collider tag, and Instance is set in Awake and cleared in OnDestroy.
 */
using UnityEngine;
using System;
using System.Linq;
using Island.UI;
using UniRx;

namespace Island.Base {
	public class BaseCamera : MonoBehaviour {
		/// <summary>
		/// Root radius limit, camera local Y at zoom ratio 0 (MaxZoomIn) and 1 (MaxZoomOut), and
		/// the pivot's X euler clamp of 285 to 355 degrees.
		/// </summary>
		private const float MaxDistance = 23f;
		private const float MaxZoomOut = 57f;
		private const float MaxZoomIn = 6f;
		private const float MaxOverlookAngle = 355f;
		private const float MinOverlookAngle = 285f;

		private Camera cameraComponent;
		private Transform myTransform;
		private Transform pivotTransform;
		private Transform cameraTransform;
		/// <summary>
		/// Zoom ratio from 0 to 1; 0.3 puts the camera at 6 + 0.3 × 51 = 21.3.
		/// </summary>
		private float currentCameraRatio = 0.3f;

		private AnimationQueue queue;
		/// <summary>
		/// Emits once per Drag call.
		/// </summary>
		private Subject<Unit> onDrag = new Subject<Unit>();
    

		private Vector3 defaultPivotPosition;
		private Quaternion defaultPivotRotation;
		private Vector3 defaultCameraPosition;
		private Quaternion defaultCameraRotation;

		public static BaseCamera Instance {
			get;
			private set;
		}

		public Camera Camera {
			get {
				return cameraComponent;
			}
		}

		public Transform Transform {
			get {
				return myTransform;
			}
		}

		public Transform PivotTransform {
			get {
				return pivotTransform;
			}
		}

		public Transform CameraTransform {
			get {
				return cameraTransform;
			}
		}

		public IObservable<Unit> OnDrag {
			get {
				return onDrag.AsObservable();
			}
		}
    
		void Awake() {
			// Later-awakened cameras overwrite Instance. The defaults are world-space values taken
			// before the first zoom update.
			Instance = this;
			myTransform = transform;

			pivotTransform = myTransform.Find("GameObject");
			cameraComponent = myTransform.Find("GameObject/Camera").GetComponent<Camera>();
			cameraTransform = cameraComponent.transform;

			defaultPivotPosition = pivotTransform.position;
			defaultPivotRotation = pivotTransform.rotation;
			defaultCameraRotation = cameraTransform.rotation;
			defaultCameraPosition = cameraTransform.position;

			UpdateCameraZoom();
		}

		public void ResetPosition() {
			pivotTransform.position = defaultPivotPosition;
			pivotTransform.rotation = defaultPivotRotation;
			cameraTransform.rotation = defaultCameraRotation;
			cameraTransform.position = defaultCameraPosition;
		}


		/// <summary>
		/// カメラを2秒かけて狙いを定める
		/// </summary>
		/// <returns>The sight in.</returns>
		public IObservable<Unit> FirstSightIn() {
			// Starts fully zoomed out (ratio 1) at yaw 15 and pitch 355, and ends at ratio 0.3,
			// yaw 315 and pitch 305.
			var startRatio = 1f;
			var startRotation = Quaternion.Euler(0, 15, 0);
			var startTilt = Quaternion.Euler(MaxOverlookAngle, pivotTransform.localRotation.y, 0);

			var endRatio = 0.3f;
			var endRotation = Quaternion.Euler(0, 315, 0);
			var endTilt = Quaternion.Euler(MinOverlookAngle + 20, pivotTransform.localRotation.y, 0);

			// いったん開始位置に戻す。
			currentCameraRatio = startRatio;
			UpdateCameraZoom();
			myTransform.localRotation = startRotation;
			pivotTransform.localRotation = startTilt;

			var subject = new Subject<Unit>();

			// Eases each frame over two seconds; at 1 s EaseInOutQuad gives 0.5, so the ratio is
			// 0.65. The returned stream emits once and completes when the two seconds end.
			Util.ElapsedStream()
				.TakeWhile(e => e < 2f)
				.Subscribe(
					elapsed => {
						var ease = Easing.EaseInOutQuad(elapsed, 0, 1, 2);
						currentCameraRatio = Mathf.Lerp(startRatio, endRatio, ease);
						UpdateCameraZoom();
						myTransform.localRotation = Quaternion.Lerp(startRotation, endRotation, ease);
						pivotTransform.localRotation = Quaternion.Lerp(startTilt, endTilt, ease);
					},
					() => {
						subject.OnNext(Unit.Default);
						subject.OnCompleted();
					}
				);

			return subject.AsObservable();
		}
		
		public void Rotate(Gesture gesture) {
			// Yaws the root around its local Y axis by 90% of the twist.
			myTransform.Rotate(new Vector3(0f, gesture.twistAngle * 0.9f, 0f));
		}

		public void Tilt(Gesture gesture) {
			var eulerAngles = pivotTransform.localRotation.eulerAngles;
			
			// Example: a 10-pixel upward move subtracts 3.7 degrees from the pitch, and the result
			// is clamped to 285–355.
			var deltaAngle = gesture.deltaPosition.y * 0.37f;
			float angle = pivotTransform.localRotation.eulerAngles.x;
			angle = Mathf.Clamp(angle - deltaAngle, MinOverlookAngle, MaxOverlookAngle);

			pivotTransform.localRotation = Quaternion.Euler(new Vector3(angle, eulerAngles.y, eulerAngles.z));
		}
    
		/// <summary>
		/// Screen point from the previous Drag; DragStart sets it to null, so the first Drag
		/// derives its start from the gesture.
		/// </summary>
		Vector3? lastPosition;

		/// <summary>
		/// Start of the momentum sample window: a time and a root position, refreshed every 0.25 s
		/// during a drag.
		/// </summary>
		float startTime;
		Vector3 start;
		public void DragStart(Gesture gesture) {
			// Stops any running momentum or pan animation so the finger takes over.
			AnimateVector3<AnimatePosition>.Instance.Stop(queue);
			startTime = Time.realtimeSinceStartup;
			start = myTransform.position;
			lastPosition = null;
		}
    
		public void Drag(Gesture gesture) {
			Vector3 fromPosition = 
				(lastPosition != null) ?
				lastPosition.Value :
				new Vector3((gesture.position - gesture.deltaPosition).x, (gesture.position - gesture.deltaPosition).y);

			// The target is the mouse position, not gesture.position.
			Vector3 toPosition = Input.mousePosition;

			var worldFromPosition = ScreenPositionToYZeroPosition(fromPosition);

			var worldToPosition = ScreenPositionToYZeroPosition(toPosition);

			var delta = worldToPosition - worldFromPosition;

			// Moving the root opposite to the world delta keeps the touched ground point under the
			// finger.
			MoveBy(-delta);

			lastPosition = toPosition;

			var endTime = Time.realtimeSinceStartup;
			// Restarting the window every 0.25 s means DragEnd measures velocity only from the
			// latest motion.
			if (endTime - startTime > 0.25f) {
				startTime = endTime;
				start = myTransform.position;
			}

			onDrag.OnNext(Unit.Default);

		}

		public void DragEnd(Gesture gesture) {
			var duration = Time.realtimeSinceStartup - startTime;
			// A glide happens only if release comes within 0.25 s of the window start; each axis
			// gets a Util.Momentum result, and the longer duration is used.
			if (duration < 0.25f) {
				var xResult = Util.Momentum(myTransform.position.x, start.x, duration);
				var zResult = Util.Momentum(myTransform.position.z, start.z, duration);
				var destination = new Vector3(xResult.destination, 0, zResult.destination);
				var momentumDuration = Math.Max(xResult.duration, zResult.duration);
			
				if (0f < momentumDuration) {
					MoveToAnimate(destination, momentumDuration);
				}
			}

		}

		private void MoveBy(Vector3 delta) {
			var toPosition = myTransform.position + delta;
			
			// Clamps by full vector length: (30, 0, 40) has magnitude 50 and becomes (13.8, 0,
			// 18.4).
			if (MaxDistance < toPosition.magnitude) {
				toPosition = toPosition.normalized * MaxDistance;
			}

			myTransform.position = toPosition;
		}

		/// <summary>
		/// Used as the animation's onAnimate callback so animated positions are clamped too.
		/// </summary>
		private void MoveTo(Vector3 position) {
			if (MaxDistance < position.magnitude) {
				position = position.normalized * MaxDistance;
			}
			myTransform.position = position;
		}

		public void MoveToAnimate(Vector3 destination, float duration) {
			// Stopping the previous queue leaves only one animation driving the root.
			AnimateVector3<AnimatePosition>.Instance.Stop(queue);
			queue = AnimateVector3<AnimatePosition>.Instance.Animate(myTransform, destination, false, duration, Easing.EaseOutQuad, callback: null, onAnimate: MoveTo);
		}

		/// <summary>
		/// World-space movement of a gesture's last step, with both ends projected on Y=0.
		/// </summary>
		private Vector3 GetDeltaWorldPositionByScreenPosition(Gesture gesture) {
			Vector2 fromPosition = gesture.position - gesture.deltaPosition;
			Vector2 toPosition = gesture.position;

			Vector3 worldFromPosition = ScreenPositionToYZeroPosition(fromPosition);
			Vector3 worldToPosition = ScreenPositionToYZeroPosition(toPosition);
			Vector3 deltaWorldPosition = worldToPosition - worldFromPosition;

			return deltaWorldPosition;
		}

		public Vector3 ScreenPositionToYZeroPosition(Vector2 screenPosition) {
			Ray ray = cameraComponent.ScreenPointToRay(screenPosition);
	
			// Ray–plane intersection at y = 0: with origin y 20 and direction y −0.5, the scale is
			// 40.
			float scaleFactor = -ray.origin.y / ray.direction.y;
			float worldX = ray.origin.x + scaleFactor * ray.direction.x;
			float worldZ = ray.origin.z + scaleFactor * ray.direction.z;

			Vector3 worldPosition = new Vector3(worldX, 0, worldZ);

			return worldPosition;
		}

		/// <summary>
		/// Raycast against a screen position, and note whether the hit object has a specified tag.
		/// 一番近いヒットしたオブジェクトを取る
		/// </summary>
		/// <returns><c>true</c>, if hit object has specified tag, <c>false</c> otherwise.</returns>
		/// <param name="tag">Tag.</param>
		/// <param name="screenPosition">Screen position.</param>
		public bool Raycast(string tag, Vector2 screenPosition, out RaycastHit hit) {
			Ray ray = cameraComponent.ScreenPointToRay(screenPosition);
			// Only the nearest collider is checked, so a nearer object with another tag gives
			// false even if a tagged one lies behind it.
			if (Physics.Raycast(ray, out hit)) {
				// タグが違うと無視する
				if (hit.collider.tag == tag) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// レイキャストでレイヤー番号を指定して、ヒットした全リストを取得する
		/// </summary>
		/// <returns>The all.</returns>
		/// <param name="tag">Tag.</param>
		/// <param name="screenPosition">Screen position.</param>
		/// <param name="layer">Layer.</param>
		public RaycastHit[] RaycastAll(string tag, Vector2 screenPosition, int layer = -1) {
			Ray ray = cameraComponent.ScreenPointToRay(screenPosition);
			RaycastHit[] hit = null;
			// −1 means all layers; otherwise a one-bit mask, so layer 8 gives 256.
			if (layer == -1) {
				hit = Physics.RaycastAll(ray);
			}
			else {
				hit = Physics.RaycastAll(ray, float.MaxValue, 1 << layer);
			}
			
			return hit.Where(h => h.collider.tag == tag).ToArray();
		}

		/// <summary>
		/// Raycast against a screen position, and note whether the hit object has a specified tag.
		/// タグを見て一番前にある当たりオブジェクトを採用する
		/// </summary>
		/// <returns><c>true</c>, if hit object has specified tag, <c>false</c> otherwise.</returns>
		/// <param name="tag">Tag.</param>
		/// <param name="screenPosition">Screen position.</param>
		public bool RaycastThrough(string tag, Vector2 screenPosition, out RaycastHit hit) {
			var ray = cameraComponent.ScreenPointToRay(screenPosition);

			RaycastHit[] result = Physics.RaycastAll(ray);
			// Sorted nearest-first because Physics.RaycastAll returns hits in no guaranteed order.
			Array.Sort(result, (a, b) => a.distance.CompareTo(b.distance));
			foreach (var h in result) {
				if (h.collider.tag == tag) {
					hit = h;
					return true;
				}
			}

			// Default hit when no collider carries the tag.
			hit = new RaycastHit();
			return false;
		}

		void UpdateCameraZoom() {
			// Ratio 0 gives local Y 6, and ratio 1 gives 57.
			cameraTransform.localPosition = new Vector3(0, Mathf.Lerp(MaxZoomIn, MaxZoomOut, currentCameraRatio), 0);
		}

		public void ZoomIn(float deltaCameraSize, Gesture gesture = null) {
			// Scaled by 0.001, so a delta of 20 lowers the ratio by 0.02; Util.Range bounds it to
			// 0–1.
			var toRatio = currentCameraRatio - deltaCameraSize * 0.001f;
			currentCameraRatio = Util.Range(toRatio, 0, 1);
			UpdateCameraZoom();
		}

		public void ZoomOut(float deltaCameraSize, Gesture gesture = null) {
			// Same scaling as ZoomIn, raising the ratio toward the far zoom.
			var toRatio = currentCameraRatio + deltaCameraSize * 0.001f;
			currentCameraRatio = Util.Range(toRatio, 0, 1);
			UpdateCameraZoom();
		}

		protected void OnDestroy() {
			// Clears the singleton so callers don't reach a destroyed camera.
			Instance = null;
		}
	}
}
