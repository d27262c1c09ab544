/*
 * Rucksack entry widget created from a prefab; SetItem renders the item's master icon and name
 * along with its amount.
 */
using UnityEngine;
using UniRx;
using Island;
using Island.UI;
using Island.Master;
using Island.Model;

namespace Island.UI
{
	/// <summary>
	/// リュックの中身の表示
	/// アイテム画像 アイテム名 名数
	/// </summary>
	public class InventoryIcon : MyMonoBehaviour
	{
		public static InventoryIcon Create()
		{
			var go = Util.Instantiate("Prefabs/NewUI/Base/InventoryIcon");
			var icon = go.GetComponent<InventoryIcon>();
			return icon;
		}

		protected ItemPair item;

        public ItemPair Item
        {
            get { return item; }
        }
		protected Icon icon;
		protected UILabel itemName;
		protected UILabel amount;

		protected override void Awake()
		{
			base.Awake();

			icon = myTransform.Find("Icon").GetComponent<Icon>();
			itemName = myTransform.Find("Name").GetComponent<UILabel>();
			amount = myTransform.Find("Amount").GetComponent<UILabel>();
		}

		public void SetItem(ItemPair item)
		{
			// Skips the redraw when the given pair equals the stored one by ItemPair's own
			// comparison; the stored pair is updated either way.
			if (this.item != item) {
				var master = Island.Master.Item.Get(item.item_id);
								
				icon.Render(master);
				amount.text = item.amount.ToString();
				itemName.text = master.name;
			}
			this.item = item;
		}
	}
}
