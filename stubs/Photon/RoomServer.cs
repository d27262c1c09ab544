// Stand-in for the Photon server with the game's quest room plug-in: rooms, actors, event routing and caching, quest replies, and a host handle for a second player.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using UnityEngine;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.Lite;

public static class RoomServer
{
    internal class CachedEvent { public byte code; public object content; public int sender; public bool global; }
    internal class Instantiation { public int owner; public string prefab; public Vector3 position; public Quaternion rotation; }

    static readonly List<Room> rooms = new List<Room>();

    // Host settings: refuse the next connections; stage data per mission_id (the StageStart hash, with the mission's
    // m_mission_sub); stamina and tension an item gives.
    public static bool RefuseConnections;
    public static Func<int, Hashtable> StageData;
    public static Func<int, int> ItemStamina, ItemTension;

    // The game server, reached as the game reaches it (its host name, through the http_proxy setting).
    public static string GameServer = "http://game-server.example/";

    public static void Reset()
    {
        rooms.Clear();
        PhotonNetwork.ResetClient();
        RefuseConnections = false;
        StageData = null;
        ItemStamina = ItemTension = null;
    }

    // Host: the connection breaks (OnConnectionFail, OnDisconnectedFromPhoton).
    public static void DropConnection() { PhotonNetwork.Post(() => PhotonNetwork.Drop("DisconnectByServerLogic")); }

    public static RemotePlayer AddRemotePlayer(string name)
    {
        var rp = new RemotePlayer(name);
        var r = PhotonNetwork.room;
        if (r != null && !r.offline) { Add(r, rp.Player); ReplayCache(r, rp.Player); }
        return rp;
    }

    internal static Room Create(string name, RoomOptions o, bool offline)
    {
        name = name ?? Guid.NewGuid().ToString();
        if (!offline && Find(name) != null) return null;
        var r = new Room { name = name, open = o.isOpen, visible = o.isVisible, maxPlayers = o.maxPlayers, offline = offline };
        if (o.customRoomProperties != null) r.customProperties = (Hashtable)Copy(o.customRoomProperties);
        r.quest = new Quest(r);
        if (!offline) rooms.Add(r);
        return r;
    }

    internal static Room Find(string name) { return rooms.FirstOrDefault(r => r.name == name); }
    internal static bool CanJoin(Room r) { return r.open && (r.maxPlayers == 0 || r.players.Count < r.maxPlayers); }

    internal static IEnumerable<Room> Rooms(Hashtable filter)
    {
        // Any custom room property can be matched here. Photon's lobby only knows the properties
        // named in customRoomPropertiesForLobby, so it filters random joins by those alone.
        return rooms.Where(r => filter == null || filter.All(kv => Equals(r.customProperties[kv.Key], kv.Value))).ToList();
    }

    static bool LocalIn(Room r) { return PhotonNetwork.room == r && PhotonNetwork.player.room == r; }

    internal static void Add(Room r, PhotonPlayer p)
    {
        p.ID = ++r.lastActor;
        p.room = r;
        r.players.Add(p);
        if (p.remote != null && LocalIn(r)) PhotonNetwork.Post(() => PhotonNetwork.SendMonoMessage("OnPhotonPlayerConnected", p));
    }

    internal static void ReplayCache(Room r, PhotonPlayer p)
    {
        foreach (var e in r.cache.ToList()) Deliver(p, e.code, e.content, e.sender);
    }

    internal static void Remove(PhotonPlayer p)
    {
        var r = p.room;
        if (r == null) return;
        bool wasMaster = r.master == p;
        r.players.Remove(p);
        p.room = null;
        r.cache.RemoveAll(e => !e.global && e.sender == p.ID);
        r.instantiations.RemoveAll(i => i.owner == p.ID);
        if (r.players.Count == 0 && !r.quest.Running) rooms.Remove(r);
        if (p.remote == null || !LocalIn(r)) return;
        PhotonNetwork.Post(() =>
        {
            PhotonNetwork.Cleanup(p.ID, false);
            PhotonNetwork.SendMonoMessage("OnPhotonPlayerDisconnected", p);
            if (wasMaster) PhotonNetwork.SendMonoMessage("OnMasterClientSwitched", r.master);
        });
    }

