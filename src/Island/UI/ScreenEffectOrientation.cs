/*
 * Turns this object 90 degrees about Z whenever the observed orientation switches to landscape,
 * and back to zero otherwise; the subscription is kept in disposables and released on destroy.
 */
using UnityEngine;
using UniRx;

namespace Island.UI
{
	public class ScreenEffectOrientation : MyMonoBehaviour {

		protected CompositeDisposable disposables = new CompositeDisposable ();

		protected void Start ()
		{
			OrientationObserver.OnSwitch.Subscribe (o => {
				SetOrientation();
			}).AddTo (disposables);
		}

		void SetOrientation()
		{
			if (OrientationObserver.IsLandscape ()) {
			
				myTransform.localRotation = Quaternion.Euler (0f, 0f, 90f);

			} else {

				myTransform.localRotation = Quaternion.Euler (0f, 0f, 0f);

			}
		}

		protected void OnDestroy ()
		{
			disposables.Dispose ();
		}
	}
}
