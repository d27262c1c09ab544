/*
 * Works as a horizontal drag knob that rotates the tracking camera. While pressed, Update passes
 * the knob's x, scaled by the half-width to -1..1, to Rotate each frame; once released, the knob
 * eases back to the centre. OnDrag moves the knob to the touch point and clamps it to the parent
 * widget's width. Disable blocks input and releases the knob.
 */
using UnityEngine;
using Island.Quest;

namespace Island.UI.Quest
{
	public class CameraSlider : MonoBehaviour
	{
		Camera uiCamera;
		TrackingCamera trackingCamera;
		Transform myTransform;

		float maxX;
		float minX;

		bool isTouch = false;

		bool isEnable = true;

		void Awake ()
		{
			uiCamera = GameObject.Find ("UI Root/Camera").GetComponent<Camera> ();
			trackingCamera = FindObjectOfType <TrackingCamera>();
			myTransform = transform;
			var widget = myTransform.parent.GetComponent <UIWidget> ();
			// A widget 400 wide gives a range of -200..200, so a knob at x 100 calls Rotate(0.5).
			maxX = widget.width / 2f;
			minX = -maxX;
		}

		void Update ()
		{
			if (isTouch) {
				trackingCamera.Rotate (myTransform.localPosition.x / maxX);
			} else {
				if (0.01f < Mathf.Abs (myTransform.localPosition.x)) {
					// Each frame moves the knob 70% of the way to the centre, so 100 becomes 30
					// and then 9, snapping to zero below 0.01.
					var eased = Vector3.Lerp (myTransform.localPosition, Vector3.zero, 0.7f);
					myTransform.localPosition = 0.01f < Mathf.Abs (eased.x) ? eased : Vector3.zero;
				}
			}
		}

		void OnClick ()
		{
			if (!isEnable) return;
			//カメラの角度を初期化
			trackingCamera.ResetCameraRotation (false);
		}

		void OnPress (bool isDown)
		{
			if (!isEnable) return;
			if (isDown) {
				isTouch = true;
			} else {
				isTouch = false;
			}
		}

		void OnDrag ()
		{
			if (!isEnable) return;

			var pos = UICamera.currentTouch.pos;

			var posWorld = uiCamera.ScreenToWorldPoint(pos);

			myTransform.position = posWorld;

			var localPos = myTransform.localPosition;
			// Only horizontal movement is kept; the knob stays on its track.
			localPos.y = 0;
            localPos.x = Util.Range(localPos.x, minX, maxX);
            myTransform.localPosition = localPos;
		}

		public void Disable ()
		{
			isEnable = false;
			isTouch = false;
		}

		public void Enable ()
		{
			isEnable = true;
		}
	}
}
