namespace Island.Model
{
	/// <summary>
	/// A coin shop product (Shop/coin product_list row): coins for diamonds.
	/// </summary>
	public class ShopCoin
	{
		public int product_id;
		public int diamond;
		public int amount_paid;
		public int amount_free;
		public int Amount;
	}
}
