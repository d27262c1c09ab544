using System.Collections.Generic;
using System.Linq;

namespace Island.Master
{
	/// <summary>Camp facility master (m_facility), one row per obj_id and level.</summary>
	public class Facility
	{
		public int obj_id;
		public int obj_lv;
		public int obj_type;
		public string name;
		public string description;
		public int cost;
		public int need_coin;
		public int need_time;
		public int need_user_lv;
		public List<ItemPair> item_pairs;
		public List<ItemPair> del_item_pairs;
		public int del_exp;
		public int exp;
		public int input_recipe_cnt;
		public int combine_stock_cnt_init;
		public int combine_stock_cnt_max;
		public int animal_cnt_max;
		public List<ItemPair> animal_make_item;
		public int width;
		public int height;
		public double tall;
		public int movable;
		public int upgradable;
		public int storable;
		public int buildable;
		public int kiosk_price;
		public int quest_storage_max;

		static List<Facility> All { get { return Table<Facility>.Rows("m_facility"); } }

		public static Facility Get(int obj_id, int obj_lv = 1)
		{
			return All.FirstOrDefault(f => f.obj_id == obj_id && f.obj_lv == obj_lv);
		}

		public static IEnumerable<Facility> GetsByLv(int obj_lv)
		{
			return All.Where(f => f.obj_lv == obj_lv).ToList();
		}
	}
}
