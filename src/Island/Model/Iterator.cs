/*
 * Base for model lists of plain objects mapped from JSON with LitJson. Items are exposed through
 * IEnumerable for LINQ queries, and subclasses override Update to merge partial data.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LitJson;
using UniRx;

namespace Island.Model
{
	/// <summary>
	/// アイテムリストなどのコンテナを Contents レイヤーで効率的に処理するためのベースクラス
	/// </summary>
	public abstract class Iterator<T> : IEnumerable<T> where T : new()
	{
		protected List<T> contents = new List<T>();

		IEnumerator<T> IEnumerable<T>.GetEnumerator() { return contents.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return contents.GetEnumerator(); }

		/// <summary>
		/// Skips an item already present by its Equals, which for classes without an override means
		/// the same instance.
		/// </summary>
		public virtual void Add(T content)
		{
			if(!contents.Contains(content))
				contents.Add(content);
		}

		public virtual void Remove(T content)
		{
			if(contents.Contains(content))
				contents.Remove(content);
		}

		/// <summary>
		/// Replaces all contents. The JSON is serialized back to text, mapped to an array of T, and
		/// each element goes through Add.
		/// </summary>
		public virtual void Import(JsonData obj_list)
		{
			contents.Clear();
			foreach(var obj in JsonMapper.ToObject<T[]>(obj_list.ToJson()).ToList())
			{
				Add(obj);
			}
		}

		public virtual void Update(JsonData obj_list)
		{
		}
	}
}
