using System;
using UnityEngine;
using UniRx;

namespace Island.Tutorial
{
	/// <summary>
	/// Shows an NGUI object by playing its tweens forward and hides it by playing them back;
	/// each stream emits once when the last tween has finished.
	/// </summary>
	public class NGUITweenAnimation : MonoBehaviour
	{
		protected UITweener[] tweeners = new UITweener[0];

		protected virtual void Awake()
		{
			tweeners = GetComponentsInChildren<UITweener>(true);
		}

		public virtual IObservable<Unit> Show(Action onfinished = null)
		{
			gameObject.SetActive(true);
			return Play(true, onfinished);
		}

		public virtual IObservable<Unit> Hide()
		{
			return Play(false, () => gameObject.SetActive(false));
		}

		IObservable<Unit> Play(bool forward, Action onfinished)
		{
			var result = new ReplaySubject<Unit>();
			int left = tweeners.Length;
			Action done = () => {
				Extention.Call(onfinished);
				result.OnNext(Unit.Default);
				result.OnCompleted();
			};
			if (left == 0) {
				done();
				return result;
			}
			foreach (var tweener in tweeners) {
				tweener.onFinished.Clear();
				EventDelegate.Add(tweener.onFinished, () => { if (--left == 0) done(); }, true);
				tweener.Play(forward);
			}
			return result;
		}
	}
}
