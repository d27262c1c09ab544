/*
 * Keeps the list of maps and merges partial JSON updates into it stage by stage.
 */
using System.Linq;
using System.Collections.Generic;
using LitJson;
using UnityEngine;

namespace Island.Model
{
	/// <summary>
	/// マップモデル
	/// コンテンツ
	/// </summary>
	public class Maps<T> : Iterator<T>
	where T : Map, new()
	{
		/// <summary>
		/// Map 情報を更新
		/// </summary>
		public override void Update(JsonData obj_list)
		{
			var maps = JsonMapper.ToObject<List<T>>(obj_list.ToJson());

			// すでにあるものに対しては中身を入れ替え
			// ないものに対しては追加
			foreach(var map in maps)
			{
				if(this.contents.Any(m => m.map_id == map.map_id))
				{
					var oldMap = contents.SingleOrDefault(m => m.map_id == map.map_id);

					// Existing maps keep their instances, and only stages already present are
					// updated in place. Stages with no match are not added, and map-level fields
					// such as status are not copied.
					foreach(var s in map.stage)
					{
						var oldStage = oldMap.stage.Where(st => st.stage_id == s.stage_id).SingleOrDefault();
						if(oldStage != null)
						{
							oldStage.Update(s);
						}
					}
				}
				else
				{
					Add(map);
				}
			}
		}
	}
}
