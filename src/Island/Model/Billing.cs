/*
 * Plain data for one purchasable product, its amounts, price and enable flag.
 */
using LitJson;

namespace Island.Model {
	public class Billing {
		public string product_id;
		public string title;
		public string sub_title;
		public int amount_paid;
		public int amount_free;
		public int price;
		public int enable;

	}
}
