/*
 * Holds kiosk display records from JSON in two static stores: a list in arrival order and a lookup
 * keyed by item_id. Both are filled together by import.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

namespace Island.Master
{
	public class KioskDisplay
	{
		public int id;
		public int item_id;
		public int amount;
		public int price;
		public string sell_date;
		public int cm_flag;
		public string cm_end_date;
		public int buy_flag;
		public int buy_user_id;
		public string buy_date;

		private static List<KioskDisplay> list = new List<KioskDisplay>();
		private static Dictionary<int, KioskDisplay> cache = new Dictionary<int, KioskDisplay>();

		public static List<KioskDisplay> Items { get { return list; } }

		/// <summary>
		/// Clears the list and refills it. The cache is written entry by entry, so when two records
		/// share an item_id, Get returns the later one while Items keeps both.
		/// </summary>
		public static void import(JsonData data)
		{
			var kioskDisplays = JsonMapper.ToObject<KioskDisplay[]>(data.ToJson());
			list.Clear();

			foreach(var kioskDisplay in kioskDisplays) {
				Add(kioskDisplay);
				Set(kioskDisplay);
			}
		}

		public static KioskDisplay Get(int item_id)
		{
			// An item_id that was never imported throws KeyNotFoundException.
			return cache[item_id];
		}

		public static void Set(KioskDisplay item)
		{
			cache[item.item_id] = item;
		}

		public static void Add(KioskDisplay item)
		{
			list.Add(item);
		}
	}
}
