/*
 * Lists the user's missions and attaches reward item ids to them from a flat list of mission and
 * item rows.
 */
using System;
using System.Linq;
using UnityEngine;
using LitJson;
using System.Collections.Generic;

namespace Island.Model
{
	/// <summary>
	/// ミッションリストモデル
	/// </summary>
	public class Missions : Iterator<Mission>
	{
		public void Import(JsonData json)
		{
			contents.Clear();
			contents.AddRange(JsonMapper.ToObject<List<Mission>>(json.ToJson()));
		}

		/// <summary>
		/// ミッション報酬アイテム一覧情報のインポート
		/// </summary>
		public void ImportGetItems(JsonData items)
		{
			// ミッションID:アイテムID のリストを作る
			var mission_item = new Dictionary<int, List<int>>();
			// Groups rows by mission without repeating an item. For example, rows (5,10), (5,10),
			// (5,11) become mission 5 with [10, 11].
			for(var i = 0; i < items.Count; ++i)
			{
				var item = items[i];
				var mission_id = (int)item["mission_id"];
				var item_id = (int)item["item_id"];
				
				if(!mission_item.ContainsKey(mission_id))
					mission_item.Add(mission_id, new List<int>());
				if(!mission_item[mission_id].Contains(item_id))
					mission_item[mission_id].Add(item_id);
			}

			// 対象となるミッションに対して、特定アイテム獲得かどうかの判定を入れる
			foreach(var kvp in mission_item)
			{
				// Missions not in the list are skipped. A matched mission's get_items is replaced,
				// not merged.
				var content = this.SingleOrDefault(c => c.mission_id == kvp.Key);
				if(content != null)
					content.get_items = kvp.Value;
			}
		}

	}
}