    // The lobby's description of a room, in the shape of the patched GetRooms answer.
    internal static Dictionary<string, object> Describe(Room r)
    {
        var users = new Dictionary<string, object>();
        foreach (var p in r.players.Where(p => p.customProperties["user_id"] != null))
            users[p.customProperties["user_id"].ToString()] = new Dictionary<string, object> { { "user_info", ToDict(p.customProperties["user_info"] as Hashtable) } };
        return new Dictionary<string, object>
        {
            { "room_name", r.name }, { "create_date", (r.customProperties["create_date"] ?? "").ToString() },
            { "room_message", r.customProperties["message"] }, { "user_list", users },
            { "room_open", r.open ? 1 : 0 }, { "room_visible", r.visible ? 1 : 0 },
        };
    }

    static Dictionary<string, object> ToDict(Hashtable h)
    {
        var d = new Dictionary<string, object>();
        if (h != null) foreach (var kv in (Dictionary<object, object>)h) d[kv.Key.ToString()] = kv.Value is Hashtable ? ToDict((Hashtable)kv.Value) : kv.Value;
        return d;
    }

    // Photon serializes content, so every receiver gets its own copy.
    internal static object Copy(object o)
    {
        var h = o as Hashtable;
        if (h != null)
        {
            var c = new Hashtable();
            foreach (var kv in (Dictionary<object, object>)h) c[kv.Key] = Copy(kv.Value);
            return c;
        }
        var a = o as object[];
        if (a != null) return a.Select(Copy).ToArray();
        var arr = o as Array;
        return arr != null ? arr.Clone() : o;
    }

    internal static void Raise(Room r, PhotonPlayer sender, byte code, object content, RaiseEventOptions o)
    {
        o = o ?? RaiseEventOptions.Default;
        if ((code >= 100 || code == 22) && r.quest.Handle(sender, code, content as Hashtable ?? new Hashtable(), o)) return;
        Send(r, sender.ID, code, content, o);
    }

    internal static void Send(Room r, int sender, byte code, object content, RaiseEventOptions o)
    {
        IEnumerable<PhotonPlayer> to =
            o.TargetActors != null ? r.players.Where(p => o.TargetActors.Contains(p.ID))
            : o.Receivers == ReceiverGroup.All ? r.players
            : o.Receivers == ReceiverGroup.MasterClient ? r.players.Where(p => p == r.master)
            : r.players.Where(p => p.ID != sender);
        foreach (var p in to.ToList()) Deliver(p, code, content, sender);
        if (o.CachingOption != EventCaching.DoNotCache)
            r.cache.Add(new CachedEvent { code = code, content = Copy(content), sender = sender, global = o.CachingOption == EventCaching.AddToRoomCacheGlobal });
    }

    internal static void Deliver(PhotonPlayer p, byte code, object content, int sender)
    {
        var c = Copy(content);
        if (p.remote != null) { p.remote.Receive(code, c, sender); return; }
        PhotonNetwork.Post(() => { var cb = PhotonNetwork.OnEventCall; if (cb != null) cb(code, c, sender); });
    }

    // Posts a form to a path of the game server; its answer, or null when it refuses or can't be reached.
    static Hashtable HandOn(string path, Dictionary<string, string> form)
    {
        try
        {
            var reply = WWW.Client().PostAsync(GameServer + path, new FormUrlEncodedContent(form)).Result;
            var h = (Hashtable)FromJson(JsonNode.Parse(reply.Content.ReadAsStringAsync().Result));
            return Convert.ToInt32(h["res_status"]) == 0 ? h : null;
        }
        catch (Exception e) { Debug.LogException(e); return null; }
    }

    static object FromJson(JsonNode n)
    {
        if (n is JsonObject o) { var h = new Hashtable(); foreach (var kv in o) h[kv.Key] = FromJson(kv.Value); return h; }
        if (n is JsonArray a) return a.Select(FromJson).ToArray();
        return n == null ? null : n.GetValueKind() == System.Text.Json.JsonValueKind.Number ? (object)(int)n.GetValue<double>() : n.ToString();
    }

    // The quest plug-in of one room: answers the QuestAPI requests from the room's own state.
    internal class Quest
    {
        class User
        {
            public int stamina = 500, tension = 500, contribution, help, exp, combo;
            public long comboObj;
            public readonly Dictionary<int, int> items = new Dictionary<int, int>(), found = new Dictionary<int, int>();
            public readonly List<int> subMissions = new List<int>();
        }

