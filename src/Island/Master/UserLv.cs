using System.Collections.Generic;
using System.Linq;

namespace Island.Master
{
	/// <summary>User level master (m_user_lv): exp to reach lv, camp cost limit, follow limit.</summary>
	public class UserLv
	{
		public int lv;
		public int exp;
		public int cost;
		public int follow_max;

		public static UserLv Get(int lv)
		{
			return Table<UserLv>.Rows("m_user_lv").FirstOrDefault(u => u.lv == lv);
		}

		/// <summary>How many of obj_id may stand in the camp at this level (m_user_lv_placement); 0 if none.</summary>
		public int GetMaxPlacementCount(int obj_id)
		{
			var row = DB.Query("select max_count from m_user_lv_placement where obj_id = $1 and lv <= $2 order by lv desc limit 1", obj_id, lv).FirstOrDefault();
			return row == null ? 0 : (int)row["max_count"];
		}
	}
}
