/*
 * Row class for the m_item master; its static lookups read the current rows of that table and
 * return the first matching item, or null when none matches.
 */
using System.Collections.Generic;
using System.Linq;

namespace Island.Master
{
	/// <summary>Item master (m_item).</summary>
	public class Item
	{
		public int item_id;
		public string name;
		public string description;
		public string sub_description;
		public int category1;
		public int category2;
		public int rarity;
		public int hold_max;
		public int stamina;
		public int tension;
		public int camp_effect_value;
		public int quest_effect_value;
		public GatherType gather_type;
		public int avatar_id;
		public int avatar_combine_id;
		public int diamond_cnt;
		public int kiosk_price;
		public int manured_flag;

		/// <summary>
		/// Fetched from Table on every access, so each Get scans the rows from the start.
		/// </summary>
		public static List<Item> Items { get { return Table<Item>.Rows("m_item"); } }

		public static Item Get(int item_id)
		{
			return Items.FirstOrDefault(i => i.item_id == item_id);
		}

		public static Item GetByAvatarId(int avatar_id)
		{
			return Items.FirstOrDefault(i => i.avatar_id == avatar_id);
		}

		/// <summary>The avatar part this item puts on, or null.</summary>
		public Avatar Avatar { get { return Avatar.Get(avatar_id); } }
	}
}
