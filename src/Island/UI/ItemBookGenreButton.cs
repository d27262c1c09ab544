/*
 * A touch-tracking button for the genre rows: NGUI's press and drag messages become OnTouchStart
 * and OnTouchEnd events, and any drag between press and release is recorded so listeners can tell
 * a tap from a scroll. Enable and Disable gate those events and repaint the UIButton, restoring
 * the colours cached in Awake.
 */
using UnityEngine;
using UniRx;
using DG.Tweening;

namespace Island.UI
{
    public class ItemBookGenreButton : MonoBehaviour
    {
        protected Transform myTransform;
        protected BoxCollider boxCollider;
        protected UIButton button;

        public Vector3 Position { get { return myTransform.position; } }
        public BoxCollider Collider { get { return boxCollider; } }

        /// <summary>
        /// Original UIButton colours cached in Awake so Enable can restore them after Disable
        /// overwrites them.
        /// </summary>
        protected Color normalColor, hoverColor, pressedColor, disableColor;

        public delegate void OnTouchHandler(ItemBookGenreButton ibgb);
        public event OnTouchHandler OnTouchStart, OnTouchEnd, OnTap;

        protected bool touchStartFlag;
        protected bool touchMoveFlag;
        protected bool tapDetectionFlag;
        protected bool isEnable = true;

        public bool TouchMoveFlag { get { return touchMoveFlag; } }
        protected virtual void Awake()
        {
            myTransform = transform;
            boxCollider = GetComponent<BoxCollider>();
            button = GetComponent<UIButton>();
            normalColor = button.defaultColor;
            hoverColor = button.hover;
            pressedColor = button.pressed;
            disableColor = button.disabledColor;
        }

        /// <summary>
        /// Press resets the flags so each touch starts clean; release fires OnTouchEnd with
        /// touchMoveFlag still telling whether this touch dragged. While disabled neither event
        /// fires.
        /// </summary>
        protected virtual void OnPress(bool isDown)
        {
            if (isDown)
            {
                ResetFlag();
                touchStartFlag = true;
                if (isEnable && OnTouchStart != null) OnTouchStart(this);
                return;
            }
            else
            {
                if (isEnable && OnTouchEnd != null) OnTouchEnd(this);
                return;
            }
        }

        protected virtual void OnDrag(Vector2 delta)
        {
            // Any drag movement, however small, marks the current touch as moved until the next
            // press.
            touchMoveFlag = true;
        }
        protected virtual void ResetFlag()
        {
            touchStartFlag = false;
            touchMoveFlag = false;
            tapDetectionFlag = false;
        }
        public virtual void Enable()
        {
            isEnable = true;
            button.defaultColor = normalColor;
            button.hover = hoverColor;
            button.pressed = pressedColor;
            button.disabledColor = disableColor;
            button.UpdateColor(true, true);
        }

        public virtual void Disable()
        {
            // Every colour state is set to the disabled colour so the button looks inactive while
            // the UIButton itself stays on.
            isEnable = false;
            button.defaultColor = disableColor;
            button.hover = disableColor;
            button.pressed = disableColor;
            button.disabledColor = disableColor;
            button.UpdateColor(true, true);
        }
    }
}