        readonly Room room;
        Hashtable stage;
        readonly Dictionary<long, Hashtable> objs = new Dictionary<long, Hashtable>();
        readonly Dictionary<int, User> users = new Dictionary<int, User>();
        readonly Dictionary<long, Hashtable> presents = new Dictionary<long, Hashtable>();
        long lastPresent;
        bool cleared;

        internal Quest(Room r) { room = r; }

        // A started quest keeps its room while everyone is away, so a player can come back.
        internal bool Running { get { return stage != null && !cleared; } }

        static int Int(object o, int d = 0) { return o == null ? d : Convert.ToInt32(o); }
        static int UserId(PhotonPlayer p) { return p.customProperties["user_id"] == null ? p.ID : Convert.ToInt32(p.customProperties["user_id"]); }
        User U(int id) { User u; if (!users.TryGetValue(id, out u)) users[id] = u = Joined(id); return u; }

        // A user new to the room starts with the stamina and tension the game server has for them (one it doesn't know: 500 each).
        static User Joined(int id)
        {
            var u = new User();
            var s = HandOn("Quest/user", new Dictionary<string, string> { { "user_id", id.ToString() } });
            if (s != null) { u.stamina = Int(s["stamina"]); u.tension = Int(s["tension"]); }
            return u;
        }

        // An item used from the warehouse (storage_type 1) is taken there by the game server, else from the quest's finds;
        // false when the game server refuses.
        static bool Take(int uid, User u, Hashtable q, int item, int amount)
        {
            if (Int(q["storage_type"]) != 1) { Give(u, item, -amount); return true; }
            return HandOn("Quest/useItem", new Dictionary<string, string> { { "user_id", uid.ToString() }, { "item_id", item.ToString() }, { "amount", amount.ToString() } }) != null;
        }
        int Setting(string key, int d) { return stage == null ? d : Int(stage[key], d); }
        IEnumerable<Hashtable> List(Hashtable h, string key) { var a = h == null ? null : h[key] as object[]; return a == null ? new Hashtable[0] : a.OfType<Hashtable>(); }

        void Load()
        {
            if (stage != null) return;
            stage = StageData(Int(room.customProperties["mission_id"])) ?? new Hashtable();
            foreach (var o in List(stage, "tile_list").SelectMany(t => List(t, "gather_object_list"))) objs[Convert.ToInt64(o["obj_id"])] = o;
        }

