// Game-server stand-in: one player's plain in-memory state (fields named as the JSON keys the game reads).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace GameServer
{
	public class Pair { public int item_id, amount; public Pair() { } public Pair(int item_id, int amount) { this.item_id = item_id; this.amount = amount; } }
	public class InvItem { public int item_id, amount, check_flag; }
	public class Resource { public int resource_type, resource_id, amount; }
	public class Looks { public int sex, hair, eyebrow, eye, mouth, hair_color, eye_color, skin_color; }
	public class Avatar { public int hat, face, full_face, tops, bottoms, one_piece, shoes, accessory; }
	public class CampMission { public int mission_id, current_value, clear_value; }

	/// <summary>A player as others see him (user_status, friend lists); friends also keep their camp here.</summary>
	public class Person
	{
		public int user_id, lv = 1, following_num, followed_num, tension = 500, stamina = 500, following_flag, followed_flag;
		public string disp_id, name, comment = "";
		public Looks looks = new Looks();
		public Avatar avatar = new Avatar();
		[JsonIgnore] public List<CampObj> Camp = new List<CampObj>();
		[JsonIgnore] public List<Trash> Trash = new List<Trash>();
		[JsonIgnore] public bool NewFollower;
	}

	public class User : Person
	{
		public int exp, coin, diamond_free, diamond_paid, diamond_debug, item_cnt_max_quest = 20, select_mission_id, now;
		public int tutorial_scene, push_flag = 1;
		public string tension_max_end_date, tension_cool_end_date, trash_increase_date, install_date, tutorial_end_date;
		public CampMission camp_mission = new CampMission();
		public int diamond_total { get { return diamond_free + diamond_paid + diamond_debug; } }
	}

	public class CampObj
	{
		public int id, store_obj_id, obj_id, obj_lv = 1, direction, color_id, status = 1, combine_stock_max, animal_cnt, manured_value, input_recipe_cnt;
		public int x_1, y_1, x_2, y_2;
		public string complete_date, create_date, update_date;
	}

	public class Recipe { public int id, combine_id, user_obj_id, status = 1, combine_amount; public string complete_date; public List<Pair> item_list; }
	public class Trash { public int user_obj_id, from_user_id; public string from_user_name, item_collectable_date, create_date; [JsonIgnore] public int item_id; }
	public class Info { public int id, type, read_flag; public string title, text, start_date; }
	public class Gift : Resource { public int id; public string title, message, create_date; }
	public class UserCategory { public int category_id, open_flag, lock_flag, tutorial_clear_flag; }
	public class SubMission { public int sub_mission_id, clear_flag; }
	public class UserMission { public int mission_id, open_flag, lock_flag, clear_flag; public List<SubMission> sub_missions = new List<SubMission>(); }

	public class DeliveryNpc
	{
		public string visit_date;
		public int rare_flag, npc_id, user_id, delivery_no, exp, coin, rare_item_id, rare_item_amount;
		public List<Pair> request_item = new List<Pair>();
	}

	public class KioskNpc
	{
		public string visit_date, return_date;
		public int rare_flag, npc_id, kiosk_no;
		public List<Resource> sell_item = new List<Resource>();
	}

	public class AccidentResult { public int exp, coin; public List<Pair> item_list = new List<Pair>(); }
	/// <summary>A random camp event: rain and fog for weather_value minutes; cleared by making something before end_date.</summary>
	public class Accident
	{
		public int status = 1, weather_type = 1, time_limit;
		public double weather_value = 5;
		public string title = "大雨", description = "キャンプに大雨がふってきた！", solution = "かまどで何か作って体をあたためよう", end_date;
		public AccidentResult result = new AccidentResult { exp = 10, coin = 100, item_list = { new Pair(1030299, 2) } };
	}

	public class CoCombineEntry { public int co_combine_id, user_combine_id, user_id, supply_state_flag, amount, rejected_flag, status, token_num_flg, item_id, index, tension; public string user_name; public Looks user_looks; public Avatar user_avatar; }
	public class CoCombine
	{
		public int co_combine_id, user_id, combine_status, relief_flag, kick_cnt, rejected_flag, user_combine_id, amount, status = 1;
		public string user_name, input_end_date, combine_complete_date;
		public List<CoCombineEntry> item_list = new List<CoCombineEntry>();
		public List<Pair> combine_item_list = new List<Pair>(), ret_item_list = new List<Pair>();
	}

	public class State
	{
		/// <summary>Seconds added to the real clock (tests move time on with it).</summary>
		public long ClockOffset;
		public bool Registered = true;
		public User Me = new User();
		public List<Person> Friends = new List<Person>();
		public List<InvItem> Warehouse = new List<InvItem>();
		public List<InvItem> Rucksack = new List<InvItem>();
		public List<CampObj> Store = new List<CampObj>();
		public List<Recipe> Recipes = new List<Recipe>();
		public List<DeliveryNpc> Deliveries = new List<DeliveryNpc>();
		public List<KioskNpc> Kiosks = new List<KioskNpc>();
		public List<UserCategory> Categories = new List<UserCategory>();
		public List<UserMission> Missions = new List<UserMission>();
		public List<Info> Infos = new List<Info>();
		public List<Gift> Gifts = new List<Gift>();
		public List<CoCombine> CoCombines = new List<CoCombine>();
		public HashSet<string> CollectionReceived = new HashSet<string>();
		/// <summary>Receipts issued by Billing/confirm: receipt_id -> product_id; a receipt grants once.</summary>
		public Dictionary<int, string> Receipts = new Dictionary<int, string>();
		public int PaidThisMonth;
		/// <summary>When the next accident begins (null: none due); the running one.</summary>
		public string AccidentDate;
		public Accident Accident;
		int nextId = 1000;

		public int NewId() { return ++nextId; }
		/// <summary>The server's clock in unix seconds: the wall clock, or one a host shares with its engine.</summary>
		public static Func<long> Clock = () => DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		public long Now { get { return Clock() + ClockOffset; } }
		/// <summary>Server dates are Japan time (UTC+9), as Timer.UnixTimeToDateTime reads them.</summary>
		public static string Date(long unix) { return DateTime.UnixEpoch.AddSeconds(unix).AddHours(9).ToString("yyyy-MM-dd HH:mm:ss"); }
		public static long Unix(string date) { return (long)(DateTime.Parse(date) - DateTime.UnixEpoch.AddHours(9)).TotalSeconds; }
		public string DateIn(long seconds) { return Date(Now + seconds); }

		public List<CampObj> Camp { get { return Me.Camp; } }

		public int Amount(int item_id) { return Warehouse.Where(i => i.item_id == item_id).Sum(i => i.amount); }
		public void Add(int item_id, int amount)
		{
			var i = Warehouse.FirstOrDefault(w => w.item_id == item_id);
			if (i == null) Warehouse.Add(i = new InvItem { item_id = item_id, check_flag = 0 });
			i.amount += amount;
		}
		public bool Has(IEnumerable<Pair> pairs) { return pairs.All(p => Amount(p.item_id) >= p.amount); }
		public bool Consume(IEnumerable<Pair> pairs)
		{
			if (!Has(pairs)) return false;
			foreach (var p in pairs) Add(p.item_id, -p.amount);
			return true;
		}

		/// <summary>A fresh install: Top/index answers install_flag 1 until the player registers; the gift box holds what every player is given.</summary>
		public static State NewInstall(MasterData m)
		{
			var s = new State(m);
			s.Registered = false;
			s.Me.tutorial_scene = 0; s.Me.tutorial_end_date = null; s.Me.name = ""; s.Me.lv = 1; s.Me.exp = 0;
			s.Warehouse.Clear(); s.Camp.Clear(); s.Me.Trash.Clear(); s.Store.Clear(); s.Deliveries.Clear(); s.Kiosks.Clear();
			s.Me.camp_mission = new CampMission();
			return s;
		}

		/// <summary>A returning player who finished the tutorial, with a small camp, two friends and visitors.</summary>
		public State(MasterData m)
		{
			long now = Now;
			Me.user_id = 1; Me.disp_id = "100000001"; Me.name = "アイランダー"; Me.comment = "よろしくね"; Me.exp = 350; Me.lv = m.LvOf(350);
			Me.coin = 3000; Me.diamond_free = 30; Me.stamina = 400; Me.tension = 500;
			Me.tension_max_end_date = Me.tension_cool_end_date = Date(now - 60); Me.install_date = Date(now - 86400 * 7);
			Me.trash_increase_date = Date(now + 86400); Me.tutorial_scene = 8; Me.tutorial_end_date = Date(now - 86400 * 7);
			Me.looks = new Looks { sex = 1, hair = 4030001, eyebrow = 1030001, eye = 2010003, mouth = 3030001, hair_color = 1, eye_color = 17, skin_color = 34 };
			Me.avatar = new Avatar { tops = 1071765, bottoms = 1071779, shoes = 1071838 };
			Me.following_num = 1; Me.followed_num = 2;
			foreach (var p in new[] { new Pair(1030299, 10), new Pair(1030327, 5), new Pair(1010068, 3), new Pair(1050001, 3), new Pair(1040001, 2),
				new Pair(5012145, 2), new Pair(1060588, 2), new Pair(1030577, 2), new Pair(1071765, 1), new Pair(1071779, 1), new Pair(1071838, 1),
				new Pair(1071006, 1), new Pair(1070001, 2), new Pair(1060103, 2) })
				Warehouse.Add(new InvItem { item_id = p.item_id, amount = p.amount, check_flag = 1 });
			var a = new Person { user_id = 2, disp_id = "100000002", name = "ともだちA", lv = 5, comment = "あそびにきてね", following_flag = 1, followed_flag = 1,
				looks = new Looks { sex = 2, hair = 4030018, eyebrow = 1030001, eye = 2020001, mouth = 3030001, hair_color = 2, eye_color = 17, skin_color = 35 },
				avatar = new Avatar { one_piece = 1071844, shoes = 1071838 } };
			var b = new Person { user_id = 3, disp_id = "100000003", name = "ともだちB", lv = 2, followed_flag = 1, NewFollower = true,
				looks = new Looks { sex = 1, hair = 4030001, eyebrow = 1030001, eye = 2010003, mouth = 3030001, hair_color = 1, eye_color = 17, skin_color = 34 },
				avatar = new Avatar { tops = 1071002, bottoms = 1071003, shoes = 1071005 } };
			Friends.Add(a); Friends.Add(b);
			Place(Camp, m, 1010001, 30, 30); Place(Camp, m, 3040001, 34, 30); Place(Camp, m, 3050001, 30, 34);
			Place(Camp, m, 4010001, 25, 25); Place(Camp, m, 4010005, 26, 28);
			var junk = Place(Camp, m, 8010001, 36, 36);
			Me.Trash.Add(new Trash { user_obj_id = junk.id, from_user_id = 2, from_user_name = a.name, item_id = 2061923, create_date = Date(now - 3600), item_collectable_date = Date(now - 60) });
			Place(a.Camp, m, 1010001, 30, 30); Place(a.Camp, m, 3040001, 34, 30); Place(a.Camp, m, 3090001, 30, 34);
			var mine = Place(a.Camp, m, 8010001, 28, 36);
			a.Trash.Add(new Trash { user_obj_id = mine.id, from_user_id = 1, from_user_name = Me.name, item_id = 1060103, create_date = Date(now - 86400 * 3 - 60), item_collectable_date = Date(now - 60) });
			Place(b.Camp, m, 1010001, 30, 30);
			var stored = new CampObj { store_obj_id = NewId(), obj_id = 6010001, create_date = Date(now) };
			Store.Add(stored);
			Deliveries.Add(new DeliveryNpc { delivery_no = 1, npc_id = 1, user_id = 1, visit_date = Date(now - 60), exp = 20, coin = 200, request_item = { new Pair(1030299, 3) } });
			Kiosks.Add(new KioskNpc { kiosk_no = 1, npc_id = 2, visit_date = Date(now - 60), return_date = Date(now + 3600),
				sell_item = { new Resource { resource_type = 1, resource_id = 5012145, amount = 3 }, new Resource { resource_type = 2, resource_id = 6010001, amount = 1 } } });
			foreach (var c in m.Rows("select * from m_mission_category"))
				Categories.Add(new UserCategory { category_id = (int)c["category_id"], open_flag = (int)c["open_flag"], lock_flag = (int)c["lock_flag"] });
			foreach (var r in m.Rows("select * from m_mission"))
				Missions.Add(new UserMission { mission_id = (int)r["mission_id"], open_flag = (int)r["open_flag"], lock_flag = (int)r["lock_flag"],
					sub_missions = m.Rows("select sub_mission_id from m_mission_sub where mission_id=$1", (int)r["mission_id"])
						.Select(s => new SubMission { sub_mission_id = (int)s["sub_mission_id"] }).ToList() });
			Me.camp_mission = new CampMission { mission_id = 1, clear_value = 1 };
			Infos.Add(new Info { id = 1, type = 1, title = "ようこそ", text = "あしたの島へようこそ！", start_date = Date(now - 86400 * 3) });
			Infos.Add(new Info { id = 2, type = 2, title = "メンテナンスのお知らせ", text = "メンテナンスは終わりました。", start_date = Date(now - 86400) });
			Gifts.Add(new Gift { id = NewId(), title = "おわびのダイヤ", message = "メンテナンスのおわびです", create_date = Date(now - 3600), resource_type = 4, amount = 5 });
		}

		/// <summary>Puts a finished facility of level 1 at (x, y), 1-based grid cells.</summary>
		public CampObj Place(List<CampObj> camp, MasterData m, int obj_id, int x, int y)
		{
			var f = m.Facility(obj_id, 1);
			var o = new CampObj { id = NewId(), obj_id = obj_id, x_1 = x, y_1 = y, x_2 = x + (int)f["width"] - 1, y_2 = y + (int)f["height"] - 1,
				combine_stock_max = (int)f["combine_stock_cnt_init"], create_date = Date(Now), update_date = Date(Now) };
			camp.Add(o);
			return o;
		}
	}
}
