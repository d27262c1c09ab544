/*
 * Shows the user's paid and free diamond counts, read from User.Instance. The counts are refreshed
 * on the before-show path, so they update each time the block is pushed and not when it is
 * uncovered again.
 */
using UnityEngine;
using System;
using UniRx;
using Island.Model;

namespace Island.UI
{
	public class DiamondNumBlock : AbstractBlock
	{
		protected UILabel paidLabel, freeLabel;

        public override string Title
        {
            get
            {
                return "ダイヤ購入情報";
            }
        }

		protected override void Awake()
		{
			base.Awake();
			paidLabel = myTransform.Find("Frame/Texture/PaidDiamond/Amount/Back/Label").GetComponent<UILabel>();
			freeLabel = myTransform.Find("Frame/Texture/FreeDiamond/Amount/Back/Label").GetComponent<UILabel>();

        }

        protected override IObservable<Unit> PrepareFromBeforeShow()
        {
            // Labels are written before base runs, so OnPrepareFromBeforeShow subscribers already
            // see the new values.
            freeLabel.text = Island.Model.User.Instance.diamond_free.ToString();
            paidLabel.text = Island.Model.User.Instance.diamond_paid.ToString();
            return base.PrepareFromBeforeShow();
        }
    }
}
