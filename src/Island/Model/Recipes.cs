using System.Collections.Generic;

namespace Island.Model
{
	/// <summary>
	/// The player's running and finished combines.
	/// </summary>
	public class Recipes<T> : Iterator<T> where T : Recipe, new()
	{
		/// <summary>
		/// Starts a combine of count batches on a facility: takes the materials from the warehouse
		/// (diamonds make up a shortfall) and adds the new recipe; null when they can't be paid.
		/// </summary>
		public Recipe Create(Master.Recipe master, int user_obj_id, int count, int tension, int outputFactor)
		{
			var materials = new List<ItemPair>();
			foreach (var pair in master.in_item_pairs) materials.Add(new ItemPair(pair.item_id, pair.amount * count));
			if (!GlobalObject.Instance.UserWarehouse.ConsumeItemWithDiamond(materials)) return null;

			var recipe = new Recipe(master.combine_id, user_obj_id, count, tension, outputFactor);
			Add((T)recipe);
			return recipe;
		}
	}
}