        internal bool Handle(PhotonPlayer sender, byte code, Hashtable q, RaiseEventOptions o)
        {
            if (cleared && code != 22 && code > 102) return true;
            int uid = UserId(sender);
            var u = U(uid);
            int item = Int(q["item_id"]), amount = Int(q["amount"], 1);
            bool max = Int(q["tension_max"]) == 1;
            Hashtable r = null;
            Action then = null;
            switch (code)
            {
                case 22:
                    U(Int(q["user_id"], uid)).contribution = Int(q["count"]);
                    Send(room, sender.ID, code, q, o);
                    CheckClear(false);
                    return true;
                case 100: Load(); r = stage; break;
                case 101: Load(); r = new Hashtable { { "mission_id", q["mission_id"] }, { "room_name", q["room_name"] } }; break;
                case 103: r = Result(uid, u, false); break;
                case 104:
                    {
                        var paid = HandOn("Quest/continue", new Dictionary<string, string> { { "user_id", uid.ToString() } });
                        if (paid == null) { r = new Hashtable { { "res_status", 1 } }; break; }
                        u.stamina = 500;
                        r = new Hashtable { { "stamina", u.stamina }, { "diamond_sub", paid["diamond_sub"] } };
                        break;
                    }
                case 106: r = new Hashtable { { "item_list", Items(u) }, { "stamina", u.stamina }, { "contribution", u.contribution } }; break;
                case 110: case 111: case 112: case 113: r = Attack(sender, uid, u, q, out then); break;
                case 114:
                    {
                        int damage = Setting("enemy_damage", 10) * Math.Max(1, Int(q["animal_rank"])) / (Int(q["timing_cd"]) + 1);
                        Stamina(u, -damage);
                        r = new Hashtable { { "timing_cd", q["timing_cd"] }, { "animal_id", q["animal_id"] }, { "damage", damage }, { "stamina_sub", damage }, { "stamina", u.stamina } };
                        break;
                    }
                case 121:
                    {
                        var got = (q["item_list"] as Hashtable)?.Values.OfType<Hashtable>() ?? List(q, "item_list");
                        foreach (var i in got) Give(u, Int(i["item_id"]), Int(i["amount"]));
                        r = new Hashtable { { "obj_id", q["obj_id"] }, { "item_list", got.Select(Copy).ToArray() } };
                        Found(r, u, got.Select(i => Pair(Int(i["item_id"]), Int(i["amount"]))));
                        break;
                    }
                case 130:
                    r = PickUp(uid, u, q);
                    Found(r, u, new[] { Pair(Int(r["item_id"]), Int(r["amount"])) });
                    break;
                case 140:
                    {
                        Give(u, item, -amount);
                        r = new Hashtable { { "present_id", ++lastPresent }, { "from_user_id", uid }, { "to_user_id", Int(q["to_user_id"]) }, { "item", Pair(item, amount) } };
                        presents[lastPresent] = r;
                        break;
                    }
                case 141:
                    {
                        Hashtable p;
                        long id = Convert.ToInt64(q["present_id"]);
                        if (!presents.TryGetValue(id, out p) || Int(p["to_user_id"]) != uid) { r = new Hashtable { { "res_status", 1 } }; break; }
                        presents.Remove(id);
                        var pi = (Hashtable)p["item"];
                        Give(u, Int(pi["item_id"]), Int(pi["amount"]));
                        r = new Hashtable { { "present_id", id }, { "item", pi } };
                        break;
                    }
                case 143:
                    Give(u, item, -amount);
                    r = new Hashtable { { "item_id", item } };
                    break;
                case 144:
                    {
                        var to = U(Int(q["to_user_id"]));
                        if (!max && !Take(uid, u, q, item, amount)) { r = new Hashtable { { "res_status", 1 } }; break; }
                        int add = ItemStamina(item) * amount;
                        Stamina(to, add);
                        Raise(to, ItemTension(item) * amount);
                        u.help++;
                        r = new Hashtable { { "from_user_id", uid }, { "to_user_id", q["to_user_id"] }, { "item_id", item }, { "amount", amount }, { "stamina_add", add }, { "tension_data", Tension(to) } };
                        break;
                    }
                case 145:
                    {
                        if (!max && !Take(uid, u, q, item, amount)) { r = new Hashtable { { "res_status", 1 } }; break; }
                        int add = ItemStamina(item) * amount;
                        Stamina(u, add);
                        Raise(u, ItemTension(item) * amount);
                        r = new Hashtable { { "item_id", item }, { "amount", amount }, { "stamina_add", add }, { "tension_data", Tension(u) } };
                        break;
                    }
                case 150: CheckClear(true); return true;
                case 160:
                    Raise(u, Setting("tension_joint", 100));
                    r = new Hashtable { { "joint_emotion_id", q["joint_emotion_id"] }, { "to_user_id", q["to_user_id"] }, { "tension_data", Tension(u) } };
                    break;
                case 180: u.stamina = 0; return true;
                default: return false;
            }
            Send(room, sender.ID, code, r, o);
            if (then != null) then();
            return true;
        }

