using System;
using System.Collections.Generic;
using UnityEngine;

namespace Island.Master
{
	/// <summary>The objects placed on a quest map tile (the tile's "_so" asset in a bundle): each names its prefab path.</summary>
	public class QuestMapObjects : ScriptableObject
	{
		public List<Entry> Objects = new List<Entry>();

		[Serializable]
		public class Entry
		{
			public string id;
		}
	}
}
