/*
 * Each frame, turns the object to face the same direction as the BaseCamera's forward, keeping it
 * parallel to the view.
 */
using UnityEngine;
using Island.Base;

namespace Island.UI
{
	public class BillboardUI : MonoBehaviour
	{
		protected Transform myTransform;

		protected virtual void Awake()
		{
			myTransform = this.transform;
		}

		protected virtual void Update()
		{
			myTransform.LookAt(myTransform.position + BaseCamera.Instance.CameraTransform.forward);
		}
	}
}
