using System;
using System.Linq;
using Island;
using Island.Model;
using Island.Model.Quest;
using Island.Quest;
using Island.UI;
using Island.UI.Quest;
using UniRx;
using UnityEngine;
using Xunit;
using Island.Tests;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using QuestPlayer = Island.Quest.Player;

public class QuestTests
{
    static bool Until(Func<bool> cond, int frames = 900) => EngineLoop.RunUntil(cond, frames);
    static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();

    // A user signed in with the master data, as the camp has them before a quest.
    static GameServer.Server Fresh(params ItemPair[] rucksack)
    {
        // The last test's quest ends as leaving the scene ends it (OnDestroy: the quest's registries and subscriptions go),
        // since a fresh world drops objects without that.
        if (QuestManager.Instance != null)
        {
            EngineLoop.RegisterScene("Empty", () => { });
            Application.LoadLevel("Empty");
            EngineLoop.Run(2);
        }
        World.Reset();
        var s = World.Server();
        GameManager.TutorialStateNo = TutorialState.None;
        Fragments.ClearStack();
        if (Island.Master.DB.Version == 0)                                // the master data, once for all tests
        {
            SingletonMonobehaviour.Instance.StartCoroutine(Island.Master.DB.Download("http://game-server.example/Master/master.sql"));
            Assert.True(Until(() => Island.Master.DB.Version > 0, 60));
        }
        Func<string, LitJson.JsonData> post = path => LitJson.JsonMapper.ToObject(
            new System.Net.Http.HttpClient().PostAsync("http://127.0.0.1:" + s.Port + "/" + path, null).Result.Content.ReadAsStringAsync().Result);
        Util.ImportTopData(post("Top/index"));
        GlobalObject.Instance.UserRucksack.Add(rucksack);
        DreamNote.ImportAllMissionData(post("Mission/index"));
        System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(NetworkManager).TypeHandle);
        if (Find<NetworkManager>() == null) new GameObject("NetworkManager").AddComponent<NetworkManager>();
        // NetworkManager follows the connection state frame by frame from its static constructor, which a fresh world
        // (EngineLoop.Reset) drops: it is made again, as a new start of the app would.
        typeof(NetworkManager).GetField("detailedState", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
            .SetValue(null, Observable.EveryUpdate().Select(_ => PhotonNetwork.connectionStateDetailed).ToReactiveProperty(PhotonNetwork.connectionStateDetailed));
        return s;
    }

    // What the matching room leaves behind (a room of the mission, the stage started), then the Quest scene
    // until the intro is over and the player can move.
    static QuestManager EnterQuest(int mission = 11)
    {
        GlobalObject.Instance.SelectQuestMissionId = mission;
        RoomData room = null;
        NetworkManager.Connect().SelectMany(_ => NetworkManager.JoinRoom(mission, null, false)).Subscribe(r => room = r);
        Assert.True(Until(() => room != null, 120));
        Hashtable stage = null;
        NetworkManager.OnEventCall.Where(e => e.eventCode == CustomEventCode.PreloadStage).Take(1).Subscribe(e => stage = e.GetHash());
        NetworkManager.PreloadStage();
        bool started = false;
        NetworkManager.StageStart(mission, room.room_name).Subscribe(_ => started = true);
        Assert.True(Until(() => stage != null && started, 120));
        GlobalObject.Instance.NextQuestData = new StageStart(stage);
        GlobalObject.Instance.CurrentRoomData = NetworkManager.Room.Value;
        SceneManager.Instance.ChangeToQuestScene();
        Assert.True(Until(() => QuestManager.Instance != null, 60));
        bool loaded = false;
        QuestManager.Instance.LoadProgress.Subscribe(_ => { }, () => loaded = true);
        Assert.True(Until(() => loaded, 1200));
        EngineLoop.Run(200);                                              // the intro: banner, fade out and in
        return QuestManager.Instance;
    }

    [Fact]
    public void Q1_Enter_a_quest_joins_the_room_and_spawns_the_player()
    {
        Fresh();
        int stamina = User.Instance.Stamina.Value;
        var quest = EnterQuest();
        var me = QuestPlayer.LocalPlayer;
        Assert.True(quest.MapManager.Ready.Value);
        Assert.Equal(3, quest.MapManager.Tiles.Count);
        Assert.Equal(1, me.CurrentTile.start_flag);                       // on the start tile
        Assert.Equal(PhotonNetwork.room.name, GlobalObject.Instance.CurrentRoomData.room_name);
        Assert.Equal(stamina - GlobalObject.Instance.SelectMission.Stage.stamina_enter, User.Instance.Stamina.Value);
        Assert.NotNull(ReConnectionInfo.Get());                           // a cut-off quest can be joined again
        Assert.True(Find<Island.Quest.Tree>() != null);                   // the start tile's objects are out
        Assert.Equal(me.CurrentTile.X, ReConnectionInfo.Get().LastTileX);
    }

    // The stick: a touch that starts and drags up the screen, held for some frames, then let go.
    static void Stick(Vector2 from, Vector2 to, int frames)
    {
        Input.SetTouches(new Touch(0, from, TouchPhase.Began));
        EngineLoop.Run(1);
        Input.SetTouches(new Touch(0, to, TouchPhase.Moved));
        EngineLoop.Run(frames);
        Input.SetTouches();
        EngineLoop.Run(2);
    }