        Hashtable Attack(PhotonPlayer sender, int uid, User u, Hashtable q, out Action then)
        {
            then = null;
            long id = Convert.ToInt64(q["obj_id"]);
            Hashtable obj;
            objs.TryGetValue(id, out obj);
            int timing = Int(q["timing_cd"]), hp = obj == null ? 0 : Int(obj["hp"]);
            bool max = Int(q["tension_max"]) == 1;
            int damage = Math.Min(hp, Setting("attack_power", 10) * (timing + 1) * (max ? 2 : 1));
            u.combo = u.comboObj == id ? u.combo + 1 : 1;
            u.comboObj = id;
            int index = obj == null ? 0 : Int(obj["attack_index"]) + 1, sub = damage > 0 && !max ? Setting("stamina_attack", 2) : 0;
            Stamina(u, -sub);
            var r = new Hashtable
            {
                { "user_id", uid }, { "obj_id", id }, { "damage", damage }, { "combo", u.combo }, { "hp", hp - damage }, { "item_id", 0 }, { "item_amount", 0 },
                { "stamina_sub", sub }, { "attack_index", index }, { "hit_type", timing }, { "attack_request_id", q["attack_request_id"] }, { "tension_data", Tension(u) },
            };
            if (obj == null) return r;
            obj["hp"] = hp - damage;
            obj["combo"] = u.combo;
            obj["attack_index"] = index;
            if (damage == 0 || hp - damage > 0) return r;
            var drops = List(stage, "m_gather_item")
                .Where(g => Int(g["gather_type"]) == Int(obj["gather_type"]) && Int(g["rank"], Int(obj["rank"])) == Int(obj["rank"]))
                .Select(g => (object)Pair(Int(g["item_id"]), Int(g["amount"], 1))).ToArray();
            if (drops.Length > 0) { r["item_id"] = ((Hashtable)drops[0])["item_id"]; r["item_amount"] = ((Hashtable)drops[0])["amount"]; }
            int exp = Setting("exp_gather", 5);
            u.exp += exp;
            var info = new Hashtable { { "obj_id", id }, { "item_list", drops }, { "exp_add", exp }, { "tension_add", 0 } };
            then = () => Send(room, sender.ID, 120, info, new RaiseEventOptions { TargetActors = new[] { sender.ID } });
            return r;
        }

        Hashtable PickUp(int uid, User u, Hashtable q)
        {
            int tx = Int(q["tile_x"]), ty = Int(q["tile_y"]), area = Int(q["area_index"]);
            var tile = List(stage, "tile_list").FirstOrDefault(t => Int(t["x"]) == tx && Int(t["y"]) == ty);
            var found = List(tile, "drop_item_list").FirstOrDefault(i => Int(i["area_index"]) == area);
            if (found == null) return new Hashtable { { "res_status", 1 }, { "user_id", uid } };
            int item = Int(found["item_id"]), amount = Int(found["amount"], 1), sub = Setting("stamina_pick", 1);
            Give(u, item, amount);
            Stamina(u, -sub);
            var repop = new Hashtable
            {
                { "x", tx }, { "y", ty }, { "item_id", item }, { "amount", amount }, { "area_index", area },
                { "item_x", Convert.ToDouble(found["x"] ?? 0.0) }, { "item_y", Convert.ToDouble(found["y"] ?? 0.0) },
            };
            return new Hashtable
            {
                { "user_id", uid }, { "tile_x", tx }, { "tile_y", ty }, { "area_index", area }, { "item_id", item }, { "amount", amount },
                { "stamina_sub", sub }, { "drop_item", repop },
            };
        }

        void CheckClear(bool goal)
        {
            var clearItem = stage == null ? null : stage["clear_item"] as Hashtable;
            bool reached = clearItem == null ? goal : users.Values.Sum(x => x.contribution) >= Int(clearItem["amount"]);
            if (!reached || cleared) return;
            cleared = true;
            foreach (var p in room.players.ToList())
                Send(room, p.ID, 102, Result(UserId(p), U(UserId(p)), true), new RaiseEventOptions { TargetActors = new[] { p.ID } });
        }

        // What the user takes home, handed on to the game server (which keeps it and, on a clear, what the mission and its
        // sub-missions were before and are now).
        Hashtable Result(int uid, User u, bool clear)
        {
            int coin = clear ? Setting("coin", 100) : 0;
            var h = new Hashtable { { "get_item_list", Items(u) }, { "coin_total", coin }, { "exp_total", u.exp + (clear ? Setting("exp", 50) : 0) } };
            var home = HandOn("Quest/result", new Dictionary<string, string>
            {
                { "user_id", uid.ToString() }, { "mission_id", Int(room.customProperties["mission_id"]).ToString() }, { "clear", clear ? "1" : "0" },
                { "coin", coin.ToString() }, { "exp", h["exp_total"].ToString() }, { "sub_mission_list", string.Join(",", u.subMissions) },
                { "item_list", new JsonArray(u.items.Where(kv => kv.Value > 0).Select(kv => (JsonNode)new JsonObject { ["item_id"] = kv.Key, ["amount"] = kv.Value }).ToArray()).ToJsonString() },
            });
            if (!clear) return h;
            if (home != null) h["mission_clear_data"] = home["mission_clear_data"];
            h["user_list"] = room.players.Select(p =>
            {
                var x = U(UserId(p));
                return (object)new Hashtable { { "user_id", UserId(p) }, { "stamina_help_cnt", x.help }, { "clear_item_cnt", x.contribution }, { "quest_reward", new object[0] }, { "user_info", p.customProperties["user_info"] } };
            }).ToArray();
            return h;
        }

