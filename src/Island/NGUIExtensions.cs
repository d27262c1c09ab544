using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UniRx;

namespace Island
{
    /// <summary>
    /// Rx and timing helpers for NGUI widgets.
    /// </summary>
    public static class NGUIExtensions
    {
        /// <summary>
        /// Each click of the button (its onClick list) as an item; disposing the subscription
        /// takes the callback off the list again.
        /// </summary>
        public static IObservable<UIButton> AsClickObservable(this UIButton button)
        {
            return Observable.Create<UIButton>(observer =>
            {
                EventDelegate.Callback callback = () => observer.OnNext(button);
                EventDelegate.Add(button.onClick, callback);
                return Disposable.Create(() => EventDelegate.Remove(button.onClick, callback));
            });
        }

        /// <summary>
        /// Resets the scroll view after the given number of frames, once the grid under it has
        /// been laid out.
        /// </summary>
        public static void ResetPositionOnNextUpdate(this UIScrollView scrollView, int frames = 1)
        {
            if (scrollView == null)
            {
                return;
            }
            // An inactive view cannot run a coroutine; it is reset at once.
            if (!scrollView.gameObject.activeInHierarchy)
            {
                scrollView.ResetPosition();
                return;
            }
            scrollView.StartCoroutine(ResetAfter(scrollView, frames));
        }

        static IEnumerator ResetAfter(UIScrollView scrollView, int frames)
        {
            for (int i = 0; i < frames; i++)
            {
                yield return null;
            }
            if (scrollView != null)
            {
                scrollView.ResetPosition();
            }
        }
    }

    /// <summary>
    /// DOTween tweens as observables.
    /// </summary>
    public static class DOTweenObservableGlue
    {
        /// <summary>
        /// One Unit and completion when the tween completes (also for subscribers that come
        /// after it). The tween's own OnComplete callback runs first.
        /// </summary>
        public static IObservable<Unit> AsObservable(this Tween tween)
        {
            bool done = false;
            List<IObserver<Unit>> observers = new List<IObserver<Unit>>();
            TweenCallback previous = tween.onComplete;
            tween.OnComplete(() =>
            {
                if (previous != null) previous();
                done = true;
                IObserver<Unit>[] current = observers.ToArray();
                observers.Clear();
                foreach (IObserver<Unit> o in current)
                {
                    o.OnNext(Unit.Default);
                    o.OnCompleted();
                }
            });
            return Observable.Create<Unit>(observer =>
            {
                if (done)
                {
                    observer.OnNext(Unit.Default);
                    observer.OnCompleted();
                    return Disposable.Empty;
                }
                observers.Add(observer);
                return Disposable.Create(() => observers.Remove(observer));
            });
        }
    }
}
