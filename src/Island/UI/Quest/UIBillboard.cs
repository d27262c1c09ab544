/*
 * Keeps a UI element over an IObjectBase target in the UI camera space. Each LateUpdate hides it
 * unless the local player and target share a tile. If they do, it shows and scales it only when
 * the target is in front of the tracking camera, and always moves it to the target's screen
 * position. Show and Hide toggle only the Container child and skip redundant SetActive calls.
 */
using UnityEngine;
using Island.Quest;

namespace Island.UI.Quest {
	public class UIBillboard : MyMonoBehaviour {
		/// <summary>
		/// The distance at which the smallest scale applies, so it is larger than MaxScaleDistance.
		/// </summary>
		protected const float MinScaleDistance = 20;
		protected const float MaxScaleDistance = 5;
		public float yOffset = 0;
		protected IObjectBase target;
		protected Transform container;
		protected TrackingCamera trackingCamera;
		readonly protected Vector3 MinScale = new Vector3(0.7f, 0.7f, 0.7f);
		readonly protected Vector3 MaxScale = new Vector3(1.3f, 1.3f, 1.3f);
		protected bool isShow = true;

		protected override void Awake () {
			base.Awake();
			// Reparents under the NGUI camera and resets the local transform so the element is
			// placed in UI space.
			cachedTransform.parent = GameObject.Find ("UI Root/Camera").transform;
			cachedTransform.localPosition = Vector3.zero;
			cachedTransform.localScale = Vector3.one;
			cachedTransform.localRotation = Quaternion.identity;
			container = cachedTransform.Find ("Container");
			trackingCamera = FindObjectOfType<TrackingCamera>();
		}

		public virtual void SetTarget(IObjectBase target) {
			this.target = target;
		}

		protected virtual void LateUpdate() {
			if(Player.LocalPlayer == null || target == null || target.CurrentTile != Player.LocalPlayer.CurrentTile) Hide();
			else {
				if(CanShow()) {
					Show();
					AdjustScale();
				} else {
					Hide();
				}
				// Position is kept up to date even while hidden, so the element appears in the
				// right place when shown.
				TrackTarget();
			}
		}

		protected virtual void TrackTarget() {
			if(target.CurrentTile == Player.LocalPlayer.CurrentTile) {
				Vector3 baseP = target.Transform.position;
				baseP.y += yOffset;
				// Projects the target (raised by yOffset) to screen pixels with the game camera,
				// then back into world space through the UI camera, with z flattened to 0.
				Vector3 viewpoint = trackingCamera.Camera.WorldToScreenPoint(baseP);
				Vector3 screenToWorld = UICamera.mainCamera.ScreenToWorldPoint(viewpoint);
				screenToWorld.z = 0;
				cachedTransform.position = screenToWorld;
			}
		}

		protected virtual bool CanShow() {
			var forward = trackingCamera.Camera.transform.forward;
			var vectorToTarget = target.Transform.position - trackingCamera.Camera.transform.position;
			var angle = Vector3.Angle(forward, vectorToTarget);

			// An angle under 90 degrees means the target is in the camera's front half-space.
			return angle < 90 && Player.LocalPlayer.CurrentTile == target.CurrentTile;
		}

		protected virtual void AdjustScale() {
			var distance = (target.Transform.position - trackingCamera.Camera.transform.position).magnitude;
			var factor = Mathf.Clamp(distance, MaxScaleDistance, MinScaleDistance);
			// Maps distance 5..20 to 0..1, e.g. distance 12.5 gives 0.5 and a scale of 1.0; closer
			// than 5 stays 1.3 and farther than 20 stays 0.7.
			var ratio = (factor - MaxScaleDistance) / (MinScaleDistance - MaxScaleDistance);
			container.localScale = Vector3.Lerp(MaxScale, MinScale, ratio);
		}

		protected void Show() {
			if(!isShow) {
				isShow = true;
				container.gameObject.SetActive(true);
			}
		}
		protected void Hide() {
			if(isShow) {
				isShow = false;
				container.gameObject.SetActive(false);
			}
		}
	}
}
