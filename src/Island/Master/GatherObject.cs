using System;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace Island.Master
{
	/// <summary>A stage's gatherable object kind (m_gather_object), as the room sends it with the stage.</summary>
	public class GatherObject
	{
		public GatherType gather_type;
		public int animal_id;
		public string prefab_name;

		public GatherObject(Hashtable hash)
		{
			gather_type = (GatherType)Convert.ToInt32(hash["gather_type"]);
			animal_id = Convert.ToInt32(hash["animal_id"]);
			prefab_name = hash["prefab_name"] as string;
		}

		/// <summary>Bundle path of its prefab, or null when it has none.</summary>
		public string PrefabPath { get { return string.IsNullOrEmpty(prefab_name) ? null : "Prefabs/Quest/Objects/" + prefab_name; } }
	}
}
