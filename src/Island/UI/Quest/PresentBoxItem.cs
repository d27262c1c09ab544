/*
 * One row of the present list, showing the sender's name and the item icon for a Present. The row
 * raises OnSelect with that present when its button is clicked, and OnDestroy goes through
 * OnDestory to remove the click handler.
 */
using UnityEngine;
using System.Collections.Generic;
using Island.Quest;
using System;

namespace Island.UI.Quest
{
	public class PresentBoxItem : MyMonoBehaviour
	{
		protected Model.Quest.Present model;

		protected ResourceIcon item;
		protected UILabel playerName;
		protected UIButton button;

		public event Action<Model.Quest.Present> OnSelect;

		protected override void Awake ()
		{
			base.Awake ();

			item = ResourceIcon.Create (cachedTransform.Find ("Icon"), false, false, false, false);
			playerName = cachedTransform.Find ("PlayerName").GetComponent<UILabel> ();
			button = cachedTransform.Find ("Button").GetComponent<UIButton> ();

			button.onClick.Add (new EventDelegate (OnClickButton));
		}

		protected void OnClickButton ()
		{
			// Clicks before the first Render are ignored.
			if (model == null)
				return;

			if (OnSelect != null)
				OnSelect (model);
		}

		public void Render (Model.Quest.Present model)
		{
			this.model = model;

			playerName.text = model.from_user_name;

			item.Render (model.item, 0, ResourceIcon.AmountType.Default, false);
		}

		protected void OnDestory(){
			button.onClick.Remove (new EventDelegate (OnClickButton));
		}

		private void OnDestroy()
		{
			OnDestory();
		}
	}
}
