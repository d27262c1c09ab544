using System.Linq;

namespace Island.Master
{
	/// <summary>Item book reward (m_item_collection_reward) for knowing value items of category1 (and category2, 0 = all).</summary>
	public class ItemCollectionReward
	{
		public int category1;
		public int category2;
		public int value;
		public int resource_type;
		public int resource_id;
		public int amount;

		public static ItemCollectionReward Get(int category1, int category2, int value)
		{
			return Table<ItemCollectionReward>.Rows("m_item_collection_reward")
				.FirstOrDefault(r => r.category1 == category1 && r.category2 == category2 && r.value == value);
		}
	}
}
