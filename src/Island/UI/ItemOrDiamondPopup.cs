/*
 * A popup asking to consume a list of items, with diamonds covering any that are lacking. The
 * setters only store configuration, including SetPositive and SetPositiveDiamond.
 * PrepareFromBeforeShow then fills the icon slots from the inventory and decides which positive
 * button to apply. It shows a plain label when nothing is lacking, or when diamonds are
 * disallowed, and a diamond-cost button otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using Island.Master;

namespace Island.UI
{
	public class ItemOrDiamondPopup : PopupContent<ItemOrDiamondPopup>
	{
		protected UILabel messageLabel;
		protected IEnumerable<ItemPair> items;
		protected Inventory inventory;
		/// <summary>
		/// Passed with the item list to NeedDiamondToConsume when items are lacking.
		/// </summary>
		protected int diamondFactor = 1;
		protected string tempPositiveLabel;
		protected Action tempPositiveAction;
		protected bool canUseDiamond = true;
		/// <summary>
		/// Builds the message from the diamond count, where 0 means no diamonds are needed.
		/// </summary>
		protected Func<int, string> getter = diamond =>
		{
			var str = (diamond == 0)
				? "以下のアイテムを使用しますか？"
				: string.Format("ダイヤ{0}個と以下のアイテムを使用しますか？", diamond);

			return str;
		};

		public static ItemOrDiamondPopup Create()
		{
			var ans = CreateInstance<ItemOrDiamondPopup>("Prefabs/NewUI/Common/ItemOrDiamondPopup");
			return ans;
		}

		protected override void Awake()
		{
			base.Awake();
			// Defaults to the user's warehouse until SetInventory replaces it.
			inventory = GlobalObject.Instance.UserWarehouse;
			messageLabel = cachedTransform.Find("Label").GetComponent<UILabel>();
		}

		protected override IObservable<Unit> PrepareFromBeforeShow()
		{
			if (items == null)
			{
				return base.PrepareFromBeforeShow();
			}

			List<ResourceIcon> icons = null;
			var itemsCount = items.Count();

			// Even counts use the IconsEven slots (at most 4) and odd counts the IconsOdd slots
			// (at most 5); e.g. 3 items fill ItemIcon0 to ItemIcon2 of IconsOdd, while 6 items
			// fill only four slots.
			if (itemsCount % 2 == 0)
			{
				icons = Enumerable.Range(0, Math.Min(itemsCount, 4))
					.Select(i => cachedTransform.Find("IconsEven/ItemIcon" + i))
					.Select(t => ResourceIcon.Create(t))
					.ToList();
			}
			else
			{
				icons = Enumerable.Range(0, Math.Min(itemsCount, 5))
					.Select(i => cachedTransform.Find("IconsOdd/ItemIcon" + i))
					.Select(t => ResourceIcon.Create(t))
					.ToList();
			}

			var itemList = items.ToList();
			var lackItems = inventory.GetLackItems(itemList);

			for (var i = 0; i < icons.Count; i++)
			{
				var icon = icons[i];

				if (i < itemList.Count)
				{
					icon.Show();
					var item = itemList[i];

					// Shows the amount held in the inventory against the amount needed.
					icon.Render(
						new ItemPair(item.item_id, inventory.GetItemAmount(item.item_id)),
						item.amount,
						ResourceIcon.AmountType.ShowNeed
					);
				}
				else
				{
					icon.Hide();
				}
			}

			if (lackItems.Count() == 0)
			{
				base.SetPositive(tempPositiveLabel, tempPositiveAction);
				messageLabel.text = this.getter(0);
			}
			else
			{
				var diamond = inventory.NeedDiamondToConsume(itemList, diamondFactor);
				messageLabel.text = this.getter(diamond);

				// With diamonds disallowed, the message still quotes the diamond cost but the
				// button is the plain one.
				if (canUseDiamond)
				{
					base.SetPositiveDiamond(diamond, tempPositiveAction);
				}
				else
				{
					base.SetPositive(tempPositiveLabel, tempPositiveAction);
				}
			}

			return base.PrepareFromBeforeShow();
		}

		public ItemOrDiamondPopup SetInventory(Inventory inventory)
		{
			this.inventory = inventory;
			return this;
		}

		public ItemOrDiamondPopup SetDiamondFactor(int factor)
		{
			diamondFactor = factor;
			return this;
		}

		public ItemOrDiamondPopup SetNeedItems(IEnumerable<ItemPair> items)
		{
			this.items = items;
			return this;
		}

		public ItemOrDiamondPopup SetTextGetter(Func<int, string> getter)
		{
			this.getter = getter;
			return this;
		}

		public ItemOrDiamondPopup SetCanUseDiamond(bool canUseDiamond)
		{
			this.canUseDiamond = canUseDiamond;
			return this;
		}

		/// <summary>
		/// Only stores the label and action; the button is applied in PrepareFromBeforeShow.
		/// </summary>
		public ItemOrDiamondPopup SetPositive(string label, Action onPositive)
		{
			tempPositiveLabel = label;
			tempPositiveAction = onPositive;
			return this;
		}

		public ItemOrDiamondPopup SetPositiveDiamond(int diamond, Action onPositive)
		{
			tempPositiveAction = onPositive;
			return this;
		}
	}
}
