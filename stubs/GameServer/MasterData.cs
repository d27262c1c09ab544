// Game-server stand-in: the shipped master SQL (src/Island/Master/master.sql) loaded into an in-memory SQLite database.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Microsoft.Data.Sqlite;

namespace GameServer
{
	public class MasterData : IDisposable
	{
		public readonly string Sql;
		/// <summary>The asset bundles (src/Island/Master/asset_bundles.json): each one's name and folder, and what the game caches at the start.</summary>
		public readonly JsonNode Bundles;
		readonly SqliteConnection db;

		public MasterData()
		{
			using (var s = typeof(MasterData).Assembly.GetManifestResourceStream("master.sql"))
			using (var r = new StreamReader(s)) Sql = r.ReadToEnd();
			using (var s = typeof(MasterData).Assembly.GetManifestResourceStream("asset_bundles.json")) Bundles = JsonNode.Parse(s);
			db = new SqliteConnection("Data Source=:memory:");
			db.Open();
			using (var cmd = db.CreateCommand()) { cmd.CommandText = Sql; cmd.ExecuteNonQuery(); }
		}

		/// <summary>Rows as JSON objects keyed by column; text holding JSON ('[...]', '{...}') is inlined.</summary>
		public JsonArray Rows(string sql, params object[] args)
		{
			var rows = new JsonArray();
			lock (db)
			using (var cmd = db.CreateCommand())
			{
				cmd.CommandText = sql;
				for (int i = 0; i < args.Length; i++) cmd.Parameters.AddWithValue("$" + (i + 1), args[i]);
				using (var r = cmd.ExecuteReader())
					while (r.Read())
					{
						var o = new JsonObject();
						for (int c = 0; c < r.FieldCount; c++) o[r.GetName(c)] = Value(r.GetValue(c));
						rows.Add(o);
					}
			}
			return rows;
		}

		public JsonObject Row(string sql, params object[] args) { var rows = Rows(sql, args); return rows.Count > 0 ? (JsonObject)rows[0] : null; }

		static JsonNode Value(object v)
		{
			switch (v)
			{
				case long l: return l >= int.MinValue && l <= int.MaxValue ? JsonValue.Create((int)l) : JsonValue.Create(l);
				case double d: return JsonValue.Create(d);
				case string s: return s.StartsWith("[") || s.StartsWith("{") ? JsonNode.Parse(s) : JsonValue.Create(s);
				default: return null;
			}
		}

		public JsonObject Item(int item_id) { return Row("select * from m_item where item_id=$1", item_id); }
		public JsonObject Facility(int obj_id, int lv) { return Row("select * from m_facility where obj_id=$1 and obj_lv=$2", obj_id, lv); }
		public JsonObject Recipe(int combine_id) { return Row("select * from m_recipe where combine_id=$1", combine_id); }
		public JsonObject Mission(int mission_id) { return Row("select * from m_mission where mission_id=$1", mission_id); }

		public int LvOf(int exp)
		{
			int lv = 1;
			foreach (JsonObject r in Rows("select lv, exp from m_user_lv order by lv"))
				if ((int)r["exp"] > 0 && exp >= (int)r["exp"]) lv = (int)r["lv"];
			return lv;
		}

		public int MaxPlacement(int lv, int obj_id)
		{
			var r = Row("select max_count from m_user_lv_placement where obj_id=$1 and lv<=$2 order by lv desc", obj_id, lv);
			return r == null ? 0 : (int)r["max_count"];
		}

		public static List<Pair> Pairs(JsonNode list)
		{
			return list == null ? new List<Pair>() : list.AsArray().Select(p => new Pair((int)p["item_id"], (int)p["amount"])).ToList();
		}

		public void Dispose() { db.Dispose(); }
	}
}
