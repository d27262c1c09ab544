/*
 * Base for dream-note UI blocks that fade in over a page-flip background. They leave either by
 * fading out or by a page turn from DreamNotePaginationCamera. The show preparers hide the panel
 * and show the background. HideAnimation picks the exit based on the fragment recorded before
 * showing.
 */
using System;
using Island.UI;
using UnityEngine;
using UniRx;

namespace Island.UI.Base
{
	public class AbstractDreamNoteBlock : AbstractBlock
	{
		protected DreamNotePaginationCamera flip;
		protected TweenAlpha alpha;
		protected UIPanel panel;
		
		protected IFragment before;
		
		protected override void Awake()
		{
			base.Awake();
			
			panel = GetComponent<UIPanel>();
			flip = FindObjectOfType<DreamNotePaginationCamera>();
			alpha = GetComponent<TweenAlpha>();
		}
		
		protected override IObservable<Unit> PrepareFromBeforeShow()
		{
			// This is set only here, so after a show from the after side it keeps its earlier
			// value, which starts as null.
			before = Fragments.GetBeforeFragment(this);

			if (myGameObject.layer != 22)
				Util.ChangeLayer(myGameObject, 22);
			
			panel.alpha = 0f;
			flip.ShowBg(immediate: true);
			
			return base.PrepareFromBeforeShow();
		}
		
		protected override IObservable<Unit> PrepareFromAfterShow()
		{
			if (myGameObject.layer != 22)
				Util.ChangeLayer(myGameObject, 22);
			
			panel.alpha = 0f;
			flip.ShowBg(immediate: false);
			
			return base.PrepareFromAfterShow();
		}
		
		protected override IObservable<Unit> ShowAnimation(bool fromBefore)
		{
			// The first PlayForward sets the direction so that ResetToBeginning rewinds to the
			// forward start. The second PlayForward restarts the fade.
			alpha.PlayForward();
			alpha.ResetToBeginning();
			alpha.PlayForward();
			return Observable.Timer(TimeSpan.FromSeconds(alpha.duration)).Select(_ => Unit.Default);
		}

		protected override IObservable<Unit> PrepareToBeforeHide()
		{
			return base.PrepareToBeforeHide()
				.Do(_ => flip.HideBg(immediate: false));
		}
		
		protected override IObservable<Unit> PrepareToAfterHide()
		{
			return base.PrepareToAfterHide()
				.Do(_ => flip.HideBg(immediate: false));
		}
		
		protected override IObservable<Unit> HideAnimation(bool toBefore)
		{
			SoundManager.Instance.PlaySE("Sounds/Common/SE/34", 0f, false, false, false);
			
			if (toBefore)
			{
				// Going back to nothing or to another DreamNoteBlock fades out. Any other previous
				// fragment gets a left-to-right page turn that clears the panel alpha.
				if (before == null || before is DreamNoteBlock)
				{
					alpha.PlayReverse();
					alpha.ResetToBeginning();
					alpha.PlayReverse();
					return Observable.Timer(TimeSpan.FromSeconds(alpha.duration)).Select(_ => Unit.Default);
				}
				else
				{
					return flip.LeftToRight(() => panel.alpha = 0f);
				}
			}
			else
			{
				return flip.RightToLeft(() => panel.alpha = 0f);
			}
			
			
		}
	}
}
