/*
 * Base class for modal popups that share a static ShowStack of visible popups. Show disables touch
 * on every popup already stacked, pushes itself, activates, stores its callbacks, shows the black
 * background, then plays the alpha and scale tweens forward after OnBeforeShow emits. Hide pops
 * itself, restores touch on the new top, hides the background once the stack is empty, and plays
 * the tweens in reverse after OnBeforeHide. OnFinished, hooked to the scale tween, runs the show
 * or hide callbacks by tween direction, so they fire only once the animation ends.
 */
using UnityEngine;
using UniRx;
using System;
using System.Linq;
using System.Collections.Generic;

namespace Island.UI
{
	public class Popup : MyMonoBehaviour, IStackable
	{
		public event Action OnHide;
		public event Action OnShow;

		protected TweenAlpha tweenAlpha;
		protected TweenScale tweenScale;
		protected UIButton close;
		protected List<BoxCollider> boxColliders;

		/// <summary>
		/// Static, so it is shared by every Popup subclass; the last entry is the top popup and the
		/// only one left with touch enabled.
		/// </summary>
		protected static List<Popup> ShowStack = new List<Popup>();
		public static void Clear ()
		{
			// Only the list is emptied; collider and background states stay as they are.
			ShowStack.Clear ();
		}

		protected bool isShow;
		public bool IsShow { get { return isShow; } }

		protected Action onShow;
		protected Action onHide;

		protected override void Awake ()
		{
			base.Awake ();
			tweenAlpha = GetComponent<TweenAlpha> ();
			tweenScale = GetComponent<TweenScale> ();
			// The lambda yields null when there is no Frame/Close child, and every later use of
			// close checks for that.
			close = transform.Find ("Frame/Close").Conv (c => c == null ? null : c.GetComponent<UIButton> ());
			if (close != null) EventDelegate.Add (close.onClick, OnClickClose);
			// Starting at the scale tween's start value lets the first PlayForward grow the popup
			// from that state.
			transform.localScale = tweenScale.from;
			EventDelegate.Add (tweenScale.onFinished, OnFinished);

			// Captured once, so children added after Awake are not toggled by DisableTouch or
			// EnableTouch.
			boxColliders = GetComponentsInChildren<BoxCollider> ().ToList ();
		}

		protected virtual void Start ()
		{
			// Popups begin hidden even though Awake has already run on them.
			myGameObject.SetActive (false);
		}

		protected virtual void Update ()
		{

		}

		public virtual void DisableTouch ()
		{
			foreach (var bc in boxColliders)
				bc.enabled = false;
		}

		public virtual void EnableTouch ()
		{
			foreach (var bc in boxColliders)
				bc.enabled = true;
		}

		protected virtual IObservable<Unit> OnBeforeShow ()
		{
			return Observable.Return(default(Unit));
		}

		protected virtual IObservable<Unit> OnBeforeHide ()
		{
			return Observable.Return(default(Unit));
		}

		public virtual void Show (IStackable current, Action callback)
		{
            Show(current, new Action[1] { callback });
		}

		public virtual void Hide (IStackable oneBefore, Action callback)
		{
            Hide(oneBefore, new Action[1] { callback });
		}

		public virtual void Show (IStackable current, params Action[] callback)
		{
			// A second Show while visible does nothing, so the popup is never pushed twice;
			// earlier onShow callbacks are replaced and null ones are skipped.
			if (isShow) return;
            isShow = true;
			foreach (var p in ShowStack)
				p.DisableTouch ();
			ShowStack.Add (this);

			myGameObject.SetActive (true);
			onShow = null;
			callback.Where (a => a != null).Each (a => onShow += a);

            BlackBg.Instance.Show (201);

            OnBeforeShow().Subscribe(_ =>
					{
						ShowAnimation ();
					});
        }

		public virtual void Hide (IStackable oneBefore, params Action[] callback)
		{
			if (!isShow)
				return;
            var callbackList = callback.ToList ();
            // Added after the caller's callbacks, so the popup is deactivated only after they run
            // at the end of the reverse tween.
            callbackList.Add (() => myGameObject.SetActive (false));
			isShow = false;
			ShowStack.Remove (this);
			onHide = null;
			callbackList.Where (a => a != null).Each (a => onHide += a);

            var last = ShowStack.LastOrDefault ();
            if (last != null)
                last.EnableTouch ();
            if (ShowStack.Count == 0) {
				BlackBg.Instance.Hide ();
			}

				OnBeforeHide ().Subscribe (_ => HideAnimation ());
		}

		protected virtual void OnFinished ()
		{
			// Forward means a Show animation just ended and Reverse means a Hide animation; the
			// public OnHide event runs before the per-call hide callbacks.
			switch (tweenScale.direction) {
			case AnimationOrTween.Direction.Forward:
				if (onShow != null) onShow ();
				break;

			case AnimationOrTween.Direction.Reverse:
				if (OnHide != null) OnHide ();
				if (onHide != null) onHide ();
				break;
			}
		}

		protected virtual void ShowAnimation ()
		{
			tweenAlpha.PlayForward ();
			tweenScale.PlayForward ();
		}

		protected virtual void HideAnimation ()
		{
            tweenAlpha.PlayReverse ();
			tweenScale.PlayReverse ();
		}

		public virtual void Remove ()
		{
			// Delegates are unhooked before destruction; OnDestroy then takes the popup off the
			// stack.
			if (close != null) EventDelegate.Remove (close.onClick, OnClickClose);
			EventDelegate.Remove (tweenScale.onFinished, OnFinished);
			Destroy (gameObject);
		}

		protected virtual void OnDestroy ()
		{
			// Destroying a shown popup still restores touch on the new top and hides the
			// background when empty, but runs no animation or callbacks.
			if (ShowStack.Contains (this)) {
				ShowStack.Remove (this);
				var last = ShowStack.LastOrDefault ();
				if (last != null)
					last.EnableTouch ();
				if (ShowStack.Count == 0)
					BlackBg.Instance.Hide ();
			}
		}

		protected virtual void OnClickClose ()
		{
			// Closing goes through BackStack rather than calling Hide directly.
			BackStack.Pop (1);
		}
	}
}
