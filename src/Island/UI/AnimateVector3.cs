using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace Island.UI
{
	/// <summary>
	/// One lazily created, persistent animator per T; each transform has at most one running queue.
	/// </summary>
	public abstract class AnimateVector3<T> : MonoBehaviour where T : AnimateVector3<T>
	{
		protected static T instance;
		abstract protected void SetValue(AnimationQueue queue, Vector3 value);
		abstract protected void SetFrom(AnimationQueue queue);
		protected List<AnimationQueue> queues = new List<AnimationQueue>();

		public static T Instance
		{
			get
			{
				if (instance == null)
				{
					instance      = new GameObject() {name = typeof(T).ToString()}.AddComponent<T>();
				}

				return instance;
			}
		}

		protected void Awake()
		{
			DontDestroyOnLoad(gameObject);
		}

		protected void LateUpdate()
		{
			int count = queues.Count;

			if ( count == 0 )
			{
				return;
			}

			float delta = Time.deltaTime;

			// Iterates backwards so RemoveAt does not shift entries still to visit.
			while ( 0 <= --count )
			{
				AnimationQueue queue = queues[count];
				queue.elapsed += delta;
				float ratio           = queue.easing(queue.elapsed, 0, 1, queue.duration);
				// Past the duration the exact target is applied, so easing overshoot or rounding
				// never leaves the value short.
				bool eltimeover = queue.duration < queue.elapsed;
				Vector3 next          = eltimeover ? queue.to : Vector3.Lerp(queue.from, queue.to, ratio);

				if ( queue.onAnimate != null )
				{
					queue.onAnimate(next);
				}
				else
				{
					SetValue(queue, next);
				}

				if ( eltimeover )
				{
					// Removed before the callback, so a callback that animates the same transform
					// again starts a queue of its own.
					queues.RemoveAt(count);

					if ( queue.onAnimationEnd != null )
					{
						queue.onAnimationEnd(queue);

						// Reset only when a callback exists; the queue is removed either way.
						queue.Reset();
					}
				}
			}
		}

		/// <summary>
		/// Animate the specified t, to, isLocal, duration, easing, callback and onAnimate.
		/// </summary>
		/// <param name='t'>
		/// Object to be animated.
		/// </param>
		/// <param name='to'>
		/// value to animate to.
		/// </param>
		/// <param name='isLocal'>
		/// Flag to animate specified object's localPosition.
		/// </param>
		/// <param name='duration'>
		/// Duration to be animated.
		/// </param>
		/// <param name='easing'>
		/// Easing to use.
		/// </param>
		/// <param name='callback'>
		/// End Animation callback.
		/// </param>
		/// <param name='onAnimate'>
		/// on animate callback. when this set, then will not apply new value.
		/// </param>
		public AnimationQueue Animate(Transform t,
			Vector3 to, bool isLocal, float duration,
			Easing.Function easing, AnimationQueue.OnAnimationEndHandler callback, AnimationQueue.OnAnimateHandler onAnimate)
		{
			// A new request on an animating transform replaces it, firing the previous end
			// callback first. SingleOrDefault throws if the list ever holds two queues for one
			// transform.
			AnimationQueue queue = queues.Where(q => q.transform == t).SingleOrDefault();

			if ( queue == null )
			{
				queue         = new AnimationQueue();
				queues.Add(queue);
			}else{
				var previousEnd = queue.onAnimationEnd;
				queue.onAnimationEnd = null;
				if ( previousEnd != null )
				{
					previousEnd(queue);
				}

				queue.Reset();
			}

			queue.transform     = t;
			queue.isLocal       = isLocal;
			queue.to            = to;
			this.SetFrom(queue);
			queue.duration      = duration;
			queue.easing        = easing;
			queue.onAnimationEnd = callback;
			queue.onAnimate      = onAnimate;

			// No movement needed: finish immediately and drop the queue so LateUpdate never runs
			// it.
			if ( queue.from == queue.to )
			{
				queues.Remove(queue);

				if ( queue.onAnimationEnd != null )
				{
					queue.onAnimationEnd(queue);
				}

				queue.Reset();
			}

			return queue;
		}

		public AnimationQueue Animate(Transform t, Vector3 to, bool isLocal, float duration)
		{
			return Animate(t, to, isLocal, duration, new Easing.Function(Easing.EaseInOutQuad), null, null);
		}


		public AnimationQueue Animate(Transform t, Vector3 to, bool isLocal, float duration, Easing.Function easing)
		{
			return Animate(t, to, isLocal, duration, easing, null, null);
		}

		public AnimationQueue Animate(Transform t, Vector3 to, bool isLocal, float duration, 
			Easing.Function easing, AnimationQueue.OnAnimationEndHandler callback)
		{
			return Animate(t, to, isLocal, duration, easing, callback, null);
		}

		public AnimationQueue Animate(Transform t, Vector3 to, bool isLocal, float duration, 
			AnimationQueue.OnAnimationEndHandler callback)
		{
			return Animate(t, to, isLocal, duration, new Easing.Function(Easing.EaseInOutQuad), callback, null);
		}

		public void Stop(AnimationQueue queue)
		{
			if ( queues.Contains(queue) )
			{
				queues.Remove(queue);
			}
		}
	}
}
