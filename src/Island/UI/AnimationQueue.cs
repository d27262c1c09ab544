/*
 * Holds one transform's tween state for AnimateVector3: endpoints, elapsed time, easing and
 * callbacks. Reset clears only elapsed and the end callback, so onAnimate and the other fields
 * persist until overwritten.
 */
using UnityEngine;

namespace Island.UI
{
	public class AnimationQueue
	{
		public delegate       void      OnAnimateHandler(Vector3 value);
		public delegate       void      OnAnimationEndHandler(AnimationQueue queue);

		public float elapsed = 0f;
		public Transform transform;
		public Vector3 from;
		public Vector3 to;
		public OnAnimationEndHandler  onAnimationEnd;
		public OnAnimateHandler       onAnimate;
		public Easing.Function easing = new Easing.Function(Easing.EaseInOutQuad);
		public float duration = 0.5f;
		public bool  isLocal  = true;

		public void Reset()
		{
			elapsed         = 0f;
			onAnimationEnd  = null;
		}
	}
}
