/*
 * Lists the user's mission categories. Import replaces the whole list, and ClearedCount counts the
 * categories that are cleared.
 */
using System;
using System.Linq;
using UnityEngine;
using LitJson;
using System.Collections.Generic;

namespace Island.Model
{
	/// <summary>
	/// ミッションカテゴリーリストモデル
	/// ミッションに紐づくイベント等は、ミッションモデル内に存在するので
	/// コンテンツレイヤはミッションモデル内には無いほうが良いかも？
	/// </summary>
	public class MissionCategories : Iterator<MissionCategory>
	{
		public void Import(JsonData json)
		{
			// Adds straight to contents, so the duplicate check in Add is not applied.
			contents.Clear();
			contents.AddRange(JsonMapper.ToObject<List<MissionCategory>>(json.ToJson()));
		}

		public int ClearedCount { get { return this.Where(c => c.Cleared).Count(); } }
	}
}
