/*
 * Holds one map's progress as mapped from JSON, together with its list of stage states.
 * Stage.Update lets a merge overwrite a stage in place instead of replacing the object.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using LitJson;
using Island.Master;

namespace Island.Model
{
	/// <summary>
	/// マップモデル
	/// エリアの進捗に関する状態を保持しています
	/// </summary>
	public class Map
	{
		public int map_id;
		public int status;
		public List<Stage> stage = new List<Stage>();

		// ゲーム情報
		public Island.Master.Map Master { get { return null; } }
		
		/// <summary>
		/// 起動初回のマップに必要なフラグをリセットする
		/// </summary>
		public void ResetFlag()
		{
			// Only stages with either flag at 1 are touched, and both flags are set to 0 together.
			var stages = stage.Where(s => s.clear_flag == 1 || s.new_flag == 1);

			foreach(var s in stages)
			{
				s.clear_flag = 0;
				s.new_flag = 0;
			}
		}

		/// <summary>
		/// ステージ情報モデル
		/// </summary>
		public class Stage
		{
			public int stage_id;
			public int status;
			public int new_flag;
			public int clear_flag;
			public double activate_rate;
			public int challenge_cnt;
			public int clear_cnt;
			public List<int> get_drop_item = new List<int>();

			/// <summary>
			/// Copies every field except stage_id, so the stage keeps its identity. get_drop_item
			/// takes the other object's list instance rather than copying its elements.
			/// </summary>
			public void Update(Stage newly)
			{
				status = newly.status;
				new_flag = newly.new_flag;
				clear_flag = newly.clear_flag;
				activate_rate = newly.activate_rate;
				challenge_cnt = newly.challenge_cnt;
				clear_cnt = newly.clear_cnt;
				get_drop_item = newly.get_drop_item;
			}
		}
	}
}
