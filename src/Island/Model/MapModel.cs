/*
 * Tracks the contents placed on a user's map and checks placement limits against the user level
 * table in the master data. SetUser must be called before MaxCost or the placement check, since
 * both read the stored user's lv. Cost is recomputed from the placed contents on every read.
 */
using System;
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
	public class MapModel<T> : Iterator<T>
	where T : Content, new()
	{
		private UserInfo userInfo;
		public int X = 64;
		public int Z = 64;

		public int MaxCost { get { return Master.UserLv.Get(userInfo.lv).cost; } }
		public int Cost
		{
			get { 
				// Sums the master cost of every placed content.
				var cost_sum = 0;

				foreach(var content in this)
				{
					cost_sum += content.Master.cost;	
				}

				return cost_sum;
			}
		}

		public void SetUser(UserInfo userInfo)
		{
			this.userInfo = userInfo;
		}

		/// <summary>
		/// Map 情報を更新
		/// </summary>
		public override void Update(JsonData obj_list)
		{
			var contents = JsonMapper.ToObject<T[]>(obj_list.ToJson()).ToList();

			foreach(var content in contents)
			{
				// A content with a known id replaces the old one: the old entry is removed and the
				// new one is appended at the end. Unknown ids are simply added. Two old entries
				// with the same id make SingleOrDefault throw.
				if (this.contents.Any(m => m.id == content.id))
				{
					var old = this.contents.SingleOrDefault(m => m.id == content.id);
					this.contents.Remove(old);
					Add(content);
				}
				else
				{
					Add(content);
				}
			}
		}


		public bool IsEnoughCost(int needCost)
		{
			// For example, needCost 5, Cost 20 and MaxCost 25 give 25 <= 25, which is true.
			return needCost + Cost <= MaxCost;
		}

		public bool IsEnoughMaxPlacementCount(int obj_id)
		{
			// Counts the one about to be placed. With 2 of this obj_id already placed and a limit
			// of 3, 3 <= 3 allows it.
			return (this.Where(content => content.obj_id == obj_id).Count() + 1 <= Master.UserLv.Get(userInfo.lv).GetMaxPlacementCount(obj_id));
		}
	}
}