        static Hashtable Pair(int item, int amount) { return new Hashtable { { "item_id", item }, { "amount", amount } }; }
        static object[] Items(User u) { return u.items.Where(kv => kv.Value > 0).Select(kv => (object)Pair(kv.Key, kv.Value)).ToArray(); }
        static void Give(User u, int item, int amount) { int n; u.items.TryGetValue(item, out n); u.items[item] = Math.Max(0, n + amount); }
        static void Stamina(User u, int delta) { u.stamina = Math.Max(0, Math.Min(500, u.stamina + delta)); }
        static void Raise(User u, int tension) { u.tension = Math.Min(1000, u.tension + tension); }

        // The user's own finds: the sub-missions (gather target_id clear_value times) they achieve now go with the reply, once each.
        void Found(Hashtable r, User u, IEnumerable<Hashtable> pairs)
        {
            foreach (var p in pairs) u.found[Int(p["item_id"])] = u.found.GetValueOrDefault(Int(p["item_id"])) + Int(p["amount"]);
            var done = List(stage, "m_mission_sub").Where(m => Int(m["target_cd"]) == 1 && !u.subMissions.Contains(Int(m["sub_mission_id"]))
                && u.found.GetValueOrDefault(Int(m["target_id"])) >= Int(m["clear_value"])).Select(m => Int(m["sub_mission_id"])).ToList();
            u.subMissions.AddRange(done);
            if (done.Count > 0) r["clear_sub_mission"] = done.Cast<object>().ToArray();
        }

        static Hashtable Tension(User u)
        {
            var now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            return new Hashtable { { "tension", u.tension }, { "tension_max_end_date", now }, { "tension_cool_end_date", now } };
        }
    }
}

// Host handle for another player of the room (PhotonNetwork.AddRemotePlayer): its events land in Received.
public class RemotePlayer
{
    public class Event
    {
        public byte code;
        public object content;
        public int senderId;
        public Hashtable Hash { get { return content as Hashtable; } }
    }

    public readonly PhotonPlayer Player;
    public readonly List<Event> Received = new List<Event>();
    public readonly Dictionary<int, object[]> SerializedViews = new Dictionary<int, object[]>();
    public event EventCallback OnEvent;

    internal RemotePlayer(string name) { Player = new PhotonPlayer(-1, name) { remote = this }; }

    public bool CreateRoom(string name, RoomOptions options)
    {
        if (Player.room != null) return false;
        var r = RoomServer.Create(name, options ?? new RoomOptions(), false);
        if (r == null) return false;
        RoomServer.Add(r, Player);
        return true;
    }

    public void LeaveRoom() { RoomServer.Remove(Player); }

    public bool RaiseEvent(byte eventCode, object eventContent, RaiseEventOptions options = null)
    {
        if (Player.room == null) return false;
        RoomServer.Raise(Player.room, Player, eventCode, eventContent, options);
        return true;
    }

    public void SetCustomProperties(Hashtable propertiesToSet) { Player.SetCustomProperties(propertiesToSet); }

    // Its PhotonNetwork.Instantiate, kept by the room; as the local client sees it: a copy owned by this player.
    public GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation)
    {
        if (Player.room == null) return null;
        Player.room.instantiations.Add(new RoomServer.Instantiation { owner = Player.ID, prefab = prefabName, position = position, rotation = rotation });
        return PhotonNetwork.room == Player.room ? PhotonNetwork.Spawn(prefabName, position, rotation, Player.ID) : null;
    }

    // Its side of a view's serialization: the local copy reads data in OnPhotonSerializeView on the next frame.
    public void SendSerializeView(PhotonView view, params object[] data)
    {
        PhotonNetwork.Post(() => { if (view != null) view.Serialize(new PhotonStream(false, data), Player); });
    }

    internal void Receive(byte code, object content, int sender)
    {
        Received.Add(new Event { code = code, content = content, senderId = sender });
        var cb = OnEvent;
        if (cb != null) cb(code, content, sender);
    }
}
