/*
 * Turns quest input on and off: Delegates enables the stick and the tap handler, UnDelegates
 * disables both, and the ExceptTap pair toggles the stick alone. tapDelegated keeps the static
 * EasyTouch event from getting OnTap twice, and OnDestroy removes the handler so the event holds
 * no destroyed component.
 */
using UnityEngine;
using Island.UI;

namespace Island.Quest
{
    /// <summary>
    /// Quest touch input: the stick (punicon) moves the player, a tap on a quest object targets it.
    /// </summary>
    public class InputManager : MonoBehaviour
    {
        public Punicon punicon;
        bool tapDelegated;

        void Awake()
        {
            // Falls back to the first Punicon in the scene when none is assigned.
            if (punicon == null) punicon = FindObjectOfType<Punicon>();
        }

        public void Delegates()
        {
            DelegatesExceptTap();
            UITouchGuard.EnableTouch();
            if (tapDelegated) return;
            EasyTouch.On_SimpleTap += OnTap;
            tapDelegated = true;
        }

        public void UnDelegates()
        {
            UnDelegatesExceptTap();
            if (!tapDelegated) return;
            EasyTouch.On_SimpleTap -= OnTap;
            tapDelegated = false;
        }

        public void DelegatesExceptTap()
        {
            if (punicon != null) punicon.Enable();
        }

        public void UnDelegatesExceptTap()
        {
            if (punicon != null) punicon.Disable();
        }

        void OnTap(Gesture gesture)
        {
            if (!UITouchGuard.IsEnable) return;
            var picked = gesture.pickObject;
            // When EasyTouch picked nothing, a physics ray from the tracking camera through the
            // tap point chooses the object.
            if (picked == null && TrackingCamera.Instance != null)
            {
                RaycastHit hit;
                if (Physics.Raycast(TrackingCamera.Instance.Camera.ScreenPointToRay(gesture.position), out hit)) picked = hit.collider.gameObject;
            }
            // GetComponentInParent also searches ancestors, so a tap on a child collider still
            // reaches its ObjectBase.
            var target = picked == null ? null : picked.GetComponentInParent<ObjectBase>();
            if (target != null) target.Target();
        }

        void OnDestroy()
        {
            if (tapDelegated) EasyTouch.On_SimpleTap -= OnTap;
        }
    }
}
