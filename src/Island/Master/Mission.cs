/*
 * Row class for m_mission, with links to its stage, its category rows and its follow-up missions;
 * import hands server JSON to Table, and Get and the Next properties then resolve ids against the
 * stored rows.
 */
using System.Collections.Generic;
using System.Linq;
using LitJson;

namespace Island.Master
{
	/// <summary>Mission master (m_mission); the server sends it again with the mission data (import).</summary>
	public class Mission
	{
		public int mission_id;
		public int category_id;
		public string name;
		public string description;
		public string sub_description;
		public int mission_type;
		public int target_cd;
		public int stage_id;
		public int max_player;
		public string achievement_id;
		public List<int> next_open_missions;
		public List<int> next_open_mission_categories;
		public List<int> next_unlock_missions;
		public List<int> next_unlock_mission_categories;

		public static void import(JsonData data)
		{
			Table<Mission>.Import(data);
		}

		public static Mission Get(int mission_id)
		{
			// No match returns null; with duplicate ids the first row wins.
			return Table<Mission>.Rows("m_mission").FirstOrDefault(m => m.mission_id == mission_id);
		}

		public MissionType MissionType { get { return (MissionType)mission_type; } }
		public string AchievementID { get { return achievement_id; } }
		public Stage Stage { get { return Stage.Get(stage_id); } }
		/// <summary>
		/// Lazy: the ids are looked up each time the sequence is enumerated, an id with no row
		/// gives a null element, and a null id list makes Select throw ArgumentNullException.
		/// </summary>
		public IEnumerable<Mission> NextOpenMissions { get { return next_open_missions.Select(id => Get(id)); } }
		public IEnumerable<MissionCategory> NextOpenMissionCategories { get { return next_open_mission_categories.Select(id => MissionCategory.Get(id)); } }
		public IEnumerable<Mission> NextUnlockMissions { get { return next_unlock_missions.Select(id => Get(id)); } }
		public IEnumerable<MissionCategory> NextUnlockMissionCategories { get { return next_unlock_mission_categories.Select(id => MissionCategory.Get(id)); } }
	}
}
