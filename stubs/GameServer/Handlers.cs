// Game-server stand-in: the path table and the account, item, friend, shop and tutorial answers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
	public partial class Server
	{
		Dictionary<string, Func<Request, JsonObject>> Handlers()
		{
			return new Dictionary<string, Func<Request, JsonObject>>
			{
				["Asset/index"] = AssetIndex, ["Top/checkUser"] = CheckUser, ["Top/index"] = TopIndex, ["Top/getUserData"] = r => UserData(),
				["Top/getCampItemList"] = r => new JsonObject { ["camp_item_list"] = Arr(State.Warehouse) },
				["Top/changeName"] = ChangeName, ["Top/changeComment"] = ChangeComment, ["Top/checkName"] = CheckName,
				["Top/checkIosOnRequest"] = r => new JsonObject { ["on_request"] = 0 }, ["Top/registUser"] = RegistUser,
				["Information/index"] = InformationIndex, ["Information/readinfo"] = InformationRead,
				["Mission/index"] = r => MissionData(), ["Mission/selectQuestMission"] = SelectQuestMission, ["Mission/selectCampMission"] = SelectCampMission,
				["Mission/checkQuestMaintenance"] = r => new JsonObject { ["maintenance_flag"] = 0 }, ["Mission/unlockCategoryCoin"] = UnlockCategoryCoin,
				["Camp/index"] = CampIndex, ["Camp/buildStart"] = BuildStart, ["Camp/buildComplete"] = BuildComplete,
				["Camp/buildImmediateComplete"] = r => Immediate(r, 2), ["Camp/upgradeStart"] = UpgradeStart, ["Camp/upgradeComplete"] = UpgradeComplete,
				["Camp/upgradeImmediateComplete"] = r => Immediate(r, 4), ["Camp/moveObject"] = MoveObject, ["Camp/removeObject"] = RemoveObject,
				["Camp/storeObj"] = StoreObj, ["Camp/restoreObj"] = RestoreObj, ["Camp/removeTrash"] = RemoveTrash, ["Camp/checkIncreaseTrash"] = CheckIncreaseTrash,
				["CampObj/useManure"] = UseManure, ["CampObj/combineStart"] = CombineStart, ["CampObj/combineComplete"] = CombineComplete,
				["CampObj/combineImmediateComplete"] = CombineImmediateComplete, ["CampObj/combineStockCntUp"] = CombineStockCntUp,
				["CampObj/combineInputCntUp"] = CombineInputCntUp, ["CampObj/makeAnimal"] = MakeAnimal,
				["CampObj/indexCoCombine"] = IndexCoCombine, ["CampObj/getCoCombineUnit"] = r => new JsonObject { ["co_combine"] = N(Co(r)) },
				["CampObj/inputCoCombine"] = InputCoCombine, ["CampObj/cancelCoCombine"] = r => RemoveCoEntry(r, false),
				["CampObj/kickCoCombine"] = r => RemoveCoEntry(r, true), ["CampObj/askReliefCoCombine"] = AskRelief,
				["CampObj/startCoCombine"] = StartCoCombine, ["CampObj/getItemCoCombine"] = GetItemCoCombine,
				["Item/expandQuest"] = ExpandQuest, ["Item/discardCamp"] = DiscardCamp, ["Item/discardQuest"] = DiscardQuest, ["Item/useItem"] = UseItem,
				["Item/collection"] = r => new JsonObject { ["u_collection_list"] = Collection() }, ["Item/checkNewItem"] = CheckNewItem,
				["Item/receiveCollectionReward"] = ReceiveCollectionReward,
				["Friend/visitCamp"] = VisitCamp, ["Friend/getFriendList"] = GetFriendList, ["Friend/search"] = SearchFriend, ["Friend/follow"] = Follow,
				["Friend/getNewFollower"] = GetNewFollower, ["Friend/getUserStatus"] = r => new JsonObject { ["user_data"] = N(PersonOf(r.Int("user_id"))) },
				["Friend/dumpTrash"] = DumpTrash, ["Friend/getItemFromTrash"] = GetItemFromTrash,
				["Avatar/change"] = AvatarChange, ["Looks/change"] = LooksChange,
				["KioskDealer/buy"] = KioskBuy, ["KioskDealer/checkRareNpc"] = KioskCheckRareNpc,
				["DeliveryDealer/deliver"] = Deliver, ["DeliveryDealer/cancel"] = r => { State.Deliveries.Remove(Delivery(r)); return null; },
				["DeliveryDealer/checkRareNpc"] = r => new JsonObject { ["delivery"] = N(Delivery(r)) },
				["Accident/timeup"] = AccidentTimeUp,
				["PresentBox/index"] = PresentIndex, ["PresentBox/receive"] = PresentReceive,
				["Billing/index"] = BillingIndex, ["Billing/confirmAndroid"] = BillingConfirm, ["Billing/purchaseAndroid"] = BillingPurchase,
				["ShopCoin/index"] = ShopCoinIndex, ["ShopCoin/purchase"] = ShopCoinPurchase,
				["Quest/isClear"] = r => new JsonObject { ["clear_flag"] = 0, ["close_flag"] = 0 }, ["Quest/result"] = QuestResult, ["Quest/continue"] = QuestContinue,
				["Quest/user"] = QuestUser, ["Quest/useItem"] = QuestUseItem,
				["Tutorial/index"] = Tutorial, ["Option/push"] = r => { State.Me.push_flag = r.Int("on"); return null; },
				["DebugUnity/updateUserStatus"] = DebugStatus, ["DebugUnity/updateUserItem"] = DebugItem,
			};
		}

		User Me { get { return State.Me; } }

		JsonObject AssetIndex(Request r)
		{
			// The master data is plain SQL, so the key is empty: there is nothing to decrypt. Each bundle file is served
			// under Asset/bundle/ (see Answer), for this app version.
			var bundles = new JsonArray();
			foreach (var b in Master.Bundles["bundles"].AsArray())
				bundles.Add(new JsonObject { ["name"] = (string)b["name"], ["path"] = (string)b["path"], ["version"] = 1, ["crc"] = 0, ["app_version"] = "1.1.0",
					["url"] = "http://" + r.Host + "/Asset/bundle/" + (string)b["name"] });
			return new JsonObject { ["m"] = new JsonObject { ["u"] = "http://" + r.Host + "/Master/master.sql", ["k"] = "" },
				["a"] = bundles, ["p"] = Master.Bundles["preload"].DeepClone() };
		}

		JsonObject CheckUser(Request r) { return new JsonObject { ["user_id"] = State.Registered ? Me.user_id : 0, ["install_flag"] = State.Registered ? 0 : 1 }; }

		JsonObject UserData()
		{
			Me.now = (int)State.Now;
			Me.lv = Master.LvOf(Me.exp) > Me.lv ? Master.LvOf(Me.exp) : Me.lv;
			return new JsonObject { ["user_data"] = N(Me) };
		}

		/// <summary>Everything the game keeps about the player: user data, items, camp, recipes, trash and missions.</summary>
		JsonObject TopIndex(Request r)
		{
			if (!State.Registered) return new JsonObject { ["install_flag"] = 1 };
			var o = Merge(UserData(), MissionData(), Counts());
			o["install_flag"] = 0;
			o["camp_item_list"] = Arr(State.Warehouse);
			o["quest_item_list"] = Arr(State.Rucksack);
			o["obj_list"] = Arr(State.Camp);
			o["store_obj_list"] = Arr(State.Store);
			o["obj_combine_list"] = Arr(State.Recipes);
			o["trash_list"] = Arr(Me.Trash);
			return o;
		}

		JsonObject Counts()
		{
			return new JsonObject { ["new_info_cnt"] = State.Infos.Count(i => i.read_flag == 0), ["present_cnt"] = State.Gifts.Count,
				["new_follower_cnt"] = State.Friends.Count(f => f.NewFollower) };
		}

		static JsonObject Merge(params JsonObject[] parts)
		{
			var o = new JsonObject();
			foreach (var p in parts) foreach (var kv in p.ToList()) { p.Remove(kv.Key); o[kv.Key] = kv.Value; }
			return o;
		}

		JsonObject NameCheck(string name)
		{
			string bad = string.IsNullOrEmpty(name) ? "名前を入力してください" : name.Length > 15 ? "名前が長すぎます"
				: State.Friends.Any(f => f.name == name) ? "その名前はすでに使われています" : null;
			return new JsonObject { ["invalid_result"] = bad };
		}

		JsonObject CheckName(Request r) { return NameCheck(r.Str("name")); }

		JsonObject ChangeName(Request r)
		{
			var name = r.Str("name");
			if (NameCheck(name)["invalid_result"] != null) throw new Refused(3);
			var sub = SpendDiamond(20);
			Me.name = name;
			return new JsonObject { ["diamond_sub"] = sub };
		}

		JsonObject ChangeComment(Request r)
		{
			var comment = r.Str("comment");
			if (comment.Length > 40) return new JsonObject { ["invalid_result"] = "メッセージが長すぎます" };
			Me.comment = comment;
			return new JsonObject { ["invalid_result"] = null };
		}

		void SetLooks(Request r)
		{
			Me.looks = new Looks { sex = r.Int("sex"), hair = r.Int("hair"), eyebrow = r.Int("eyebrow"), eye = r.Int("eye"), mouth = r.Int("mouth"),
				skin_color = r.Int("skin_color"), eye_color = r.Int("eye_color"), hair_color = r.Int("hair_color") };
		}

		JsonObject RegistUser(Request r)
		{
			if (NameCheck(r.Str("name"))["invalid_result"] != null) throw new Refused(3);
			Me.name = r.Str("name");
			SetLooks(r);
			Me.avatar = Me.looks.sex == 1 ? new Avatar { tops = 1071765, bottoms = 1071779, shoes = 1071838 } : new Avatar { one_piece = 1071844, shoes = 1071838 };
			foreach (var id in new[] { Me.avatar.tops, Me.avatar.bottoms, Me.avatar.one_piece, Me.avatar.shoes }) if (id != 0 && State.Amount(id) == 0) State.Add(id, 1);
			Me.install_date = State.DateIn(0);
			State.Registered = true;
			return UserData();
		}

		JsonObject InformationIndex(Request r)
		{
			int page = Math.Max(1, r.Int("page", 1));
			var list = State.Infos.OrderByDescending(i => i.start_date).ThenByDescending(i => i.id).ToList();
			return new JsonObject { ["info_list"] = Arr(list.Skip((page - 1) * 6).Take(6)), ["max_page"] = Math.Max(1, (list.Count + 5) / 6) };
		}

		JsonObject InformationRead(Request r)
		{
			var info = State.Infos.FirstOrDefault(i => i.id == r.Int("info_id")) ?? throw new Refused(3);
			info.read_flag = 1;
			return null;
		}

		JsonObject MissionData()
		{
			var next = State.Missions.FirstOrDefault(m => m.open_flag == 1 && m.lock_flag == 0 && m.clear_flag == 0);
			var items = new JsonArray();
			foreach (var m in Master.Rows("select mission_id, target_id from m_mission where target_cd=1"))
				if (State.Warehouse.Any(w => w.item_id == (int)m["target_id"]))
					items.Add(new JsonObject { ["mission_id"] = (int)m["mission_id"], ["item_id"] = (int)m["target_id"] });
			return new JsonObject
			{
				["m_mission_category"] = Master.Rows("select * from m_mission_category"), ["m_mission"] = Master.Rows("select * from m_mission"),
				["m_mission_sub"] = Master.Rows("select * from m_mission_sub"), ["m_stage"] = Master.Rows("select * from m_stage"),
				["user_mission_categories"] = Arr(State.Categories), ["user_missons"] = Arr(State.Missions), ["get_mission_item"] = items,
				["next_mission_id"] = next == null ? 0 : next.mission_id,
			};
		}

		UserMission OpenMission(Request r)
		{
			var m = State.Missions.FirstOrDefault(x => x.mission_id == r.Int("mission_id"));
			if (m == null || m.open_flag == 0 || m.lock_flag == 1) throw new Refused(3);
			return m;
		}

		JsonObject SelectQuestMission(Request r) { Me.select_mission_id = OpenMission(r).mission_id; return new JsonObject { ["select_mission_id"] = Me.select_mission_id }; }

		JsonObject SelectCampMission(Request r)
		{
			var m = Master.Mission(OpenMission(r).mission_id);
			Me.camp_mission = new CampMission { mission_id = (int)m["mission_id"], clear_value = (int)m["clear_value"] };
			return new JsonObject { ["camp_mission"] = N(Me.camp_mission) };
		}

		JsonObject UnlockCategoryCoin(Request r)
		{
			var c = State.Categories.FirstOrDefault(x => x.category_id == r.Int("category_id")) ?? throw new Refused(3);
			if (c.lock_flag == 1)
			{
				var sub = PayCoin((int)Master.Row("select unlock_coin from m_mission_category where category_id=$1", c.category_id)["unlock_coin"]);
				c.lock_flag = 0;
				return new JsonObject { ["diamond_sub"] = sub };
			}
			return null;
		}

		JsonObject ExpandQuest(Request r)
		{
			const int step = 5, need = 10;
			var o = new JsonObject { ["need_diamond"] = need, ["item_cnt_max_quest"] = Me.item_cnt_max_quest, ["next_item_cnt_max_quest"] = Me.item_cnt_max_quest + step };
			if (r.Int("check_flag") == 1) return o;
			o["diamond_sub"] = SpendDiamond(need);
			Me.item_cnt_max_quest += step;
			o["item_cnt_max_quest"] = Me.item_cnt_max_quest;
			return o;
		}

		JsonObject DiscardCamp(Request r)
		{
			if (!State.Consume(new[] { new Pair(r.Int("item_id"), r.Int("amount")) })) throw new Refused(3);
			return null;
		}

		JsonObject DiscardQuest(Request r)
		{
			var p = State.Rucksack.FirstOrDefault(x => x.item_id == r.Int("item_id"));
			if (p != null && (p.amount -= r.Int("amount")) <= 0) State.Rucksack.Remove(p);
			return null;
		}

		/// <summary>
		/// What a quest brings home, handed on by the room server: the items go into the warehouse, with the coins and exp; on a
		/// clear the mission and the sub-missions achieved are cleared, the mission's diamonds going to the present box the first
		/// time. Another user's result is not this server's.
		/// </summary>
		JsonObject QuestResult(Request r)
		{
			if (r.Int("user_id") != Me.user_id) throw new Refused(3);
			foreach (var p in MasterData.Pairs(JsonNode.Parse(r.Str("item_list")))) State.Add(p.item_id, p.amount);
			Me.coin += r.Int("coin");
			Me.exp += r.Int("exp");
			if (r.Int("clear") == 0) return null;
			var m = State.Missions.FirstOrDefault(x => x.mission_id == r.Int("mission_id")) ?? throw new Refused(3);
			var mission = Master.Mission(m.mission_id);
			var achieved = r.Str("sub_mission_list").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToList();
			var o = new JsonObject { ["mission_clear_before"] = m.clear_flag, ["mission_clear_after"] = 1, ["mission_coin"] = r.Int("coin"),
				["sub_mission_clear_before"] = Arr(m.sub_missions.Where(x => x.clear_flag == 1).Select(x => x.sub_mission_id)),
				["mission_diamond"] = m.clear_flag == 1 ? 0 : Reward((int)mission["reward_diamond"], (string)mission["name"]) };
			m.clear_flag = 1;
			foreach (var x in m.sub_missions.Where(x => achieved.Contains(x.sub_mission_id))) x.clear_flag = 1;
			o["sub_mission_clear_after"] = Arr(m.sub_missions.Where(x => x.clear_flag == 1).Select(x => x.sub_mission_id));
			return new JsonObject { ["mission_clear_data"] = o };
		}

		/// <summary>A continue in a quest, handed on by the room server: 50 diamonds.</summary>
		JsonObject QuestContinue(Request r)
		{
			if (r.Int("user_id") != Me.user_id) throw new Refused(3);
			return new JsonObject { ["diamond_sub"] = SpendDiamond(50) };
		}

		/// <summary>The stamina and tension a user brings into a quest room, asked by the room server.</summary>
		JsonObject QuestUser(Request r)
		{
			if (r.Int("user_id") != Me.user_id) throw new Refused(3);
			return new JsonObject { ["stamina"] = Me.stamina, ["tension"] = Me.tension };
		}

		/// <summary>An item of the warehouse used in a quest, handed on by the room server.</summary>
		JsonObject QuestUseItem(Request r)
		{
			if (r.Int("user_id") != Me.user_id || !State.Consume(new[] { new Pair(r.Int("item_id"), r.Int("amount")) })) throw new Refused(3);
			return null;
		}

		/// <summary>Eating in the camp: stamina and tension rise by the item's values, capped at 500 and 1000.</summary>
		JsonObject UseItem(Request r)
		{
			int id = r.Int("item_id"), amount = r.Int("amount");
			var item = Master.Item(id);
			if (item == null || !State.Consume(new[] { new Pair(id, amount) })) throw new Refused(3);
			Me.stamina = Math.Min(500, Me.stamina + (int)item["stamina"] * amount);
			Me.tension = Math.Min(1000, Me.tension + (int)item["tension"] * amount);
			if (Me.tension == 1000) Me.tension_max_end_date = State.DateIn(600);
			// not_safe_num: how many eaten were spoiled (weaker recovery); the plain stand-in's food is always good.
			return new JsonObject { ["stamina_data"] = new JsonObject { ["stamina_post"] = Me.stamina }, ["tension_data"] = TensionData(), ["not_safe_num"] = 0 };
		}

		JsonObject TensionData()
		{
			return new JsonObject { ["tension"] = Me.tension, ["tension_max_end_date"] = Me.tension_max_end_date, ["tension_cool_end_date"] = Me.tension_cool_end_date };
		}

		/// <summary>Item book goals: distinct items of the category ever held against the goal; 0 not reached, 1 claimable, 2 claimed.</summary>
		JsonArray Collection()
		{
			var list = new JsonArray();
			foreach (JsonObject g in Master.Rows("select * from m_item_collection_reward"))
			{
				int c1 = (int)g["category1"], c2 = (int)g["category2"], value = (int)g["value"];
				int have = State.Warehouse.Count(w => { var i = Master.Item(w.item_id); return i != null && (int)i["category1"] == c1 && (c2 == 0 || (int)i["category2"] == c2); });
				int status = State.CollectionReceived.Contains(c1 + "_" + c2 + "_" + value) ? 2 : have >= value ? 1 : 0;
				list.Add(new JsonObject { ["category1"] = c1, ["category2"] = c2, ["value"] = value, ["status"] = status });
			}
			return list;
		}

		JsonObject ReceiveCollectionReward(Request r)
		{
			int c1 = r.Int("category1"), c2 = r.Int("category2"), value = r.Int("value");
			var goal = Collection().FirstOrDefault(g => (int)g["category1"] == c1 && (int)g["category2"] == c2 && (int)g["value"] == value);
			if (goal == null || (int)goal["status"] != 1) throw new Refused(3);
			var reward = Master.Row("select * from m_item_collection_reward where category1=$1 and category2=$2 and value=$3", c1, c2, value);
			Grant((int)reward["resource_type"], (int)reward["resource_id"], (int)reward["amount"]);
			State.CollectionReceived.Add(c1 + "_" + c2 + "_" + value);
			return reward;
		}

		void Grant(int type, int id, int amount)
		{
			switch (type)
			{
				case 1: State.Add(id, amount); break;
				case 2: for (int i = 0; i < amount; i++) State.Store.Add(new CampObj { store_obj_id = State.NewId(), obj_id = id, create_date = State.DateIn(0) }); break;
				case 3: Me.coin += amount; break;
				case 4: Me.diamond_free += amount; break;
			}
		}

		JsonObject CheckNewItem(Request r)
		{
			foreach (var id in r.Str("item_id_list").Split(',', StringSplitOptions.RemoveEmptyEntries))
				foreach (var w in State.Warehouse.Where(w => w.item_id == int.Parse(id))) w.check_flag = 1;
			return null;
		}

		Person PersonOf(int user_id) { return user_id == Me.user_id ? Me : State.Friends.FirstOrDefault(f => f.user_id == user_id) ?? throw new Refused(3); }

		JsonObject VisitCamp(Request r)
		{
			var p = PersonOf(r.Int("target_user_id"));
			TrashLevels(p);
			return new JsonObject { ["user_status"] = N(p), ["obj_list"] = Arr(p.Camp), ["obj_combine_list"] = new JsonArray(), ["trash_list"] = Arr(p.Trash),
				["delivery_npc_list"] = new JsonArray(), ["kiosk_npc_list"] = new JsonArray() };
		}

		JsonObject FriendPage(IEnumerable<Person> people, Request r)
		{
			var list = people.ToList();
			int page = Math.Max(1, r.Int("page", 1));
			return new JsonObject { ["friend_list"] = Arr(list.Skip((page - 1) * 10).Take(10)), ["max_page"] = Math.Max(1, (list.Count + 9) / 10) };
		}

		JsonObject GetFriendList(Request r) { return FriendPage(State.Friends.Where(f => (f.following_flag == 1) == (r.Int("nofollow", 0) == 0)), r); }

		JsonObject SearchFriend(Request r)
		{
			var k = r.Str("keyword");
			return FriendPage(State.Friends.Where(f => f.name.Contains(k) || f.disp_id == k || f.user_id.ToString() == k), r);
		}

		JsonObject Follow(Request r)
		{
			var f = PersonOf(r.Int("target_user_id"));
			int on = r.Int("on");
			if (f == Me) throw new Refused(3);
			if (f.following_flag != on) { Me.following_num += on == 1 ? 1 : -1; f.followed_num += on == 1 ? 1 : -1; }
			f.following_flag = on;
			return new JsonObject { ["following_num"] = Me.following_num };
		}

		JsonObject GetNewFollower(Request r)
		{
			var list = State.Friends.Where(f => f.NewFollower).ToList();
			list.ForEach(f => f.NewFollower = false);
			return new JsonObject { ["follower_list"] = Arr(list), ["new_follower_cnt"] = 0 };
		}

		JsonObject AvatarChange(Request r)
		{
			var a = new Avatar { hat = r.Int("ava_hat"), face = r.Int("ava_face"), full_face = r.Int("ava_full_face"), tops = r.Int("ava_tops"),
				bottoms = r.Int("ava_bottoms"), one_piece = r.Int("ava_one_piece"), shoes = r.Int("ava_shoes"), accessory = r.Int("ava_accessory") };
			foreach (var id in new[] { a.hat, a.face, a.full_face, a.tops, a.bottoms, a.one_piece, a.shoes, a.accessory })
				if (id != 0 && State.Amount(id) == 0) throw new Refused(3);
			Me.avatar = a;
			return null;
		}

		/// <summary>Esthetic price as the game shows it: 200 for a new sex, else the diamond_cnt of each changed part.</summary>
		JsonObject LooksChange(Request r)
		{
			var old = Me.looks;
			SetLooks(r);
			var n = Me.looks;
			Me.looks = old;
			int cost = 0;
			if (n.sex != old.sex) cost = 200;
			else
			{
				foreach (var (a, b) in new[] { (n.hair, old.hair), (n.eye, old.eye), (n.eyebrow, old.eyebrow), (n.mouth, old.mouth) })
					if (a != b) cost += (int)(Master.Row("select diamond_cnt from m_looks where looks_id=$1", a) ?? throw new Refused(3))["diamond_cnt"];
				foreach (var (a, b) in new[] { (n.hair_color, old.hair_color), (n.eye_color, old.eye_color), (n.skin_color, old.skin_color) })
					if (a != b) cost += (int)(Master.Row("select diamond_cnt from m_looks_color where color_id=$1", a) ?? throw new Refused(3))["diamond_cnt"];
			}
			var sub = SpendDiamond(cost);
			Me.looks = n;
			if (n.sex != old.sex) Me.avatar = new Avatar();
			return new JsonObject { ["diamond_sub"] = sub };
		}

		JsonObject PresentIndex(Request r)
		{
			int page = Math.Max(1, r.Int("page", 1)), count = Math.Max(1, r.Int("count", 6));
			return new JsonObject { ["present_list"] = Arr(State.Gifts.Skip((page - 1) * count).Take(count)),
				["max_page"] = Math.Max(1, (State.Gifts.Count + count - 1) / count), ["present_cnt"] = State.Gifts.Count };
		}

		JsonObject PresentReceive(Request r)
		{
			var ids = r.Str("id_list").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToList();
			var got = State.Gifts.Where(g => ids.Contains(g.id)).ToList();
			foreach (var g in got) { Grant(g.resource_type, g.resource_id, g.amount); State.Gifts.Remove(g); }
			return new JsonObject { ["receive_list"] = Arr(got), ["present_cnt"] = State.Gifts.Count };
		}

		/// <summary>Monthly spending caps by age group (1: under 16, 2: 16-19, 3: none), in yen.</summary>
		static int Cap(int age) { return age == 1 ? 5000 : age == 2 ? 10000 : int.MaxValue; }

		JsonObject BillingIndex(Request r)
		{
			int age = r.Int("age_type");
			return new JsonObject { ["item_list"] = Master.Rows("select * from m_billing"), ["monthly_enable"] = State.PaidThisMonth < Cap(age) ? 1 : 0 };
		}

		JsonObject BillingConfirm(Request r)
		{
			var id = r.Str("product_id");
			if (Master.Row("select product_id from m_billing where product_id=$1", id) == null) throw new Refused(3);
			int receipt = State.NewId();
			State.Receipts[receipt] = id;
			return new JsonObject { ["product_id"] = id, ["receipt_id"] = receipt };
		}

		/// <summary>
		/// Grants diamonds only for a verified-paid receipt: one this server issued, for the same product, whose signed data says
		/// purchaseState 0 with that product id and which carries a signature. Anything else (the billing stand-in's unpaid answers)
		/// grants nothing. A receipt grants once.
		/// </summary>
		JsonObject BillingPurchase(Request r)
		{
			int paid = 0, free = 0;
			int receipt;
			string product;
			if (int.TryParse(r.Form.GetValueOrDefault("receipt_id"), out receipt) && State.Receipts.TryGetValue(receipt, out product)
				&& product == r.Form.GetValueOrDefault("product_id") && r.Form.GetValueOrDefault("purchase_state") == "0"
				&& !string.IsNullOrEmpty(r.Form.GetValueOrDefault("signature")) && SignedPaid(r.Form.GetValueOrDefault("receipt_data"), product))
			{
				var b = Master.Row("select * from m_billing where product_id=$1", product);
				paid = (int)b["amount_paid"]; free = (int)b["amount_free"];
				Me.diamond_paid += paid; Me.diamond_free += free;
				State.PaidThisMonth += (int)b["price"];
				State.Receipts.Remove(receipt);
			}
			return new JsonObject { ["diamond_paid"] = paid, ["diamond_free"] = free };
		}

		static bool SignedPaid(string data, string product)
		{
			try
			{
				var j = JsonNode.Parse(data ?? "");
				return j["purchaseState"]?.ToString() == "0" && j["productId"]?.ToString() == product;
			}
			catch (Exception) { return false; }
		}

		JsonObject ShopCoinIndex(Request r)
		{
			var rows = Master.Rows("select product_id, diamond, amount_paid, amount_free, amount_paid + amount_free as Amount from m_shop_coin");
			return new JsonObject { ["product_list"] = rows };
		}

		JsonObject ShopCoinPurchase(Request r)
		{
			var p = Master.Row("select * from m_shop_coin where product_id=$1", r.Int("product_id")) ?? throw new Refused(3);
			var sub = SpendDiamond((int)p["diamond"]);
			Me.coin += (int)p["amount_paid"] + (int)p["amount_free"];
			return new JsonObject { ["diamond_sub"] = sub, ["coin"] = Me.coin };
		}

		/// <summary>Tutorial scenes 1-8: each records the scene; 2 registers, 3 and 5 hand over the quest finds, 4 builds the hut and credits its exp, 8 dresses and ends.</summary>
		JsonObject Tutorial(Request r)
		{
			int scene = r.Int("scene");
			var o = new JsonObject();
			switch (scene)
			{
				case 2: o = RegistUser(r); break;
				case 3: foreach (var id in new[] { 1030299, 1030327, 2010306 }) State.Add(id, 1); break;
				case 4:
					var hut = State.Place(State.Camp, Master, r.Int("obj_id"), r.Int("x"), r.Int("y"));
					Me.exp += (int)Master.Facility(hut.obj_id, 1)["exp"];
					o["id"] = hut.id;
					break;
				case 5: foreach (var p in new[] { new Pair(1010068, 5), new Pair(1060588, 1), new Pair(1030577, 5), new Pair(1030299, 1), new Pair(1030327, 1), new Pair(1050195, 5) }) State.Add(p.item_id, p.amount); break;
				case 8:
					for (int i = 1; r.Form.ContainsKey("avatar_id_" + i); i++) State.Add(r.Int("avatar_id_" + i), 1);
					AvatarChange(r);
					Me.tutorial_end_date = State.DateIn(0);
					break;
			}
			Me.tutorial_scene = Math.Max(Me.tutorial_scene, scene);
			o["tutorial_scene"] = Me.tutorial_scene;
			return o;
		}

		JsonObject DebugStatus(Request r)
		{
			var target = r.Str("target");
			int v = r.Int("value");
			var o = new JsonObject { ["target"] = target };
			switch (target)
			{
				case "coin": o["coin"] = Me.coin = v; break;
				case "diamond": Me.diamond_debug = v - Me.diamond_free - Me.diamond_paid; o["diamond"] = v; break;
				case "lv": Me.exp = (int)(Master.Row("select exp from m_user_lv where lv=$1", v) ?? throw new Refused(3))["exp"]; Me.lv = v; o["lv"] = v; o["exp"] = Me.exp; break;
				case "exp": Me.exp = v; Me.lv = Master.LvOf(v); o["lv"] = Me.lv; o["exp"] = v; break;
				case "stamina": o["stamina"] = Me.stamina = Math.Max(0, Math.Min(500, v)); break;
				default: throw new Refused(3);
			}
			return o;
		}

		JsonObject DebugItem(Request r)
		{
			int id = r.Int("item_id"), amount = Math.Max(0, r.Int("amount"));
			if (Master.Item(id) == null) throw new Refused(3);
			State.Add(id, amount - State.Amount(id));
			return new JsonObject { ["item_id"] = id, ["amount"] = amount };
		}
	}
}
