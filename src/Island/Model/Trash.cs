using System;

namespace Island.Model
{
	/// <summary>
	/// One piece of trash in a camp. It grows a level a day after create_date (levels 2 to 4) and,
	/// at level 4, gives its dumper items from item_collectable_date on.
	/// </summary>
	public class Trash
	{
		const int HoursPerLevel = 24;

		public int user_obj_id;
		public int from_user_id;
		public string from_user_name;
		public string create_date;
		public string item_collectable_date;

		public DateTime? LvUpDate2 { get { return LvUpDate(2); } }
		public DateTime? LvUpDate3 { get { return LvUpDate(3); } }
		public DateTime? LvUpDate4 { get { return LvUpDate(4); } }

		public DateTime ItemCollectableDate
		{
			get { return string.IsNullOrEmpty(item_collectable_date) ? DateTime.MaxValue : DateTime.Parse(item_collectable_date); }
			set { item_collectable_date = value.ToString(); }
		}

		DateTime? LvUpDate(int lv)
		{
			if (string.IsNullOrEmpty(create_date)) return null;
			return DateTime.Parse(create_date).AddHours(HoursPerLevel * (lv - 1));
		}
	}
}
