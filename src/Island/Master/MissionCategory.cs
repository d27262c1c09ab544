/*
 * Row class for m_mission_category; import stores server JSON through Table, and Get finds a
 * category by id, or null when it is absent.
 */
using System.Linq;
using LitJson;

namespace Island.Master
{
	/// <summary>Mission category master (m_mission_category).</summary>
	public class MissionCategory
	{
		public int category_id;
		public string name;
		public int unlock_coin;
		public int test_flag;

		public static void import(JsonData data)
		{
			Table<MissionCategory>.Import(data);
		}

		public static MissionCategory Get(int category_id)
		{
			return Table<MissionCategory>.Rows("m_mission_category").FirstOrDefault(c => c.category_id == category_id);
		}
	}
}
