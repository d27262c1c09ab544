namespace Island.UI
{
	/// <summary>
	/// アイテムアイコン、所持数付き
	/// </summary>
	public class NeedItemIcon : ItemIconBase
	{
		protected UISprite background;
		protected UILabel amount;
		
		protected override void Awake()
		{
			base.Awake();

			// The Label child is optional; Render skips the amount text when it is missing.
			if (myTransform.Find("Label") != null)
			{
				amount = myTransform.Find("Label").GetComponent<UILabel>();
			}
		}
		
		/// <summary>
		/// レンダリングする
		/// </summary>
		/// <param name="item"></param>
		/// <param name="haveAmount">所持数</param>
		public void Render(ItemPair item, int haveAmount)
		{
			base.Render(item);
			if (amount == null)
			{
				return;
			}
			
			// 必要数に満たない場合は赤くする
			if (item.amount > haveAmount)
			{
				amount.text = string.Format("[FF0000]{0}/{1}", haveAmount, item.amount);
			}
			else
			{
				amount.text = string.Format("{0}/{1}", haveAmount, item.amount);
			}
		}
	}
}
