/*
 * Drives one speech bubble in the quest timeline at the top of the screen. Show resets both
 * transforms to zero, activates the object and starts a 4-second timer that calls Hide. Each
 * MoveDown slides the bubble one slot lower, and reaching Timeline.MaxShowContent hides it. Hide
 * cancels the timer, slides the inner Container left and, once that tween finishes, deactivates
 * the object and emits OnHide.
 */
using System;
using DG.Tweening;
using UniRx;
using UnityEngine;

namespace Island.UI.Quest 
{
	/** クエスト上部の吹き出し部分の管理クラス */
	public abstract class AbstractTimelineContent : MyMonoBehaviour
	{
		private const double AutoHideTime = 4.0;
		public const int Height = 70;
		public const int Margin = 20;

		protected int index = 0;
		/// <summary>
		/// Kept so that an early Hide can cancel the pending auto-hide timer.
		/// </summary>
		protected IDisposable autoHideDisposable;
		protected Tweener yTweener;
		protected Tweener xTweener;
		protected Transform container;

		private readonly Subject<Unit> onHide = new Subject<Unit> ();
		public IObservable<Unit> OnHide {
			get {
				return onHide.AsObservable ();
			}
		}

		public bool IsShow { get; private set; }

		protected override void Awake ()
		{
			base.Awake ();
			
			container = cachedTransform.Find ("Container");
			this.gameObject.SetActive (false);
		}

		/** 吹き出しを表示 */
		public void Show ()
		{
			index = 0;
			cachedTransform.localPosition = Vector3.zero;
			container.localPosition = Vector3.zero;
			this.gameObject.SetActive (true);

			IsShow = true;

			autoHideDisposable = Observable.Timer (TimeSpan.FromSeconds (AutoHideTime)
			) .Subscribe (_ => Hide ());
		}

		/** 吹き出しを下にずらす */
		public void MoveDown ()
		{
			index++;
			if (yTweener != null) {
				yTweener.Kill ();
			}
			// Each slot is Height plus Margin tall, so at index 2 the target Y is -(70+20)*2 =
			// -180; the previous tween is killed first so two tweens never fight over Y.
			yTweener = cachedTransform.DOLocalMoveY (- (Height + Margin) * index, 0.3f);
			if (index == Timeline.MaxShowContent) {
				Hide ();
			}
		}

		/** 吹き出しを非表示 */
		public void Hide ()
		{
			// The timer and MoveDown can both call Hide, so this guard keeps OnHide from firing
			// twice for one Show.
			if (!IsShow) {
				return;
			}

			IsShow = false;

			if (autoHideDisposable != null) {
				autoHideDisposable.Dispose ();
			}

			if (xTweener != null) {
				xTweener.Kill ();
			}
			
			xTweener = container.DOLocalMoveX (-380f, 0.3f)
				.OnComplete (() => {
					myGameObject.SetActive (false);
					onHide.OnNext (Unit.Default);
				});
		}
	}
}
