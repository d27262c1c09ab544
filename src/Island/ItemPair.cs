/*
 * An item id with an amount that can be built from and written to a Photon Hashtable, and built
 * from JSON, using the keys item_id and amount.
 */
using UnityEngine;
using System.Collections;
using ExitGames.Client.Photon;
using LitJson;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace Island
{
public class ItemPair : IResource
{
	public int item_id;
	public int amount;
	
	public ItemPair(int item_id, int amount)
	{
		this.item_id = item_id;
		this.amount = amount;
	}
	
	public ItemPair(InventoryItem item)
	{
		this.item_id = item.item_id;
		this.amount = item.amount;
	}
	
	public ItemPair(Hashtable hash)
	{
		// Both casts need the keys to be present with int values.
		this.item_id = (int)hash["item_id"];
		this.amount = (int)hash["amount"];
	}

	public ItemPair(JsonData json)
	{
		this.item_id = (int)json["item_id"];
		this.amount = (int)json["amount"];
	}

	/// <summary>
	/// Leaves both fields at 0.
	/// </summary>
	public ItemPair()
	{
	}
	
	public ResourceType ResourceType { get { return ResourceType.Item; } }
	
	public override string ToString()
	{
		return string.Format("item_id: {0}, amount: {1}", item_id, amount);
	}

	public ItemPair[] ToArray()
	{
		return new ItemPair[]{ this };
	}
	/// <summary>
	/// Uses the same keys as the Hashtable constructor, so its output can be read back with it.
	/// </summary>
	public Hashtable ToHash()
	{
		Hashtable hash = new Hashtable();
		hash.Add("item_id", item_id);
		hash.Add("amount", amount);
		return hash;
	}
}
}
