/*
 * Shows the item icon for a pair; for null it drops the item, blanks the sprite and shows the
 * Hatena child in its place.
 */
using UnityEngine;
using Island.Master;

namespace Island.UI.Base
{
	public class CombineOutItemIcon : ItemIconBase
	{
		protected GameObject hatena;

		protected override void Awake()
		{
			base.Awake();
			hatena = myTransform.Find("Hatena").gameObject;
		}

		public override void Render(ItemPair item)
		{
			if (item != null)
			{
				base.Render(item);
				hatena.SetActive(false);
			}
			else
			{
				this.item = null;
				sprite.spriteName = string.Empty;
				hatena.SetActive(true);
			}
		}
	}
}
