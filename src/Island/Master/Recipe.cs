using System.Collections.Generic;
using System.Linq;

namespace Island.Master
{
	/// <summary>Recipe master (m_recipe): what facility obj_id makes from in_item_pairs, in need_time seconds.</summary>
	public class Recipe
	{
		public int combine_id;
		public int obj_id;
		public int need_user_lv;
		public int need_time;
		public int exp;
		public List<ItemPair> in_item_pairs;
		public List<ItemPair> out_item_pairs;

		public static List<Recipe> Recipes { get { return Table<Recipe>.Rows("m_recipe"); } }

		public static Recipe Get(int combine_id)
		{
			return Recipes.FirstOrDefault(r => r.combine_id == combine_id);
		}

		public static Recipe GetByOutItem(int item_id)
		{
			return Recipes.FirstOrDefault(r => r.out_item_pairs.Any(p => p.item_id == item_id));
		}

		/// <summary>Seconds for count runs; as the server counts it, tension doesn't shorten it.</summary>
		public int CalculateNeedTime(int tension, int count)
		{
			return need_time * count;
		}
	}
}