    [Fact]
    public void Q2_Walk_with_the_stick_and_move_to_the_next_tile_through_a_gateway()
    {
        Fresh();
        var quest = EnterQuest();
        var me = QuestPlayer.LocalPlayer;
        var from = me.Position;
        Stick(new Vector2(320, 300), new Vector2(320, 700), 30);
        Assert.True((me.Position - from).magnitude > 1f);

        // The player reaches the gateway toward x+1 (the physics stand-in has no triggers: the host reports the entry).
        var gate = quest.MapManager.GetQuestMap(me.CurrentTile).Gateways[2];
        gate.SendMessage("OnTriggerEnter", me.GetComponent<Collider>());
        Assert.True(Until(() => me.CurrentTile.x == 2, 300));
        EngineLoop.Run(30);
        Assert.Equal(QuestMapTile.GatewayState.Activated, quest.MapManager.GetTile(0, 0).GatewayStates[2].Value);
        Assert.Equal(QuestMapTile.GatewayState.Activated, me.CurrentTile.GatewayStates[4].Value);   // the way back is open
        Assert.Equal(1, ReConnectionInfo.Get().LastTileX);
        Assert.True(Vector3.Distance(me.Position, quest.MapManager.GetQuestMap(me.CurrentTile).Gateways[4].Transform.position) < 3f);
    }

    // Another player of the room, as the matching room lets one in.
    static RemotePlayer Friend(int user_id = 8)
    {
        var friend = PhotonNetwork.AddRemotePlayer("friend");
        var info = new UserInfo { user_id = user_id, disp_id = "8", name = "ともだち", comment = "", looks = User.Instance.user_info.looks, avatar = User.Instance.user_info.avatar };
        friend.SetCustomProperties(new Hashtable { { "user_id", user_id }, { "user_info", info.ToHash() } });
        EngineLoop.Run(2);
        return friend;
    }

    static string Notice => Find<MessageNotice>().GetComponentInChildren<UILabel>().text;

    [Fact]
    public void Q5_A_sub_mission_achieved_in_the_room_is_announced()
    {
        Fresh();
        EnterQuest();
        var friend = Friend();
        friend.RaiseEvent(CustomEventCode.SetContributionCount, new Hashtable { { "user_id", 8 }, { "count", 1 }, { "clear_sub_mission", new object[] { 1101 } } });
        EngineLoop.Run(3);
        Assert.Equal("木の枝を3つ集めるを達成！", Notice);
    }

    // A tap on an object, as the touch screen reports it: EasyTouch picks what the main camera sees there.
    static void Tap(Component target)
    {
        var screen = Camera.main.WorldToScreenPoint(target.GetComponent<Collider>().bounds.center);
        Input.SetMouse(screen, true);
        EngineLoop.Run(1);
        Input.SetMouse(screen, false);
        EngineLoop.Run(2);
    }

    static FanIcon[] Icons() => UnityEngine.Object.FindObjectsOfType<FanIcon>().Where(i => i.gameObject.activeInHierarchy && i.Model != null).ToArray();

    [Fact]
    public void Q8_Targeting_a_tree_locks_on_and_opens_the_tool_menu()
    {
        Fresh(new ItemPair(1030299, 3));
        var quest = EnterQuest();
        var tree = Find<Island.Quest.Tree>();
        QuestPlayer.LocalPlayer.MoveToImmediate(tree.transform.position + new Vector3(0, 0, -2));
        EngineLoop.Run(5);
        Tap(tree);
        Assert.True(tree.IsTarget);
        Assert.True(FanMenu.Instance.IsShow);
        Assert.True(Find<LockOnCircle>().gameObject.activeSelf);
        EngineLoop.Run(30);
        var icons = Icons();
        Assert.Equal(new[] { "リュック" }, icons.Select(i => i.Model.Children.AdapterName).ToArray());
        UICamera.SimulateClick(icons[0].transform.Find("Container").gameObject);   // the rucksack's tools that fell trees
        EngineLoop.Run(30);
        Assert.Contains(Icons(), i => i.Model.Item != null && i.Model.Item.item_id == 1030299);
        Tap(tree);                                                               // a second tap lets go
        Assert.False(tree.IsTarget);
        Assert.False(FanMenu.Instance.IsShow);
    }

    static FanIcon Icon(int item_id) => Icons().Single(i => i.Model.Item != null && i.Model.Item.item_id == item_id);

    [Fact]
    public void Q16_Chopping_a_tree_with_a_branch_fells_it_and_drops_its_items()
    {
        Fresh(new ItemPair(1030299, 3));
        EnterQuest();
        var tree = Find<Island.Quest.Tree>();
        int stamina = User.Instance.Stamina.Value;
        QuestPlayer.LocalPlayer.MoveToImmediate(tree.transform.position + new Vector3(0, 0, -2));
        Tap(tree);
        EngineLoop.Run(30);
        UICamera.SimulateClick(Icons()[0].transform.Find("Container").gameObject);
        EngineLoop.Run(30);
        UICamera.SimulateClick(Icon(1030299).transform.Find("Container").gameObject);
        Assert.True(Until(() => tree.Model.hp.Value == 0, 120));                     // 3 hp, felled in one blow
        Assert.Equal(stamina - 2, User.Instance.Stamina.Value);
        Assert.True(Until(() => Find<DropItem>() != null, 60));
        Assert.Equal(new[] { 1030299, 1032151 }, Find<DropItem>().Model.ItemPairs.Select(p => p.item_id).OrderBy(i => i).ToArray());
        Assert.True(Until(() => tree.transform.Find("Model/Tree_CutDown").gameObject.activeSelf, 200));
        Assert.False(tree.Target());                                                 // a felled tree can't be targeted
    }
}
