using System;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace Island.Master
{
	/// <summary>An item a stage's gather objects drop (m_gather_item), as the room sends it with the stage.</summary>
	public class GatherItem
	{
		public int item_id;
		public int amount;

		public GatherItem(Hashtable hash)
		{
			item_id = Convert.ToInt32(hash["item_id"]);
			amount = Convert.ToInt32(hash["amount"]);
		}
	}
}
