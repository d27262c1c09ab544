/*
 * Shows the items received from a group combine and hands them back to the owner when the get
 * button is pressed. The two Init methods do not touch the UI directly. Each stores its setup as
 * an action, and Show runs that action right after base.Show and then clears it, so only the last
 * Init before a Show takes effect. A second Show without a new Init keeps the previous contents.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Island.Base;
using Island.Model;
using System.Linq;

namespace Island.UI.Base
{
	public class Popup_g_combine_itemget : Popup
	{
		// refer from GridContentGroupCombine
		protected GridContentGroupCombine content;
		public GridContentGroupCombine Content { get { return content; } }

		// label
		protected UILabel itemNum; // price
		
		// button
		protected UIButton getButton;
		
		protected ItemIcon icon;
		protected List<ItemPair> getPairs;
		protected System.Action nextShowAction;


		protected override void Awake()
		{
			base.Awake();
			itemNum = cachedTransform.Find("Frame/SelectNum/number").GetComponent<UILabel>();
			icon = cachedTransform.Find("Frame/ItemIcon").GetComponent<ItemIcon>();
			getButton = cachedTransform.Find("Frame/btn_itemget").GetComponent<UIButton>();
			EventDelegate.Add(getButton.onClick, () => { getItems(); } );
		}
		
		protected void Update()
		{

		}

		public void InitCompleteItem(GridContentGroupCombine content, ItemPair pair)
		{
			// A completed item fills the amount label and the icon, and becomes the only pair that
			// is handed over.
			nextShowAction = () =>
			{
				getPairs = new List<ItemPair>();

				this.content = content;

				itemNum.text = pair.amount.ToString();
				icon.Render(pair);

				getPairs.Add(pair);
			};
		}
		
		public void InitReturnItems(GridContentGroupCombine content, List<ItemPair> pairs)
		{
			nextShowAction = () =>
			{
				getPairs = new List<ItemPair>();

				this.content = content;

				// Only the first pair's amount is shown, and the icon is not re-rendered. pairs
				// must contain at least one entry when Show runs.
				itemNum.text = pairs[0].amount.ToString();

				getPairs = pairs;
			};
		}

		public override void Show(IStackable current, params Action[] callback)
		{
			base.Show(current, callback);

			if (nextShowAction != null) nextShowAction();
			nextShowAction = null;
		}
		
		protected void getItems()
		{
			// Hands over whichever pairs the last Show set up.
			content.getItemComplete(getPairs);
		}
	}
}
