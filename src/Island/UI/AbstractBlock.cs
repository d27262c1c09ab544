/*
 * Drives one full-screen UI block through a shared show and hide life cycle, kept in a static
 * stack that every block shares. A navigator calls FromBeforeShow when a block is pushed and
 * ToBeforeHide when it is popped. It calls ToAfterHide and FromAfterShow when a block is covered
 * by another or uncovered again. Each of these calls returns an observable chain. The chain runs,
 * in order, an optional screen fade, the Prepare hooks, the title plate update and a horizontal
 * slide. Subclasses override the Prepare hooks, Title and the animations, and they react to
 * orientation changes through OnLandscape and OnPortrait.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Island;
using Island.UI;
using Island.Model;
using DG.Tweening;
using UniRx;

namespace Island.UI
{
	public abstract class AbstractBlock : MyMonoBehaviour, IFragment
	{
		public System.Action OnShown;
		public System.Action OnHidden;
		public System.Action OnPrepareFromBeforeShow;
		public System.Action OnPrepareToBeforeHide;

		/// <summary>
		/// Looked up once in Awake and used by every Show and Hide, so a TitlePlate must exist in
		/// the scene before any block wakes.
		/// </summary>
		protected TitlePlate titlePlate;

		protected Tween playingTween;
		protected CompositeDisposable disposables = new CompositeDisposable();
		protected CompositeDisposable blockDisposables { get { return disposables; } }
		protected Transform frame { get { return myTransform; } }

		/// <summary>
		/// Holds blocks in push order; the last entry is the topmost, and ToBeforeHide looks at it
		/// to decide whether to fade.
		/// </summary>
		static List<AbstractBlock> stack = new List<AbstractBlock>();

		private static readonly UniRx.Subject<int> onStackChanges = new UniRx.Subject<int>();
		/// <summary>
		/// Each access builds a new property that starts at the current stack count and then
		/// follows every count the subject emits.
		/// </summary>
		public static ReactiveProperty<int> OnStackChanges { get { return onStackChanges.ToReactiveProperty<int>(Island.UI.AbstractBlock.stack.Count); } }

		public static void Clear()
		{
			Island.UI.AbstractBlock.stack.Clear();
			Island.UI.AbstractBlock.onStackChanges.OnNext(0);
		}

		public virtual string Title { get { return null; } }
		public virtual bool swScroll { get { return true; } }
		public virtual string BackButtonLabel { get { return "戻る"; } }
		public virtual bool CanBack { get { return true; } }

		public bool IsHideBefore
		{
			get { return true; }
		}

		public bool IsShow { get; protected set; }

		protected TextureBg.BgType background = TextureBg.BgType.BlurredRenderTexture;
		public TextureBg.BgType Background
		{
			get { return background; }
			set { background = value; }
		}

		protected virtual bool UseFadeTransition { get { return true; } }

		protected override void Awake()
		{
			base.Awake();

			titlePlate = FindObjectOfType<TitlePlate>();
		}

		protected virtual void Start()
		{
			// 画面向きの変更を検知
			OrientationObserver.OnSwitch
			.Subscribe(o =>
			{
				if (OrientationObserver.IsLandscape())
				{
					OnLandscape();
				}
				else
				{
					OnPortrait();
				}
			})
			.AddTo(disposables);

			if (UseFadeTransition)
			{
				// Fading blocks start inactive; Show reactivates them once the fade chain reaches
				// it.
				myGameObject.SetActive(false);
			}
		}

		protected virtual IObservable<Unit> PrepareFromBeforeShow()
		{
			OnPrepareFromBeforeShow.Call();
			return Observable.Return(Unit.Default);
		}

		protected virtual IObservable<Unit> PrepareFromAfterShow()
		{
			return Observable.Return(Unit.Default);
		}

		protected virtual IObservable<Unit> PrepareToAfterHide()
		{
			return Observable.Return(Unit.Default);
		}

		protected virtual IObservable<Unit> PrepareToBeforeHide()
		{
			OnPrepareToBeforeHide.Call();
			return Observable.Return(Unit.Default);
		}

		public IObservable<Unit> FromBeforeShow()
		{
			IsShow = true;

			// stackに積む
			stack.Add(this);
			onStackChanges.OnNext(stack.Count);

			TextureBg.Instance.SetBackground(Background);

			// The fade runs only for the first fading block pushed while the background is hidden.
			// Blocks pushed on top of it while the background is already up just slide in.
			if (UseFadeTransition
			&& !TextureBg.Instance.IsShow)
			{
				// フェードしながらの表示
				return TransitionManager.Instance.FadeOut(0.6f)
				.Do(_ => TextureBg.Instance.Show())
				.SelectMany(_ => PrepareFromBeforeShow())
				.SelectMany(_ => TransitionManager.Instance.FadeIn(0.4f))
				.SelectMany(_ => Show(true));
			}

			return PrepareFromBeforeShow()
			.SelectMany(_ => Show(true));
		}

		public IObservable<Unit> FromAfterShow()
		{
			IsShow = true;

			// Only the background is restored here; the stack is untouched because this block
			// never left it while covered.
			TextureBg.Instance.SetBackground(Background);

			return PrepareFromAfterShow()
			.SelectMany(_ => Show(false));
		}

		public IObservable<Unit> ToAfterHide()
		{
			IsShow = false;
			return Hide(false)
			.SelectMany(_ => PrepareToAfterHide());
		}

		public IObservable<Unit> ToBeforeHide()
		{
			IsShow = false;

			// stackから除く
			stack.Remove(this);
			onStackChanges.OnNext(stack.Count);

			if (UseFadeTransition)
			{
				// The block now on top, or null when this was the last one.
				var lastBlock = stack.LastOrDefault();
				// Fades only when no fading block remains underneath, because the shared
				// background must go away. Example: popping the only fading block zips
				// FadeOut(0.6) with the slide-out, hides the background, runs the hook, then
				// FadeIn(0.4).
				if (TextureBg.Instance.IsShow
				&& (lastBlock == null
				|| !lastBlock.UseFadeTransition))
				{
					// フェードしながらの非表示
					return Observable.Zip(new IObservable<Unit>[]
					{
						TransitionManager.Instance.FadeOut(0.6f),
						Hide(true)
					})
					.Do(_ => TextureBg.Instance.Hide(true))
					.SelectMany(_ => PrepareToBeforeHide())
					.SelectMany(_ => TransitionManager.Instance.FadeIn(0.4f))
					.Do(_ =>
					{
						OnHidden.Call();
					});
				}
			}
			return Hide(true)
			.SelectMany(_ => PrepareToBeforeHide())
			.Do(_ =>
			{
				OnHidden.Call();
			});
		}

		protected virtual IObservable<Unit> Show(bool fromBefore)
		{
			// Activates the object before the title plate and the animation run, so the slide is
			// visible and Start-deactivated blocks reappear.
			myGameObject.SetActive(true);
			OnShown.Call();

			// A null or empty Title hides the plate entirely; otherwise CanBack decides whether
			// its back button works.
			if (!string.IsNullOrEmpty(Title))
			{
				titlePlate.Show(Title, BackButtonLabel);
				titlePlate.SetBackButtonEnable(CanBack);
			}
			else
			{
				titlePlate.Hide();
			}

			return ShowAnimation(fromBefore);
		}

		protected virtual IObservable<Unit> ShowAnimation(bool fromBefore)
		{
			// Kills any running tween on this transform so a new slide does not fight an
			// unfinished one.
			myTransform.DOKill();

			// Coming from before starts off-screen at +Width and otherwise at -Width. With
			// swScroll false the block keeps its current x and still tweens to 0 over 0.5s.
			if (swScroll)
				myTransform.localPosition = fromBefore ? new Vector3(UIManager.Instance.Width, 0, 0) : new Vector3(-UIManager.Instance.Width, 0, 0);
			return myTransform.DOLocalMoveX(0.0f, 0.5f)
			.SetEase(Ease.InCubic)
			.AsObservable();
		}

		protected virtual IObservable<Unit> Hide(bool toBefore)
		{
			// titlePlateはここで消す
			titlePlate.Hide();

			return HideAnimation(toBefore)
			.Do(_ =>
			{
				myGameObject.SetActive(false);
			});
		}

		protected virtual IObservable<Unit> HideAnimation(bool toBefore)
		{
			myTransform.DOKill();

			// Leaving toward before exits to +Width and otherwise to -Width, mirroring
			// ShowAnimation.
			var to = toBefore ? new Vector3(UIManager.Instance.Width, 0, 0) : new Vector3(-UIManager.Instance.Width, 0, 0);
			// Already at the target, so the chain completes at once instead of running a
			// zero-length tween.
			if (myTransform.localPosition == to)
			{
				return Observable.Return(Unit.Default);
			}

			return myTransform.DOLocalMove(to, 0.5f)
			.SetEase(Ease.InCubic)
			.AsObservable();
		}

		public void Unshift()
		{
			// Places this block at the bottom of the stack, beneath all others, without emitting a
			// new count.
			stack.Insert(0, this);
		}

		public bool checkCategoryLock(int category_id)
		{
			// SingleOrDefault throws if more than one user category shares the id.
			MissionCategory category = GlobalObject.Instance.UserMissionCategories.SingleOrDefault(mc =>
				mc.category_id == category_id);
			// Counts as locked when the user has no such category, when it is flagged Locked, or
			// when its master has a nonzero test_flag.
			return category == null || category.Locked || category.Master.test_flag != 0;
		}

		protected virtual void OnLandscape()
		{
		}

		protected virtual void OnPortrait()
		{
		}

        protected virtual void OnDestroy()
        {
            // Drops subscriber callbacks, removes the block from the shared stack, announces the
            // new count and ends the orientation subscription.
            OnShown = OnHidden = OnPrepareFromBeforeShow = OnPrepareToBeforeHide = null;
            stack.Remove(this);
            onStackChanges.OnNext(stack.Count);
            disposables.Dispose();
        }
    }
}
