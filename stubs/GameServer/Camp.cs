// Game-server stand-in: camp answers (facilities, combines, joint combines, trash, visiting NPCs) and the shared payment and mission rules.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class Server
	{
		const int GridSize = 64;
		static readonly Dictionary<int, int> LineExtendDiamond = new Dictionary<int, int> { { 2, 25 }, { 3, 50 }, { 4, 125 }, { 5, 250 }, { 6, 425 }, { 7, 650 } };
		static readonly int[] TrashItems = { 1060103, 2061923, 3061924, 4061925, 5061926 };

		/// <summary>Spends diamonds paid first, then free, then debug, as the game does; answers the parts spent (diamond_sub).</summary>
		JsonObject SpendDiamond(int n)
		{
			if (n > Me.diamond_total) throw new Refused(3);
			int paid = Math.Min(n, Me.diamond_paid), free = Math.Min(n - paid, Me.diamond_free), debug = n - paid - free;
			Me.diamond_paid -= paid; Me.diamond_free -= free; Me.diamond_debug -= debug;
			return new JsonObject { ["diamond_paid"] = paid, ["diamond_free"] = free, ["diamond_debug"] = debug };
		}

		/// <summary>Coins, with one diamond for each 500 coins short (the coins left go too), as User.ConsumeCoinWithDiamond.</summary>
		JsonObject PayCoin(int need)
		{
			if (need <= Me.coin) { Me.coin -= need; return SpendDiamond(0); }
			var sub = SpendDiamond((need - Me.coin + 499) / 500);
			Me.coin = 0;
			return sub;
		}

		List<Pair> Lack(List<Pair> pairs) { return pairs.Select(p => new Pair(p.item_id, Math.Max(0, p.amount - State.Amount(p.item_id)))).Where(p => p.amount > 0).ToList(); }

		/// <summary>Diamonds for the items short: diamond_cnt x rate each, as Inventory.NeedDiamondToConsume.</summary>
		int LackDiamond(List<Pair> pairs, int rate) { return Lack(pairs).Sum(p => p.amount * (int)Master.Item(p.item_id)["diamond_cnt"] * rate); }

		/// <summary>Takes the items, buying those short with diamonds first, as Inventory.ConsumeItemWithDiamond(pairs, rate).</summary>
		void PayItems(List<Pair> pairs, int rate)
		{
			var lack = Lack(pairs);
			SpendDiamond(LackDiamond(pairs, rate));
			foreach (var p in lack) State.Add(p.item_id, p.amount);
			State.Consume(pairs);
		}

		/// <summary>Items and coins for a build or upgrade; missing items cost diamond_cnt x 4 each.</summary>
		void PayBuild(JsonObject f)
		{
			var pairs = MasterData.Pairs(f["item_pairs"]);
			int coinDia = (int)f["need_coin"] <= Me.coin ? 0 : ((int)f["need_coin"] - Me.coin + 499) / 500;
			if (LackDiamond(pairs, 4) + coinDia > Me.diamond_total) throw new Refused(3);
			PayItems(pairs, 4);
			PayCoin((int)f["need_coin"]);
		}

		CampObj Obj(Request r) { return State.Camp.FirstOrDefault(o => o.id == r.Int("user_obj_id")) ?? throw new Refused(3); }
		JsonObject Fac(CampObj o) { return Master.Facility(o.obj_id, o.obj_lv); }

		/// <summary>Sets the footprint (1-based, inclusive; odd directions swap width and height); place taken or off the grid refuses with 2.</summary>
		void Put(List<CampObj> camp, CampObj o, int x, int y, int direction)
		{
			var f = Master.Facility(o.obj_id, o.obj_lv);
			int w = (int)f[direction % 2 == 0 ? "width" : "height"], h = (int)f[direction % 2 == 0 ? "height" : "width"];
			if (x < 1 || y < 1 || x + w - 1 > GridSize || y + h - 1 > GridSize
				|| camp.Any(c => c != o && c.x_1 <= x + w - 1 && x <= c.x_2 && c.y_1 <= y + h - 1 && y <= c.y_2)) throw new Refused(2);
			o.x_1 = x; o.y_1 = y; o.x_2 = x + w - 1; o.y_2 = y + h - 1; o.direction = direction;
			o.update_date = State.DateIn(0);
			if (!camp.Contains(o)) camp.Add(o);
		}

		JsonObject CampIndex(Request r)
		{
			if (r.Form.ContainsKey("stamina")) Me.stamina = Math.Max(0, Math.Min(500, r.Int("stamina")));
			TrashLevels(Me);
			var o = Merge(UserData(), MissionData(), Counts());
			o["camp_item_list"] = Arr(State.Warehouse);
			o["obj_list"] = Arr(State.Camp);
			o["obj_combine_list"] = Arr(State.Recipes);
			o["trash_list"] = Arr(Me.Trash);
			o["delivery_npc_list"] = Arr(State.Deliveries);
			o["kiosk_npc_list"] = Arr(State.Kiosks);
			return o;
		}

		JsonObject BuildStart(Request r)
		{
			int obj_id = r.Int("obj_id");
			var f = Master.Facility(obj_id, 1);
			if (f == null || (int)f["buildable"] != 1 || (int)f["need_user_lv"] > Me.lv
				|| State.Camp.Count(c => c.obj_id == obj_id) + 1 > Master.MaxPlacement(Me.lv, obj_id)) throw new Refused(3);
			var o = new CampObj { id = State.NewId(), obj_id = obj_id, status = 2, combine_stock_max = (int)f["combine_stock_cnt_init"],
				create_date = State.DateIn(0), complete_date = State.DateIn((int)f["need_time"]) };
			Put(new List<CampObj>(State.Camp), o, r.Int("x"), r.Int("y"), 0);
			PayBuild(f);
			State.Camp.Add(o);
			return new JsonObject { ["user_obj_id"] = o.id, ["complete_date"] = o.complete_date };
		}

		JsonObject Finish(CampObj o, int status)
		{
			if (o.status != status) throw new Refused(3);
			o.status = 1;
			o.complete_date = null;
			Me.exp += (int)Fac(o)["exp"];
			if (status == 2) Progress(2, o.obj_id, 1);
			return new JsonObject { ["user_obj_id"] = o.id, ["exp"] = Me.exp };
		}

		JsonObject BuildComplete(Request r) { return Finish(Obj(r), 2); }
		JsonObject UpgradeComplete(Request r) { return Finish(Obj(r), 4); }

		/// <summary>Diamonds to finish at once: one for each started 10 minutes left.</summary>
		int RushPrice(string complete_date) { return complete_date == null ? 0 : (int)Math.Max(0, (State.Unix(complete_date) - State.Now + 599) / 600); }

		JsonObject Immediate(Request r, int status)
		{
			var o = Obj(r);
			if (o.status != status) throw new Refused(3);
			var sub = SpendDiamond(RushPrice(o.complete_date));
			var res = Finish(o, status);
			res["diamond_sub"] = sub;
			return res;
		}

		JsonObject UpgradeStart(Request r)
		{
			var o = Obj(r);
			var next = Master.Facility(o.obj_id, o.obj_lv + 1);
			if (o.status != 1 || (int)Fac(o)["upgradable"] != 1 || next == null || (int)next["need_user_lv"] > Me.lv
				|| State.Recipes.Any(x => x.user_obj_id == o.id)) throw new Refused(3);
			PayBuild(next);
			o.obj_lv++;
			o.status = 4;
			o.complete_date = State.DateIn((int)next["need_time"]);
			return new JsonObject { ["user_obj_id"] = o.id, ["complete_date"] = o.complete_date };
		}

		JsonObject MoveObject(Request r)
		{
			var o = Obj(r);
			if ((int)Fac(o)["movable"] != 1 && o.obj_id != 8010001) throw new Refused(3);
			Put(State.Camp, o, r.Int("x"), r.Int("y"), r.Int("direction"));
			return null;
		}

		JsonObject RemoveObject(Request r)
		{
			var o = Obj(r);
			var f = Fac(o);
			var del = MasterData.Pairs(f["del_item_pairs"]);
			if ((int)f["obj_type"] != 401 || del.Count == 0 || !State.Consume(del.Take(1))) throw new Refused(3);
			Me.exp += (int)f["del_exp"];
			State.Camp.Remove(o);
			return new JsonObject { ["diamond_sub"] = SpendDiamond(0) };
		}

		JsonObject StoreObj(Request r)
		{
			var o = Obj(r);
			if ((int)Fac(o)["storable"] != 1 || o.status != 1 || State.Recipes.Any(x => x.user_obj_id == o.id)) throw new Refused(3);
			State.Camp.Remove(o);
			o.store_obj_id = State.NewId();
			o.manured_value = 0;
			State.Store.Add(o);
			return new JsonObject { ["store_obj_id"] = o.store_obj_id };
		}

		JsonObject RestoreObj(Request r)
		{
			var o = State.Store.FirstOrDefault(s => s.store_obj_id == r.Int("store_obj_id")) ?? throw new Refused(3);
			Put(State.Camp, o, r.Int("x"), r.Int("y"), o.direction);
			State.Store.Remove(o);
			if (o.id == 0) o.id = State.NewId();
			o.store_obj_id = 0;
			o.status = 1;
			return new JsonObject { ["user_obj_id"] = o.id };
		}

		/// <summary>Clearing trash in the own camp gives back the thrown item.</summary>
		JsonObject RemoveTrash(Request r)
		{
			var o = Obj(r);
			var t = Me.Trash.FirstOrDefault(x => x.user_obj_id == o.id) ?? throw new Refused(3);
			State.Camp.Remove(o);
			Me.Trash.Remove(t);
			State.Add(t.item_id, 1);
			return new JsonObject { ["reward"] = new JsonObject { ["item_pairs"] = new JsonObject { ["item_id"] = t.item_id, ["amount"] = 1 }, ["diamond_amount"] = 0 }, ["tension_data"] = null };
		}

		/// <summary>Once the increase date has passed, one piece of trash turns up on a free cell and the next date is a day on.</summary>
		JsonObject CheckIncreaseTrash(Request r)
		{
			var added = new List<CampObj>();
			var trash = new List<Trash>();
			if (State.Unix(Me.trash_increase_date) <= State.Now)
			{
				var o = new CampObj { id = State.NewId(), obj_id = 8010001, create_date = State.DateIn(0) };
				for (int i = 0; i < GridSize * GridSize && added.Count == 0; i++)
					try { Put(State.Camp, o, 1 + (i * 7) % GridSize, 1 + i / GridSize, 0); added.Add(o); } catch (Refused) { }
				if (added.Count > 0)
				{
					var t = new Trash { user_obj_id = o.id, item_id = TrashItems[o.id % TrashItems.Length], create_date = o.create_date, item_collectable_date = o.create_date, from_user_name = "" };
					Me.Trash.Add(t);
					trash.Add(t);
				}
				Me.trash_increase_date = State.DateIn(86400);
			}
			return new JsonObject { ["trash_increase_date"] = Me.trash_increase_date, ["obj_list"] = Arr(added), ["trash_list"] = Arr(trash) };
		}

		JsonObject UseManure(Request r)
		{
			var o = Obj(r);
			int id = r.Int("item_id");
			var item = Master.Item(id);
			if (o.manured_value != 0 || item == null || (int)item["manured_flag"] != 1 || !State.Consume(new[] { new Pair(id, 1) })) throw new Refused(3);
			o.manured_value = (int)item["rarity"];
			return new JsonObject { ["manured_value"] = o.manured_value };
		}

		/// <summary>Takes amount x the inputs (diamonds for those short, as Recipes.Create); output is amount x the outputs, times twice the
		/// manure's value when manured.</summary>
		JsonObject CombineStart(Request r)
		{
			var o = Obj(r);
			int amount = Math.Max(1, r.Int("combine_amount"));
			var m = Master.Recipe(r.Int("combine_id"));
			if (m == null || (int)m["obj_id"] != o.obj_id || o.status != 1 || State.Recipes.Count(x => x.user_obj_id == o.id) >= Math.Max(1, o.combine_stock_max)) throw new Refused(3);
			var inputs = MasterData.Pairs(m["in_item_pairs"]).Select(p => new Pair(p.item_id, p.amount * amount)).ToList();
			if (LackDiamond(inputs, 1) > Me.diamond_total) throw new Refused(3);
			PayItems(inputs, 1);
			int factor = Math.Max(1, o.manured_value * 2);              // as GridContentFarm's drop reckons it
			o.manured_value = 0;
			var recipe = new Recipe { id = State.NewId(), combine_id = (int)m["combine_id"], user_obj_id = o.id, combine_amount = amount,
				complete_date = State.DateIn((int)m["need_time"] * amount),
				item_list = MasterData.Pairs(m["out_item_pairs"]).Select(p => new Pair(p.item_id, p.amount * amount * factor)).ToList() };
			State.Recipes.Add(recipe);
			return new JsonObject { ["user_combine_id"] = recipe.id, ["complete_date"] = recipe.complete_date, ["out_item_pairs"] = Arr(recipe.item_list) };
		}

		Recipe UserRecipe(Request r) { return State.Recipes.FirstOrDefault(x => x.id == r.Int("user_combine_id") && x.user_obj_id == r.Int("user_obj_id")) ?? throw new Refused(3); }

		JsonObject CombineComplete(Request r)
		{
			var recipe = UserRecipe(r);
			State.Recipes.Remove(recipe);
			foreach (var p in recipe.item_list) { State.Add(p.item_id, p.amount); Progress(3, p.item_id, p.amount); }
			var m = Master.Recipe(recipe.combine_id);
			if (m != null) Me.exp += (int)m["exp"];
			if (State.Accident != null && State.Accident.status == 1) accidentCleared = true;
			return new JsonObject { ["item_list"] = Arr(recipe.item_list), ["exp"] = Me.exp };
		}

		JsonObject CombineImmediateComplete(Request r)
		{
			var recipe = UserRecipe(r);
			var sub = SpendDiamond(RushPrice(recipe.complete_date));
			recipe.complete_date = State.DateIn(0);
			recipe.status = 2;
			return new JsonObject { ["diamond_sub"] = sub, ["complete_date"] = recipe.complete_date };
		}

		JsonObject CombineStockCntUp(Request r)
		{
			var o = Obj(r);
			int price;
			if (o.combine_stock_max >= (int)Fac(o)["combine_stock_cnt_max"] || !LineExtendDiamond.TryGetValue(o.combine_stock_max + 1, out price)) throw new Refused(3);
			var sub = SpendDiamond(price);
			o.combine_stock_max++;
			return new JsonObject { ["diamond_sub"] = sub, ["combine_stock_max"] = o.combine_stock_max };
		}

		/// <summary>One more input slot for the facility (kept as an extra field on the object).</summary>
		JsonObject CombineInputCntUp(Request r)
		{
			var o = Obj(r);
			o.input_recipe_cnt = Math.Max(o.input_recipe_cnt, (int)Fac(o)["input_recipe_cnt"]) + 1;
			return new JsonObject { ["input_recipe_cnt"] = o.input_recipe_cnt };
		}

		/// <summary>An animal comes for the pen's animal_make_item, diamonds covering those short (GridContentFence.Select).</summary>
		JsonObject MakeAnimal(Request r)
		{
			var o = Obj(r);
			if (o.animal_cnt >= (int)Fac(o)["animal_cnt_max"]) throw new Refused(3);
			PayItems(MasterData.Pairs(Fac(o)["animal_make_item"]), 1);
			o.animal_cnt++;
			return new JsonObject { ["animal_cnt"] = o.animal_cnt };
		}

		JsonObject IndexCoCombine(Request r)
		{
			int host = r.Int("host_user_id", Me.user_id);
			var join = State.CoCombines.Where(c => c.user_id == host).ToList();
			// The own list starts with the entry for opening a new combine (co_combine_id 0), as the lists popup expects.
			if (host == Me.user_id) join.Insert(0, new CoCombine { user_id = Me.user_id, user_name = Me.name, status = 0 });
			return new JsonObject { ["join_list"] = Arr(join), ["relief_list"] = Arr(State.CoCombines.Where(c => c.relief_flag != 0 && c.user_id != host)) };
		}

		CoCombine Co(Request r) { return State.CoCombines.FirstOrDefault(c => c.co_combine_id == r.Int("co_combine_id")) ?? throw new Refused(3); }

		/// <summary>Puts items into a joint combine; an unknown co_combine_id opens a new one hosted by the player, open for a day.</summary>
		JsonObject InputCoCombine(Request r)
		{
			int id = r.Int("item_id"), amount = r.Int("amount");
			var co = State.CoCombines.FirstOrDefault(c => c.co_combine_id == r.Int("co_combine_id"));
			if (co != null && co.status != 1) throw new Refused(3);
			if (!State.Consume(new[] { new Pair(id, amount) })) throw new Refused(3);
			if (co == null)
				State.CoCombines.Add(co = new CoCombine { co_combine_id = State.NewId(), user_id = Me.user_id, user_name = Me.name, input_end_date = State.DateIn(86400) });
			var e = new CoCombineEntry { co_combine_id = co.co_combine_id, user_id = Me.user_id, user_name = Me.name, item_id = id, amount = amount,
				index = co.item_list.Count, supply_state_flag = 1, status = 1, tension = Me.tension, user_looks = Me.looks, user_avatar = Me.avatar };
			co.item_list.Add(e);
			co.amount += amount;
			return new JsonObject { ["item"] = N(e), ["co_combine"] = new JsonObject { ["co_combine_id"] = co.co_combine_id, ["input_end_date"] = co.input_end_date, ["status"] = co.status } };
		}

		JsonObject RemoveCoEntry(Request r, bool kick)
		{
			var co = Co(r);
			var e = co.item_list.FirstOrDefault(x => x.index == r.Int("index")) ?? throw new Refused(3);
			if (co.status != 1 || (kick && (co.user_id != Me.user_id || e.user_id != r.Int("target_user_id")))) throw new Refused(3);
			co.item_list.Remove(e);
			co.amount -= e.amount;
			if (kick) co.kick_cnt++;
			if (e.user_id == Me.user_id) State.Add(e.item_id, e.amount);
			return new JsonObject { ["diamond_sub"] = SpendDiamond(0) };
		}

		JsonObject AskRelief(Request r) { Co(r).relief_flag = r.Int("send_type"); return null; }

		/// <summary>Starts the joint combine on the player's facility with its first recipe that the items in the pot cover; the result waits in combine_item_list.</summary>
		JsonObject StartCoCombine(Request r)
		{
			var o = Obj(r);
			var co = Co(r);
			var m = Master.Rows("select * from m_recipe where obj_id=$1 order by combine_id", o.obj_id).OfType<JsonObject>().FirstOrDefault(x =>
				MasterData.Pairs(x["in_item_pairs"]).All(p => co.item_list.Where(e => e.item_id == p.item_id).Sum(e => e.amount) >= p.amount));
			if (m == null || co.status != 1 || co.user_id != Me.user_id) throw new Refused(3);
			var recipe = new Recipe { id = State.NewId(), combine_id = (int)m["combine_id"], user_obj_id = o.id, combine_amount = 1,
				complete_date = State.DateIn((int)m["need_time"]), item_list = MasterData.Pairs(m["out_item_pairs"]) };
			State.Recipes.Add(recipe);
			co.status = 2;
			co.user_combine_id = recipe.id;
			co.combine_complete_date = recipe.complete_date;
			co.combine_item_list = recipe.item_list;
			return new JsonObject { ["user_combine_id"] = recipe.id, ["combine_id"] = recipe.combine_id, ["complete_date"] = recipe.complete_date,
				["out_item_pairs"] = Arr(recipe.item_list) };
		}

		JsonObject GetItemCoCombine(Request r)
		{
			var co = Co(r);
			if (co.status != 2 || State.Unix(co.combine_complete_date) > State.Now) throw new Refused(3);
			var recipe = State.Recipes.FirstOrDefault(x => x.id == co.user_combine_id);
			if (recipe != null) { State.Recipes.Remove(recipe); foreach (var p in co.combine_item_list) State.Add(p.item_id, p.amount); }
			State.CoCombines.Remove(co);
			return new JsonObject { ["item_list"] = Arr(recipe == null ? new List<Pair>() : co.combine_item_list) };
		}

		/// <summary>Throwing trash into a friend's camp leaves a trash object there that the player may pick items from once a day.</summary>
		JsonObject DumpTrash(Request r)
		{
			var f = PersonOf(r.Int("target_user_id"));
			int id = r.Int("item_id");
			if (f == Me || !TrashItems.Contains(id) || State.Amount(id) < 1) throw new Refused(3);
			var o = new CampObj { id = State.NewId(), obj_id = 8010001, create_date = State.DateIn(0) };
			Put(f.Camp, o, r.Int("x"), r.Int("y"), 0);
			State.Consume(new[] { new Pair(id, 1) });
			var t = new Trash { user_obj_id = o.id, from_user_id = Me.user_id, from_user_name = Me.name, item_id = id, create_date = o.create_date, item_collectable_date = State.DateIn(86400) };
			f.Trash.Add(t);
			return new JsonObject { ["user_obj_id"] = o.id, ["trash_list"] = N(t) };
		}

		JsonObject GetItemFromTrash(Request r)
		{
			var f = PersonOf(r.Int("target_user_id"));
			var t = f.Trash.FirstOrDefault(x => x.user_obj_id == r.Int("user_obj_id"));
			TrashLevels(f);
			if (t == null || t.from_user_id != Me.user_id || f.Camp.First(o => o.id == t.user_obj_id).obj_lv < 4
				|| State.Unix(t.item_collectable_date) > State.Now) throw new Refused(3);
			t.item_collectable_date = State.DateIn(86400);
			Me.coin += 50;
			return new JsonObject { ["next_date"] = t.item_collectable_date, ["get_result"] = new JsonObject { ["coin"] = 50, ["item_pairs"] = new JsonArray() } };
		}

		bool accidentCleared;

		/// <summary>
		/// The accident list of each answer: the accident once when it begins, on a camp answer (time_limit: seconds left), once cleared (status 3,
		/// its reward granted) when the player finishes a combine in time, or once as running with time_limit 0 when time is up.
		/// </summary>
		JsonArray AccidentNews(string path)
		{
			var a = State.Accident;
			var list = new JsonArray();
			if (a == null && State.AccidentDate != null && State.Unix(State.AccidentDate) <= State.Now && path.StartsWith("Camp"))
			{
				State.Accident = a = new Accident { time_limit = 300, end_date = State.DateIn(300) };
				State.AccidentDate = null;
				list.Add(N(a));
			}
			else if (a != null && a.status == 1 && accidentCleared)
			{
				a.status = 3;
				Me.exp += a.result.exp; Me.coin += a.result.coin;
				foreach (var p in a.result.item_list) State.Add(p.item_id, p.amount);
				State.Accident = null;
				list.Add(N(a));
			}
			else if (a != null && a.status == 1 && State.Unix(a.end_date) <= State.Now)
			{
				a.status = 2; a.time_limit = 0;
				list.Add(N(a));
			}
			accidentCleared = false;
			return list;
		}

		JsonObject AccidentTimeUp(Request r)
		{
			if (State.Accident == null || State.Accident.status != 2) throw new Refused(3);
			State.Accident = null;
			return null;
		}

		/// <summary>Trash grows a level a day after its create date, up to 4, as GridContentTrash does.</summary>
		void TrashLevels(Person p)
		{
			foreach (var t in p.Trash)
			{
				var o = p.Camp.FirstOrDefault(c => c.id == t.user_obj_id);
				if (o != null && t.create_date != null) o.obj_lv = (int)Math.Clamp(1 + (State.Now - State.Unix(t.create_date)) / 86400, 1, 4);
			}
		}

		JsonObject KioskBuy(Request r)
		{
			var k = State.Kiosks.FirstOrDefault(x => x.kiosk_no == r.Int("kiosk_no")) ?? throw new Refused(3);
			int type = r.Int("resource_type"), id = r.Int("resource_id");
			var s = k.sell_item.Where(x => x.resource_id == id && x.resource_type == type).OrderByDescending(x => x.amount).FirstOrDefault();
			if (s == null || s.amount < 1) throw new Refused(3);
			var price = type == 2 ? Master.Facility(id, 1)["kiosk_price"] : Master.Item(id)["kiosk_price"];
			var sub = PayCoin((int)price);
			s.amount--;
			Grant(type, id, 1);
			int soldout = k.sell_item.All(x => x.amount == 0) ? 1 : 0;
			if (soldout == 1) State.Kiosks.Remove(k);
			return new JsonObject { ["soldout_flag"] = soldout, ["diamond_sub"] = sub };
		}

		/// <summary>A rare kiosk comes once while tension is at its maximum (1000).</summary>
		JsonObject KioskCheckRareNpc(Request r)
		{
			var list = new JsonArray();
			if (Me.tension >= 1000 && !State.Kiosks.Any(k => k.rare_flag == 1))
			{
				var k = new KioskNpc { kiosk_no = State.NewId(), npc_id = 3, rare_flag = 1, visit_date = State.DateIn(0), return_date = State.DateIn(1800),
					sell_item = { new Resource { resource_type = 1, resource_id = 1071002, amount = 1 }, new Resource { resource_type = 1, resource_id = 5012150, amount = 2 } } };
				State.Kiosks.Add(k);
				list.Add(N(k));
			}
			return new JsonObject { ["rare_kiosk"] = list };
		}

		DeliveryNpc Delivery(Request r) { return State.Deliveries.FirstOrDefault(d => d.delivery_no == r.Int("delivery_no")) ?? throw new Refused(3); }

		JsonObject Deliver(Request r)
		{
			var d = Delivery(r);
			if (!State.Consume(d.request_item)) throw new Refused(3);
			Me.coin += d.coin;
			Me.exp += d.exp;
			if (d.rare_item_id != 0) State.Add(d.rare_item_id, d.rare_item_amount);
			State.Deliveries.Remove(d);
			return new JsonObject { ["coin"] = Me.coin, ["exp"] = Me.exp };
		}

		/// <summary>
		/// Camp mission progress (target_cd 2: build target_id, 3: make target_id). The change is reported as mission_camp_clear; on
		/// clear the mission opens and unlocks what the master names, its diamonds (and the category's, once all its missions are
		/// cleared) go to the present box, and the camp mission is reset.
		/// </summary>
		void Progress(int cd, int target, int amount)
		{
			var cm = Me.camp_mission;
			var m = cm.mission_id == 0 ? null : Master.Mission(cm.mission_id);
			if (m == null || (int)m["target_cd"] != cd || (int)m["target_id"] != target) return;
			cm.current_value = Math.Min(cm.clear_value, cm.current_value + amount);
			var res = new JsonObject { ["mission_id"] = cm.mission_id, ["clear_value"] = cm.clear_value, ["current_value"] = cm.current_value,
				["clear_flag"] = 0, ["diamond"] = 0, ["category_clear_flag"] = 0, ["category_diamond"] = 0 };
			missionClear = res;
			if (cm.current_value < cm.clear_value) return;
			State.Missions.First(x => x.mission_id == cm.mission_id).clear_flag = 1;
			foreach (var id in m["next_open_missions"].AsArray()) State.Missions.Where(x => x.mission_id == (int)id).ToList().ForEach(x => x.open_flag = 1);
			foreach (var id in m["next_unlock_missions"].AsArray()) State.Missions.Where(x => x.mission_id == (int)id).ToList().ForEach(x => x.lock_flag = 0);
			foreach (var id in m["next_open_mission_categories"].AsArray()) State.Categories.Where(x => x.category_id == (int)id).ToList().ForEach(x => x.open_flag = 1);
			foreach (var id in m["next_unlock_mission_categories"].AsArray()) State.Categories.Where(x => x.category_id == (int)id).ToList().ForEach(x => x.lock_flag = 0);
			res["clear_flag"] = 1;
			res["diamond"] = Reward((int)m["reward_diamond"], (string)m["name"]);
			int cat = (int)m["category_id"];
			var ids = Master.Rows("select mission_id from m_mission where category_id=$1", cat).Select(x => (int)x["mission_id"]).ToList();
			if (State.Missions.Where(x => ids.Contains(x.mission_id)).All(x => x.clear_flag == 1))
			{
				var c = Master.Row("select * from m_mission_category where category_id=$1", cat);
				res["category_clear_flag"] = 1;
				res["category_diamond"] = Reward((int)c["reward_diamond"], (string)c["name"]);
			}
			Me.camp_mission = new CampMission();
		}

		int Reward(int diamond, string name)
		{
			if (diamond > 0)
				State.Gifts.Add(new Gift { id = State.NewId(), title = "ミッション達成", message = name, create_date = State.DateIn(0), resource_type = 4, amount = diamond });
			return diamond;
		}
	}
}
