/*
 * Marker that follows a locked-on target on screen. LockOn clears any previous lock, spawns the
 * Prefab circle as a child and plays a sound. Each LateUpdate projects the target point through
 * the main camera to screen space and back through the UI camera, and hides the marker once the
 * target is gone. The cancel button tells the target to untarget itself.
 */
using UnityEngine;
using Island.Quest;

namespace Island.UI.Quest
{
	public class LockOnCircle : MonoBehaviour
	{
		public const float Width = 155;
		public GameObject Prefab;

		public static LockOnCircle Instance { get; private set; }

		ObjectBase target;

		Camera mainCamera;
		Camera uiCamera;
		Transform myTransform;
		GameObject myGameObject;

		UIButton cancel;

		GameObject circle;

		void Awake()
		{
			Instance = this;

			myTransform = transform;
			myGameObject = gameObject;
			cancel = myTransform.Find("Cancel").GetComponent<UIButton>();
			cancel.onClick.Add(new EventDelegate(OnClickCancel));
		}

		void Start()
		{
			mainCamera = FindObjectOfType<TrackingCamera>().Camera;
			uiCamera = GameObject.Find("UI Root/Camera").GetComponent<Camera>();

			myGameObject.SetActive(false);
		}

		void LateUpdate()
		{	
			if(target != null && myGameObject.activeSelf){
				var screenPos = mainCamera.WorldToScreenPoint(target.TargetPoint.Position);
				// Depth is zeroed so the screen point maps onto the UI camera's plane instead of
				// keeping the main camera's distance.
				screenPos.z = 0;
				var worldPos = uiCamera.ScreenToWorldPoint(screenPos);

				myTransform.position = worldPos;
			} else if(myGameObject.activeSelf) {
				myGameObject.SetActive(false);
			}
		}

		public void LockOn(ObjectBase target)
		{
			// Clears the old lock first so only one circle exists at a time.
			LockOff();
			this.target = target;
			myGameObject.SetActive(true);
			circle = Instantiate(Prefab, myTransform.position, Quaternion.identity) as GameObject;
			circle.transform.parent = myTransform;
			circle.transform.localScale = Vector3.one;
			circle.transform.localPosition = Vector3.zero;
			SoundManager.Instance.PlaySE("Sounds/Common/SE/2", 0);
		}

		public void LockOff()
		{
			target = null;
			// Guards calls made after this object has been destroyed.
			if(myGameObject != null){
				myGameObject.SetActive(false);
			}
			if(circle != null){
				Destroy(circle);
			}
		}

		void OnClickCancel()
		{
			target.Untarget();
		}

		void OnDestroy()
		{
			Instance = null;
		}
	}
}
