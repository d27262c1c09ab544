/*
 * Row class for m_mission_sub; import stores server JSON through Table, and Get scans SubMissions
 * for the first row with the id, or null when there is none.
 */
using System.Collections.Generic;
using System.Linq;
using LitJson;

namespace Island.Master
{
	/// <summary>Sub-mission master (m_mission_sub).</summary>
	public class SubMission
	{
		public int sub_mission_id;
		public string name;

		public static List<SubMission> SubMissions { get { return Table<SubMission>.Rows("m_mission_sub"); } }

		public static void import(JsonData data)
		{
			Table<SubMission>.Import(data);
		}

		public static SubMission Get(int sub_mission_id)
		{
			return SubMissions.FirstOrDefault(s => s.sub_mission_id == sub_mission_id);
		}
	}
}
