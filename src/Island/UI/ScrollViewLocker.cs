/*
 * Forces a UIScrollView into Custom movement along a unit axis taken from its original setting,
 * horizontal becoming right and any other setting up, so LockScroll can zero that axis and
 * UnLockScroll restore it; IsLocked reads the zeroed axis.
 */
using UnityEngine;
namespace Island.UI {
	public class ScrollViewLocker : MonoBehaviour {
		public UIScrollView ScrollView {get; private set;}
		[SerializeField]
		public bool IsLocked {get {
				return ScrollView.customMovement == Vector2.zero;
			}
		}
		Vector2 defaultMovement;

		protected void Awake() {
			ScrollView = gameObject.GetComponent<UIScrollView>();
			defaultMovement = ScrollView.movement == UIScrollView.Movement.Horizontal? Vector2.right : Vector2.up;
			ScrollView.movement = UIScrollView.Movement.Custom;
			ScrollView.customMovement = defaultMovement;
		}
		
		public void LockScroll () {
			ScrollView.customMovement = Vector2.zero;
		}

		public void UnLockScroll () {
			ScrollView.customMovement = defaultMovement;
		}
	}
}
