/*
 * Holds one user's mission state from JSON, with flags stored as 0 or 1 and exposed as booleans,
 * plus its sub missions. Clearing a mission reads the master record's follow-on lists and opens or
 * unlocks the matching entries in the global user mission and category lists. sub_missions is not
 * created here, so its properties rely on the JSON having supplied it.
 */
using System;
using System.Linq;
using UnityEngine;
using LitJson;
using System.Collections.Generic;

namespace Island.Model
{
	/// <summary>
	/// ミッションモデル
	/// </summary>
	public class Mission
	{
		public List<int> get_items = new List<int>();
		public int mission_id;
		public int open_flag;
		public int lock_flag;
		public int clear_flag;
		public List<SubMission> sub_missions;

		//
		// プロパティ
		//

		public Master.Mission Master { get {return Island.Master.Mission.Get(mission_id);} }
		public bool Opened { get {return open_flag == 1;} }
		public bool Locked { get {return lock_flag == 1;} }
		public int UnClearedSubMissionCount { get { return sub_missions.Where(sm => sm.clear_flag == 0).Count(); } }
		public bool Cleared { get { return clear_flag == 1; } }
		/// <summary>
		/// A cleared mission with no sub missions counts as perfect.
		/// </summary>
		public bool Perfect { get { return Cleared && ( sub_missions.Count == 0 || sub_missions.All(m => m.clear_flag == 1)); } }
		public int SubMissionClearRate
		{
			get {
				int subMissionCount = sub_missions.Count();
				// A mission with no sub missions counts as fully cleared.
				if(subMissionCount == 0)
					return 100;
				int subMissionClearCount = sub_missions.Where(m => m.clear_flag == 1).Count();
				// Logs both counts on every read.
				Debug.Log(string.Format("subMissionCount: {0}, subMissionClearCount: {1}", subMissionCount, subMissionClearCount));
				// For example, 2 of 3 cleared gives 66.67, which rounds to 67.
				return Mathf.RoundToInt((float)subMissionClearCount / (float)subMissionCount * 100);
			}
		}


 		public bool IsSubMissionCleared(int sub_mission_id)
		{
			// Single throws if the id is missing or appears twice.
			var sub_mission = sub_missions.Single(s => s.sub_mission_id == sub_mission_id);

			return sub_mission.clear_flag == 1;
		}


		public void ClearSubMission(int sub_mission_id)
		{
			var sub_mission = sub_missions.Single(s => s.sub_mission_id == sub_mission_id);
			sub_mission.clear_flag = 1;
		}


		/// <summary>
		/// ミッションクリア後の解放処理を行います
		/// </summary>
		public void ClearMission()
		{
			// The early return means the release steps run only once per mission.
			if(clear_flag == 1)
				return;

			clear_flag = 1;

			// Each master reference must match exactly one user entry. Otherwise Single throws and
			// the remaining release steps do not run.
			foreach(var master in Master.NextOpenMissionCategories)
			{
				var mission_category = GlobalObject.Instance.UserMissionCategories.Single(mc => mc.category_id == master.category_id);
				mission_category.Open();
			}

			foreach(var master in Master.NextOpenMissions)
			{
				var mission = GlobalObject.Instance.UserMissions.Single(m => m.mission_id == master.mission_id);
				mission.Open();
			}

			foreach(var master in Master.NextUnlockMissionCategories)
			{
				var mission_category = GlobalObject.Instance.UserMissionCategories.Single(mc => mc.category_id == master.category_id);
				mission_category.UnlockByMission();
			}

			foreach(var master in Master.NextUnlockMissions)
			{
				var mission = GlobalObject.Instance.UserMissions.Single(m => m.mission_id == master.mission_id);
				mission.UnlockByMission();
			}
		}

		
		/// <summary>
		/// 特定ステージに関する獲得ミッションか確認する
		/// </summary>
		public bool IsGatherMission(int stage_id)
		{
			// Both conditions come from the master record, not from this user's state.
			var master = Island.Master.Mission.Get(mission_id);
			return master.target_cd == 1 && master.stage_id == stage_id;
		}

		//
		// Private
		//

		void Open()
		{
			// Called on other Mission instances from ClearMission. A mission that is already open
			// is left unchanged.
			if(open_flag == 1)
				return;

			open_flag = 1;
		}

		void UnlockByMission()
		{
			// lock_flag 0 means unlocked, so this only ever removes the lock.
			if(lock_flag == 0)
				return;

			lock_flag = 0;
		}

		/// <summary>
		/// Master searches all master sub missions with Single on every access, and throws if none
		/// or several match.
		/// </summary>
		public class SubMission
		{
			public int sub_mission_id;
			public int clear_flag;

			// マスタデータ参照用プロパティ
			public Master.SubMission Master { get { return Island.Master.SubMission.SubMissions.Single(sm => sm.sub_mission_id == sub_mission_id); } }
		}
	}
}
