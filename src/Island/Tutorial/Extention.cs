using System;
using System.Collections;
using UnityEngine;

namespace Island.Tutorial
{
	/// <summary>
	/// Small helpers the tutorial uses on game objects, transforms and NGUI widgets.
	/// </summary>
	public static partial class Extention
	{
		public static void Call(Action action)
		{
			if (action != null) action();
		}

		public static void Call<T>(Action<T> action, T param)
		{
			if (action != null) action(param);
		}

		/// <summary>
		/// Lets taps reach the object and its children, or stops them (their colliders).
		/// </summary>
		public static void Enable(this Transform transform, bool enable)
		{
			foreach (var collider in transform.GetComponentsInChildren<Collider>(true)) collider.enabled = enable;
		}

		/// <summary>
		/// Shows the labels under the object at full strength, or dimmed while disabled.
		/// </summary>
		public static void EnableLabelToo(this Transform transform, bool enable)
		{
			foreach (var label in transform.GetComponentsInChildren<UILabel>(true)) label.alpha = enable ? 1f : 0.5f;
		}

		/// <summary>
		/// First descendant (the object itself included) with the given name, searched depth-first;
		/// inactive objects are searched only when includeInactive is set.
		/// </summary>
		public static GameObject FindDeep(this GameObject self, string name, bool includeInactive = false)
		{
			if (self == null || (!includeInactive && !self.activeInHierarchy)) return null;
			if (self.name == name) return self;
			var transform = self.transform;
			for (int i = 0; i < transform.childCount; i++) {
				var found = FindDeep(transform.GetChild(i).gameObject, name, includeInactive);
				if (found != null) return found;
			}
			return null;
		}

		/// <summary>
		/// Calls func after duration seconds, as long as the component is alive and active.
		/// </summary>
		public static void WaitForAWhile(this MonoBehaviour self, float duration, Action func)
		{
			self.StartCoroutine(Wait(duration, func));
		}

		static IEnumerator Wait(float duration, Action func)
		{
			yield return new WaitForSeconds(duration);
			Call(func);
		}

		public static void ResetLocally(this Transform transform)
		{
			transform.localPosition = Vector3.zero;
			transform.localRotation = Quaternion.identity;
			transform.localScale = Vector3.one;
		}

		public static void SetPosY(this Transform transform, float y)
		{
			var position = transform.position;
			position.y = y;
			transform.position = position;
		}

		public static void SetLocalPosY(this Transform transform, float y)
		{
			var position = transform.localPosition;
			position.y = y;
			transform.localPosition = position;
		}

		/// <summary>
		/// Freezes a scroll view where it is (custom movement along no axis).
		/// </summary>
		public static void Lock(this UIScrollView scroll)
		{
			scroll.movement = UIScrollView.Movement.Custom;
			scroll.customMovement = Vector2.zero;
		}

		public static void SetRotX(this Transform transform, float x)
		{
			var euler = transform.eulerAngles;
			euler.x = x;
			transform.eulerAngles = euler;
		}

		public static void SetRotZ(this Transform transform, float z)
		{
			var euler = transform.eulerAngles;
			euler.z = z;
			transform.eulerAngles = euler;
		}

		/// <summary>
		/// Plays the widget's TweenAlpha forward (fade out), then calls onFinished; without a
		/// TweenAlpha the alpha is set at once.
		/// </summary>
		public static void PlayAlphaForward(this UIWidget widget, Action onFinished)
		{
			PlayAlpha(widget, true, onFinished);
		}

		/// <summary>
		/// Plays the widget's TweenAlpha in reverse (fade in), then calls onFinished.
		/// </summary>
		public static void PlayAlphaBackward(this UIWidget widget, Action onFinished)
		{
			PlayAlpha(widget, false, onFinished);
		}

		static void PlayAlpha(UIWidget widget, bool forward, Action onFinished)
		{
			var tween = widget.GetComponent<TweenAlpha>();
			if (tween == null) {
				widget.alpha = forward ? 0f : 1f;
				Call(onFinished);
				return;
			}
			tween.onFinished.Clear();
			if (onFinished != null) EventDelegate.Add(tween.onFinished, () => onFinished());
			if (forward) tween.PlayForward();
			else tween.PlayReverse();
		}

		/// <summary>
		/// The widget's centre in its own space; widgets here are centred on their transform.
		/// </summary>
		public static Vector3 GetLocalCenter(this UIWidget widget)
		{
			return Vector3.zero;
		}

		/// <summary>
		/// The component's class name, as a prefix for log lines.
		/// </summary>
		public static string Name(this Component self)
		{
			return self.GetType().Name;
		}
	}
}
