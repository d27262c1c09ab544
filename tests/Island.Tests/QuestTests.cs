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

/// <summary>
/// xUnit builds a new instance for each test method and calls Dispose after it, so the cleanup in
/// Dispose runs once per test whether the test passed or failed.
/// </summary>
public class QuestTests : IDisposable
{
    // Each test's quest ends as leaving the scene ends it (OnDestroy: the quest's registries and subscriptions go),
    // since the next test's fresh world drops objects without that.
    public void Dispose()
    {
        // Tests that never entered a quest, or that already left it for the camp or the result
        // scene, have no QuestManager and need no unloading.
        if (QuestManager.Instance == null) return;
        // Registers a scene named Empty with no setup, so that LoadLevel has a target whose
        // loading destroys the quest scene's objects and runs their OnDestroy.
        EngineLoop.RegisterScene("Empty", () => { });
        Application.LoadLevel("Empty");
        // Two frames let the level switch finish and the destroyed objects' handlers run before
        // the next test resets the world.
        EngineLoop.Run(2);
    }

    /// <summary>
    /// Returns EngineLoop.RunUntil's verdict for cond within a frame budget (900 unless given).
    /// Callers wrap it in Assert.True, so false means the budget ran out before the condition held;
    /// Q10 uses Assert.False to require that a condition never holds within the whole budget.
    /// </summary>
    static bool Until(Func<bool> cond, int frames = 900) => EngineLoop.RunUntil(cond, frames);
    /// <summary>
    /// Unity's FindObjectOfType returns one active loaded object of type T, or null when there is
    /// none, which lets Until predicates poll for objects that have not appeared yet.
    /// </summary>
    static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();

    // A returning player (who has heard every guide explanation) launches the game, taps the title and is in the camp
    // (where the rucksack is emptied) once its first sight hands over the input.
    static GameServer.Server Fresh(GameServer.State state = null)
    {
        // The world is reset before the server is made, so the server and the user state it serves
        // start from a clean slate; a prepared state from Q6 or Q20 is passed through here.
        World.Reset();
        var s = World.Server(state);
        // DoneDone is called for each value of the Setsumei enum, so no guide explanation opens
        // over the camp or the quest and swallows the taps that follow.
        foreach (Island.Tutorial.Setsumei e in Enum.GetValues(typeof(Island.Tutorial.Setsumei))) Island.Tutorial.Kinou.DoneDone(e);
        World.ThroughTitle("Base");
        float progress = 0;
        // LoadProgress emits tuples whose Item1 is the loading fraction; the value is kept in a
        // local so the wait below can compare it with 1.
        Find<Island.Base.BaseEntryPoint>().LoadProgress.Subscribe(p => progress = p.Item1);
        Assert.True(Until(() => progress >= 1f), "progress " + progress);
        var input = Find<Island.Base.InputManager>();
        // The delegated flag is a non-public instance field of AbstractInputManager, so it is read
        // by reflection. Taps sent before it turns true would arrive while the camp has not yet
        // handed over the input.
        var delegated = typeof(Island.Base.AbstractInputManager).GetField("delegated", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        Assert.True(Until(() => (bool)delegated.GetValue(input), 600));
        // The server is returned so tests can compare its State (item amounts, coins, diamonds) or
        // its received requests with what the client shows.
        return s;
    }

    // From the camp by taps: the world map's first stage, its dream page with the mission, the page's quest button; a
    // mission for more than one goes through the matching room. Then the Quest scene until the intro is over and the
    // player can move.
    static QuestManager EnterQuest(int mission = 11, bool atOnce = false)
    {
        // MissionPage leaves the mission's row clicked and returns its MissionBlock; atOnce drops
        // the settling frames so the quest button is pressed while the page is still opening.
        var page = MissionPage(mission, atOnce);
        UICamera.SimulateClick(page.transform.Find("Quest/Button").gameObject);
        // With max_player above one, the quest button opens the MatchingRoom, a sibling of the
        // page, instead of entering directly, and StartRoom creates and starts a room there.
        // Mission 11, the default, goes this way (B23 lists its rooms), while mission 13 in Q1
        // goes straight in.
        if (Island.Master.Mission.Get(mission).max_player > 1) StartRoom(page.transform.parent.Find("MatchingRoom"));
        return Loaded();
    }

    static QuestManager Loaded()
    {
        // First the scene must have loaded far enough for the QuestManager singleton to exist,
        // within 120 frames; only then can its LoadProgress be subscribed to.
        Assert.True(Until(() => QuestManager.Instance != null, 120));
        bool loaded = false;
        // Only the completion of LoadProgress matters here, so the value handler is empty and the
        // completion handler sets the flag.
        QuestManager.Instance.LoadProgress.Subscribe(_ => { }, () => loaded = true);
        Assert.True(Until(() => loaded, 1200));
        var input = Find<Island.Quest.InputManager>();                   // the intro (banner, fade out and in) hands over the input
        // tapDelegated is a non-public instance field of the quest InputManager, read by
        // reflection like the camp's delegated flag in Fresh.
        var delegated = typeof(Island.Quest.InputManager).GetField("tapDelegated", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        Assert.True(Until(() => (bool)delegated.GetValue(input), 900));
        // Two extra frames after the handover so that the first tap or touch a test sends is
        // handled by the quest rather than lost in the intro's last frame.
        EngineLoop.Run(2);
        // The singleton is returned as it stands after loading, not the reference first seen, so
        // callers get the manager that finished loading.
        return QuestManager.Instance;
    }

    // In the opened matching room, once connected: a room made with the message asked for, then (the others in) started.
    static void StartRoom(Transform room, string message = "", Action others = null)
    {
        // Creating a room needs the client to be in the lobby; B23 shows that without a connection
        // the create button only brings a refusal popup.
        Assert.True(Until(() => PhotonNetwork.connectionStateDetailed == PeerState.JoinedLobby, 120));
        UICamera.SimulateClick(room.Find("Create").gameObject);
        // Create opens an InputPopup for the room's message; Shown waits until it is up and its
        // buttons are wired before anything is typed.
        var popup = Shown<InputPopup>();
        // The message is set on the UIInput under Input/Label; the default empty string creates a
        // room with no message.
        popup.transform.Find("Input/Label").GetComponent<UIInput>().value = message;
        UICamera.SimulateClick(popup.popup.positiveButton.gameObject);
        // Start is only shown once the room exists with this client as its host, so its appearance
        // shows that the creation went through.
        Assert.True(Until(() => room.Find("Start").gameObject.activeSelf, 120));
        // The others callback runs while the room is open and before it starts; B23 checks the
        // room's title there and lets a friend join.
        if (others != null) others();
        EngineLoop.Run(60);                                                 // the members' pictures are drawn
        // Pressing Start sends the start to the room's members, whose clients then load the stage
        // along with this one.
        UICamera.SimulateClick(room.Find("Start").gameObject);
    }

    // The camp's dream note, the mission's category, then the mission's row on its page (at once: while the page still opens).
    static Island.UI.Base.MissionBlock MissionPage(int mission, bool atOnce = false)
    {
        // Every path below hangs off the UI root's camera; GameObject.Find is used once for it and
        // transform.Find for the children, which also finds inactive ones.
        var ui = GameObject.Find("UI Root/Camera").transform;
        var master = Island.Master.Mission.Get(mission);
        UICamera.SimulateClick(ui.Find("BaseUI/DreamNote/Button").gameObject);
        // The note's block must show its current mission before its cover button is pressed, or
        // the click lands on a block that is still closed.
        Assert.True(Until(() => ui.Find("DreamNoteBlock/Frame/Container/CurrentMission").gameObject.activeInHierarchy, 120));
        UICamera.SimulateClick(ui.Find("DreamNoteBlock/Frame/CoverDummy/OpenButton").gameObject);
        var categories = ui.Find("MissionCategoryBlock/Categories");
        // The category row is found by the name of the mission's category in the master data, so
        // the row's object name must equal that name.
        var category = Island.Master.MissionCategory.Get(master.category_id).name;
        Assert.True(Until(() => categories.gameObject.activeInHierarchy && categories.Find(category) != null, 120));
        // Twenty frames for the category list to finish appearing before its row is clicked.
        EngineLoop.Run(20);
        UICamera.SimulateClick(categories.Find(category).gameObject);
        var page = ui.Find("MissionBlock");
        // The mission's row is named after the mission's master name and only exists once the page
        // has filled its list.
        Assert.True(Until(() => page.gameObject.activeInHierarchy && page.Find("Missions/" + master.name) != null, 120));
        // With atOnce the row is clicked without waiting; Q1 enters this way to show the page's
        // opening does not block the quest button.
        if (!atOnce) EngineLoop.Run(20);
        UICamera.SimulateClick(page.Find("Missions/" + master.name).gameObject);
        if (!atOnce) EngineLoop.Run(2);
        // The MissionBlock is returned so callers can reach its Quest/Button child and, through
        // its parent, the MatchingRoom.
        return page.GetComponent<Island.UI.Base.MissionBlock>();
    }

    [Fact]
    public void Q1_Enter_a_quest_joins_the_room_and_spawns_the_player()
    {
        Fresh();
        // The stamina before entering is kept so the entry cost can be checked: if it was S, it
        // must now be S minus the selected stage's stamina_enter.
        int stamina = User.Instance.Stamina.Value;
        var quest = EnterQuest(13, atOnce: true);                         // a quest for one: from the mission page straight in
        var me = QuestPlayer.LocalPlayer;
        Assert.True(quest.MapManager.Ready.Value);
        // The map loaded for mission 13 must have exactly three tiles, and MapManager must report
        // itself ready.
        Assert.Equal(3, quest.MapManager.Tiles.Count);
        Assert.Equal(1, me.CurrentTile.start_flag);                       // on the start tile
        // The room data the client keeps must name the Photon room it actually joined.
        Assert.Equal(PhotonNetwork.room.name, GlobalObject.Instance.CurrentRoomData.room_name);
        Assert.Equal(stamina - GlobalObject.Instance.SelectMission.Stage.stamina_enter, User.Instance.Stamina.Value);
        Assert.NotNull(ReConnectionInfo.Get());                           // a cut-off quest can be joined again
        Assert.True(Find<Island.Quest.Tree>() != null);                   // the start tile's objects are out
        // The reconnection record keeps the tile the player is on, here the start tile's X.
        Assert.Equal(me.CurrentTile.X, ReConnectionInfo.Get().LastTileX);
        PickUp(1030299);                                                  // a tap in the quest answers
    }

    [Fact]
    public void B23_The_matching_room_lists_the_mission_s_rooms_and_one_made_there_starts_the_quest_for_its_members()
    {
        Fresh();
        // This remote player, named "2", is separate from Friend's players; it only owns a room
        // that the lobby should list.
        var other = PhotonNetwork.AddRemotePlayer("2");                               // another player has a room for the mission
        // Its user_info is a copy of the local user's hash with user_id and name replaced, so the
        // row belongs to someone else.
        var info = User.Instance.user_info.ToHash(); info["user_id"] = 2; info["name"] = "なかま";
        other.SetCustomProperties(new Hashtable { { "user_id", 2 }, { "user_info", info } });
        // The room is tagged with mission_id 11, which puts it in the lobby list for that mission,
        // and its message is what the row shows as its title (checked a few lines below).
        Assert.True(other.CreateRoom("11_other", new RoomOptions { maxPlayers = 4, customRoomProperties = new Hashtable {
            { "create_date", Timer.NowDateTime().ToString() }, { "mission_id", 11 }, { "message", "森へ行こう" } } }));
        var page = MissionPage(11);
        var room = page.transform.parent.Find("MatchingRoom");
        // With connections refused the client never reaches the lobby, yet the quest button still
        // opens the matching room.
        RoomServer.RefuseConnections = true;
        UICamera.SimulateClick(page.transform.Find("Quest/Button").gameObject);
        Assert.True(room.gameObject.activeSelf);
        UICamera.SimulateClick(room.Find("Create").gameObject);
        var input = Shown<InputPopup>();
        UICamera.SimulateClick(input.popup.positiveButton.gameObject);
        // Confirming the room's creation while not connected brings a TextPopup with the message
        // checked here instead of a room.
        Assert.Equal("今はできません", Text(Shown<TextPopup>()));                       // not connected: making a room says so
        UICamera.SimulateClick(Find<TextPopup>().popup.positiveButton.gameObject);
        // The text popup is closed first and then the input popup is cancelled, so the room is
        // back at its Create button.
        UICamera.SimulateClick(input.popup.negativeButton.gameObject);

        // With connections allowed again, reopening the room connects to the lobby, which lists
        // the other player's room.
        RoomServer.RefuseConnections = false;                                         // opened again, it connects and lists
        UICamera.SimulateClick(page.transform.Find("Quest/Button").gameObject);
        Island.UI.Base.MatchingRobbyRoom row = null;
        // row is assigned inside the predicate, so it holds the first MatchingRobbyRoom found once
        // the list has loaded.
        Assert.True(Until(() => (row = room.GetComponentInChildren<Island.UI.Base.MatchingRobbyRoom>()) != null, 120));
        Assert.Equal("森へ行こう", row.transform.Find("Title/Label").GetComponent<UILabel>().text);
        UICamera.SimulateClick(row.transform.Find("Join").gameObject);
        // ExitMember rather than the host's controls shows that the client joined the other
        // player's room as a member.
        Assert.True(Until(() => room.Find("ExitMember").gameObject.activeSelf, 120));  // a member, not the host
        Assert.Equal("森へ行こう", room.Find("Title/Label").GetComponent<UILabel>().text);
        UICamera.SimulateClick(room.Find("ExitMember").gameObject);
        // Leaving the room brings the Create button back, so a room of one's own can be made.
        Assert.True(Until(() => room.Find("Create").gameObject.activeSelf, 120));

        RemotePlayer friend = null;
        // The room made here carries its own message, which must replace the joined room's title.
        StartRoom(room, "いっしょに森へ", () =>
        {
            Assert.Equal("いっしょに森へ", room.Find("Title/Label").GetComponent<UILabel>().text);
            // While this client is in its own room, the Join button of the other room's row is
            // disabled.
            Assert.False(row.transform.Find("Join").GetComponent<UIButton>().isEnabled);   // already in a room
            // The friend joins as user 8, Friend's default, while the room is still open.
            friend = Friend();
        });
        Loaded();
        // The quest's user list, sorted, must be exactly ids 1 and 8: the local user and the
        // friend, without the other room's owner.
        Assert.Equal(new[] { 1, 8 }, GlobalObject.Instance.CurrentRoomData.user_list.Select(u => u.user_id).OrderBy(i => i));
        Assert.Equal(PhotonNetwork.room.name, GlobalObject.Instance.CurrentRoomData.room_name);
        // friend.Received records the events sent to the friend, so these show that the start and
        // the stage preload went out to the room's members.
        Assert.Contains(friend.Received, e => e.code == CustomEventCode.StageStart);   // the friend's client starts it too
        Assert.Contains(friend.Received, e => e.code == CustomEventCode.PreloadStage);
    }

    // The stick: a touch that starts and drags up the screen, held for some frames, then let go.
    // To and fro with the stick, as long as it takes.
    static void WalkUntil(Func<bool> done)
    {
        // Each stroke starts at (320, 300) and drags to x 120 on even rounds and 520 on odd ones,
        // for 30 frames: i = 0 goes left, i = 1 right, so the player goes to and fro and spends
        // stamina without wandering off. It stops when done holds or after 100 strokes.
        for (int i = 0; i < 100 && !done(); i++) Stick(new Vector2(320, 300), new Vector2(i % 2 == 0 ? 120 : 520, 300), 30);
        // done is checked once more, so running out of strokes before the condition holds fails
        // the test.
        Assert.True(done());
    }

    static void Stick(Vector2 from, Vector2 to, int frames)
    {
        // One frame for Began at the start point, then Moved to the target held for the given
        // frames, then an empty touch list to let go and two frames for the release to be handled.
        Input.SetTouches(new Touch(0, from, TouchPhase.Began));
        EngineLoop.Run(1);
        Input.SetTouches(new Touch(0, to, TouchPhase.Moved));
        EngineLoop.Run(frames);
        Input.SetTouches();
        EngineLoop.Run(2);
    }

    [Fact]
    public void Q2_Walk_with_the_stick_and_move_to_the_next_tile_through_a_gateway_and_back()
    {
        Fresh();
        var quest = EnterQuest();
        var me = QuestPlayer.LocalPlayer;
        var from = me.Position;
        // The camera's right in world space; a dot product of the player's displacement with it
        // below -1 means it moved more than one unit to the camera's left.
        var right = TrackingCamera.Instance.Transform.rotation * Vector3.right;
        Stick(new Vector2(320, 300), new Vector2(120, 300), 30);               // to the left on the screen
        Assert.True(Vector3.Dot(me.Position - from, right) < -1f);            // walks to the camera's left

        // The player reaches the gateway toward x+1 (the physics stand-in has no triggers: the host reports the entry).
        var gate = quest.MapManager.GetQuestMap(me.CurrentTile).Gateways[2];
        // OnTriggerEnter is sent directly with the player's collider, the same entry the gateway
        // would get from a physics trigger.
        gate.SendMessage("OnTriggerEnter", me.GetComponent<Collider>());
        Assert.True(Until(() => me.CurrentTile.x == 2, 300));
        // Thirty frames for the arrival to settle before the gateway states and the reconnection
        // record are read.
        EngineLoop.Run(30);
        Assert.Equal(QuestMapTile.GatewayState.Activated, quest.MapManager.GetTile(0, 0).GatewayStates[2].Value);
        Assert.Equal(QuestMapTile.GatewayState.Activated, me.CurrentTile.GatewayStates[4].Value);   // the way back is open
        Assert.Equal(1, ReConnectionInfo.Get().LastTileX);
        // The player must arrive within 3 units of the new tile's gateway 4, the one leading back.
        Assert.True(Vector3.Distance(me.Position, quest.MapManager.GetQuestMap(me.CurrentTile).Gateways[4].Transform.position) < 3f);

        Through(quest, 4);                                                      // back to the start tile, laid out again
        // Going back through gateway 4 must bring the player to the tile with start_flag 1.
        Assert.True(Until(() => me.CurrentTile.start_flag == 1, 300));
        EngineLoop.Run(30);
        // Coming back to a tile lays out its objects again: a tree and a field item must exist
        // once more.
        Assert.True(Find<Island.Quest.Tree>() != null && Find<QuestItem>() != null);
    }

    // Another player of the room, as the matching room lets one in; with spawn, its client puts its player in.
    static RemotePlayer Friend(int user_id = 8, bool spawn = false)
    {
        var friend = PhotonNetwork.AddRemotePlayer("friend");
        // The friend's UserInfo takes the given user_id and borrows the local user's looks and
        // avatar, so the friend's player can be drawn.
        var info = new UserInfo { user_id = user_id, disp_id = "8", name = "ともだち", comment = "", looks = User.Instance.user_info.looks, avatar = User.Instance.user_info.avatar };
        // The properties hold both the bare user_id and the user_info hash, as the client reads
        // them when a player joins the room.
        friend.SetCustomProperties(new Hashtable { { "user_id", user_id }, { "user_info", info.ToHash() } });
        // Two frames for the property change to reach the local client before the caller goes on.
        EngineLoop.Run(2);
        // With spawn, the friend's client instantiates the quest player prefab one unit to the
        // right of the local player, so it appears in QuestPlayer.Players.
        if (spawn) friend.Instantiate("Prefabs/Quest/Player", QuestPlayer.LocalPlayer.Position + Vector3.right, Quaternion.identity);
        return friend;
    }

    /// <summary>
    /// Notice reads the first UILabel under the MessageNotice, so tests compare the whole text of
    /// the current notice.
    /// </summary>
    static string Notice => Find<MessageNotice>().GetComponentInChildren<UILabel>().text;

    [Fact]
    public void Q5_A_sub_mission_achieved_by_the_player_s_finds_is_announced()
    {
        Fresh();
        EnterQuest();
        PickUp(1030299);
        PickUp(1030299);
        // After two pickups the sub-mission's notice must not be shown yet.
        Assert.NotEqual("木の枝を3つ集めるを達成！", Notice);
        PickUp(1030299);                                                        // the third branch
        // The third pickup completes the sub-mission, and its notice must appear within 30 frames.
        Assert.True(Until(() => Notice == "木の枝を3つ集めるを達成！", 30));
    }

    // A tap on an object, as the touch screen reports it: EasyTouch picks what the main camera sees there.
    internal static void Tap(Component target)
    {
        // The screen point of the target's first collider, its own or a child's, as the main
        // camera projects it; the tap goes to that point.
        var screen = Camera.main.WorldToScreenPoint(target.GetComponentInChildren<Collider>().transform.position);
        // The mouse is held down for one frame and released, then two frames let EasyTouch report
        // the tap and the game act on it.
        Input.SetMouse(screen, true);
        EngineLoop.Run(1);
        Input.SetMouse(screen, false);
        EngineLoop.Run(2);
    }

    /// <summary>
    /// Only active fan icons with a model count, so hidden or empty slots of the menu are left out.
    /// </summary>
    static FanIcon[] Icons() => UnityEngine.Object.FindObjectsOfType<FanIcon>().Where(i => i.gameObject.activeInHierarchy && i.Model != null).ToArray();

    // A field item of the player's tile picked up as a player does: a few steps away, in sight, a tap on it.
    static QuestItem PickUp(int item_id)
    {
        // Single requires exactly one QuestItem with that id on the current tile; none or several
        // throw.
        var item = UnityEngine.Object.FindObjectsOfType<QuestItem>().Single(i => i.Model.item_id == item_id);
        // The amount before the pickup, so the wait below can require exactly one more.
        int had = GlobalObject.Instance.UserRucksack.GetItemAmount(item_id);
        // The player is put four units along +z from the item, near enough to pick it up, with 30
        // frames for the camera to follow before the tap.
        QuestPlayer.LocalPlayer.MoveToImmediate(item.transform.position + new Vector3(0, 0, 4));
        EngineLoop.Run(30);
        Tap(item);
        // The rucksack must hold exactly one more of the item, within 300 frames.
        Assert.True(Until(() => GlobalObject.Instance.UserRucksack.GetItemAmount(item_id) == had + 1, 300));
        EngineLoop.Run(2);
        // The item is returned so callers can read where it lay (Q15 checks that the player walked
        // there).
        return item;
    }

    [Fact]
    public void Q8_Targeting_a_tree_locks_on_and_opens_the_tool_menu()
    {
        Fresh();
        var quest = EnterQuest();
        PickUp(1030299);                                                        // a branch found on the start tile
        var tree = Find<Island.Quest.Tree>();
        // Two units along -z from the tree, near enough for the tap to target it.
        QuestPlayer.LocalPlayer.MoveToImmediate(tree.transform.position + new Vector3(0, 0, -2));
        EngineLoop.Run(5);
        Tap(tree);
        // One tap targets the tree, opens the fan menu and shows the lock-on circle.
        Assert.True(tree.IsTarget);
        Assert.True(FanMenu.Instance.IsShow);
        Assert.True(Find<LockOnCircle>().gameObject.activeSelf);
        EngineLoop.Run(30);
        var icons = Icons();
        // The menu's only top-level icon opens the rucksack.
        Assert.Equal(new[] { "リュック" }, icons.Select(i => i.Model.Children.AdapterName).ToArray());
        UICamera.SimulateClick(icons[0].transform.Find("Container").gameObject);   // the rucksack's tools that fell trees
        EngineLoop.Run(30);
        // The branch picked up earlier is among the rucksack's icons, as a tool for the tree.
        Assert.Contains(Icons(), i => i.Model.Item != null && i.Model.Item.item_id == 1030299);
        Tap(tree);                                                               // a second tap lets go
        Assert.False(tree.IsTarget);
        Assert.False(FanMenu.Instance.IsShow);
    }

    /// <summary>
    /// Icon requires exactly one visible icon for the item; none or several throw.
    /// </summary>
    static FanIcon Icon(int item_id) => Icons().Single(i => i.Model.Item != null && i.Model.Item.item_id == item_id);

    [Fact]
    public void Q16_Chopping_a_tree_with_a_branch_fells_it_and_drops_its_items_which_are_picked_up()
    {
        Fresh();
        EnterQuest();
        PickUp(1030299);
        var tree = Find<Island.Quest.Tree>();
        // The stamina before the blow, so its cost can be checked.
        int stamina = User.Instance.Stamina.Value;
        Chop(tree);
        Assert.True(Until(() => tree.Model.hp.Value == 0, 120));                     // 3 hp, felled in one blow
        // The blow costs two stamina.
        Assert.Equal(stamina - 2, User.Instance.Stamina.Value);
        Assert.True(Until(() => Find<DropItem>() != null, 60));
        // The drop's items, sorted by id, must be exactly 1030299 and 1032151.
        Assert.Equal(new[] { 1030299, 1032151 }, Find<DropItem>().Model.ItemPairs.Select(p => p.item_id).OrderBy(i => i).ToArray());
        // The felled model, Tree_CutDown, must become active within 200 frames.
        Assert.True(Until(() => tree.transform.Find("Model/Tree_CutDown").gameObject.activeSelf, 200));
        Assert.False(tree.Target());                                                 // a felled tree can't be targeted
        PickDrop();
        Assert.True(Until(() => GlobalObject.Instance.UserRucksack.GetItemAmount(1032151) == 1, 120));
        // Two of 1030299: the one picked up before the chop and the one from the drop.
        Assert.Equal(2, GlobalObject.Instance.UserRucksack.GetItemAmount(1030299));
    }

    // The tree struck with the rucksack's branch from its tool menu, a step before it.
    static void Chop(Island.Quest.Tree tree)
    {
        // Two units along -z, as in Q8, so the tap targets the tree.
        QuestPlayer.LocalPlayer.MoveToImmediate(tree.transform.position + new Vector3(0, 0, -2));
        Tap(tree);
        EngineLoop.Run(30);
        // The first icon opens the rucksack, as Q8 shows it is the only one, and the branch is
        // then used on the tree.
        Click(Icons()[0]);
        EngineLoop.Run(30);
        Click(Icon(1030299));
    }

    // The drop where the felled tree stood, tapped and taken from the item picker.
    static void PickDrop()
    {
        // The drop appears where the felled tree stood, within 180 frames.
        Assert.True(Until(() => Find<DropItem>() != null, 180));
        Tap(Find<DropItem>());
        // The item picker is under the UI root and opens on the tap; thirty frames let it finish
        // showing before its Button takes the items.
        var picker = GameObject.Find("UI Root/Camera/ItemPicker");
        Assert.True(Until(() => picker.activeSelf, 30));
        EngineLoop.Run(30);
        UICamera.SimulateClick(picker.transform.Find("Button").gameObject);
    }

    [Fact]
    public void Q15_Tapping_a_field_item_walks_there_and_picks_it_up()
    {
        Fresh();
        EnterQuest();
        int stamina = User.Instance.Stamina.Value;
        // The spot where the item lay, kept before it disappears.
        var spot = PickUp(1030299).transform.position;
        Assert.True(Vector3.Distance(QuestPlayer.LocalPlayer.Position, spot) < 1f);    // it walked to the item
        // A pickup costs one stamina.
        Assert.Equal(stamina - 1, User.Instance.Stamina.Value);
        EngineLoop.Run(10);
        // After the pickup the tile still lists two field items, because the server repops one.
        Assert.Equal(2, QuestPlayer.LocalPlayer.CurrentTile.drop_item_list.Count);     // the server puts one back
    }

    /// <summary>
    /// Click presses an icon's Container child, which is the part of a fan icon that takes the
    /// click.
    /// </summary>
    static void Click(FanIcon icon) => UICamera.SimulateClick(icon.transform.Find("Container").gameObject);
    /// <summary>
    /// Entry finds the one icon whose submenu has adapterName and whose parent's AdapterName equals
    /// under, so Entry(from, "つかう") picks the store inside the use menu, while leaving under null
    /// asks for an icon whose parent has no AdapterName.
    /// </summary>
    static FanIcon Entry(string adapterName, string under = null) =>
        Icons().Single(i => i.Model.Children != null && i.Model.Children.AdapterName == adapterName && i.Model.Parent.AdapterName == under);

    // What the others last received of the player's view (position, rotation, ping, mesh rotation, tile, motion, ...).
    static object[] SeenBy(RemotePlayer other, Component player)
    {
        object[] data;
        // The friend's received view data is keyed by the player's PhotonView viewID. Until
        // something arrives, an array of eight nulls is returned, so indexing it yields null and
        // Until keeps polling.
        return other.SerializedViews.TryGetValue(player.GetComponent<PhotonView>().viewID, out data) ? data : new object[8];
    }

    [Fact]
    public void Q9_A_wave_chosen_from_the_own_menu_is_played_and_seen_by_the_others()
    {
        Fresh();
        EnterQuest();
        var friend = Friend();
        var me = QuestPlayer.LocalPlayer;
        // Tapping one's own player opens one's own menu.
        Tap(me);
        EngineLoop.Run(30);
        Click(Entry("エモーション"));
        EngineLoop.Run(30);
        Click(Icons().Single(i => i.Model.Emotion == Emotion.WaveHand));
        // The wave must start playing locally within 30 frames.
        Assert.True(Until(() => me.Animation.PlayingName == CharacterAnimation.WaveHand, 30));
        // Slot 6 of the view data the friend received carries the motion name, so the friend sees
        // the wave too.
        Assert.True(Until(() => (string)SeenBy(friend, me)[6] == CharacterAnimation.WaveHand, 60));
        Assert.True(Until(() => me.Animation.PlayingName == CharacterAnimation.Stand, 200));   // back to standing
    }

    // A popup that has shown and whose buttons are wired (the show tween has finished).
    static T Shown<T>() where T : MonoBehaviour, IFragment
    {
        T p = null;
        // p is assigned inside the predicate, so it holds the popup found once it exists and
        // reports IsShow.
        Assert.True(Until(() => (p = Find<T>()) != null && p.IsShow, 120));
        // Twenty frames for the show tween, after which the buttons are wired.
        EngineLoop.Run(20);
        return p;
    }

    [Fact]
    public void Q11_Eating_a_baked_potato_from_the_warehouse_restores_stamina_and_tension_and_takes_it_there()
    {
        var server = Fresh();
        EnterQuest();
        // Stamina and tension before eating, so each can be required to rise by exactly 100.
        int stamina = User.Instance.Stamina.Value, tension = User.Instance.Tension.Value;
        Eat(5012145, "倉庫");                                                       // one of the camp's two
        Assert.True(Until(() => User.Instance.Stamina.Value == stamina + 100, 120));
        Assert.True(Until(() => User.Instance.Tension.Value == tension + 100, 30));
        // The eaten potato leaves one in the client's warehouse and one in the server's state.
        Assert.Equal(1, GlobalObject.Instance.UserWarehouse.GetItemAmount(5012145));
        Assert.Equal(1, server.State.Amount(5012145));
        Assert.Equal("おいしかったのでいっぱい回復！", Notice);
    }

    // Something of the rucksack (or the warehouse) eaten from the player's own menu.
    static void Eat(int item_id, string from = "リュック")
    {
        // Tapping one's own player opens the menu; the use entry, then the store, then the item
        // each get 30 frames to appear.
        Tap(QuestPlayer.LocalPlayer);
        EngineLoop.Run(30);
        Click(Entry("つかう"));
        EngineLoop.Run(30);
        Click(Entry(from, "つかう"));
        EngineLoop.Run(30);
        Click(Icon(item_id));
    }

    [Fact]
    public void Q13_Discarding_an_item_asks_first_then_throws_one_away()
    {
        Fresh();
        var quest = EnterQuest();
        PickUp(1030299);
        // The second pickup works because the server put another one on the tile.
        PickUp(1030299);                                                        // the server put one back
        Tap(QuestPlayer.LocalPlayer);
        EngineLoop.Run(30);
        Click(Entry("リュック"));
        EngineLoop.Run(30);
        // Tapping an item under the rucksack entry asks whether to discard it.
        Click(Icon(1030299));
        var ask = Shown<TextPopup>();
        Assert.Equal("木の枝を捨てますか？", ask.transform.Find("Label").GetComponent<UILabel>().text);
        UICamera.SimulateClick(ask.popup.positiveButton.gameObject);
        // Confirming throws one away, leaving one.
        Assert.True(Until(() => GlobalObject.Instance.UserRucksack.GetItemAmount(1030299) == 1, 120));
        Through(quest, 1);                                                      // home through the start gate: the other one goes
        // Confirming at the start gate takes the items home.
        UICamera.SimulateClick(Shown<TextPopup>().popup.positiveButton.gameObject);
        Assert.True(Until(() => Scene == "QuestResult", 300));
        // The result records one of 1030299, the one left after the discard.
        Assert.Equal(1, GlobalObject.Instance.ClearedQuestData.get_item_list.Single(p => p.item_id == 1030299).amount);
    }

    [Fact]
    public void Q18_A_chat_message_goes_to_the_room_and_into_everyone_s_log()
    {
        Fresh();
        EnterQuest();
        var friend = Friend();
        var chat = Find<Chat>();
        // The chat's UIInput is filled and submitted as a player would do.
        var input = chat.GetComponentInChildren<UIInput>();
        input.value = "こんにちは";
        input.Submit();
        EngineLoop.Run(3);
        // Exactly one chat event, code 25, must reach the friend, with the text under the nested
        // "hash" table's "message".
        var sent = friend.Received.Single(e => e.code == 25).Hash;
        Assert.Equal("こんにちは", (string)((Hashtable)sent["hash"])["message"]);
        // The friend's reply uses the same layout: sender name and id, a type, and the message
        // inside "hash".
        friend.RaiseEvent(25, new Hashtable { { "fromUserName", "ともだち" }, { "fromUserId", 8 }, { "type", 1 }, { "hash", new Hashtable { { "message", "やあ" } } } });
        EngineLoop.Run(3);
        var log = chat.transform.Find("ScrollView/Label").GetComponent<UILabel>().text;
        // The log shows the local user's name, a colon and the text, and the same for the friend's
        // line.
        Assert.Contains(User.Instance.user_info.name + ":こんにちは", log);
        Assert.Contains("ともだち:やあ", log);
        Assert.True(log.IndexOf("やあ") < log.IndexOf("こんにちは"));                   // the newest on top
    }

    [Fact]
    public void Q19_Dragging_the_camera_slider_turns_the_camera_and_a_tap_turns_it_back()
    {
        Fresh();
        EnterQuest();
        var rig = TrackingCamera.Instance.Transform;
        var slider = GameObject.Find("UI Root/Camera/CameraSliderBar/Slider");
        float before = rig.eulerAngles.y;
        // The mouse is put down at (320, 100) before the slider is pressed, dragged 300 pixels to
        // the right, run for six frames and released.
        Input.SetMouse(new Vector3(320, 100, 0), true);
        UICamera.SimulatePress(slider, true);
        UICamera.SimulateDrag(slider, new Vector2(300, 0));
        EngineLoop.Run(6);
        UICamera.SimulatePress(slider, false);
        // Turned maps the yaw change into [-180, 180): from 350 to 20 degrees gives (20 - 350 +
        // 540) % 360 - 180 = 30, so a turn across 0 is not read as -330.
        Func<float> Turned = () => (rig.eulerAngles.y - before + 540f) % 360f - 180f;
        float turned = Turned();
        // The drag must turn the camera by more than 20 degrees either way.
        Assert.True(Mathf.Abs(turned) > 20f);
        EngineLoop.Run(30);
        // Compared to one decimal place, the angle must not drift back in the 30 frames after the
        // release.
        Assert.Equal(turned, Turned(), 1);      // it stays where it was turned
        UICamera.SimulateClick(slider);
        // A tap on the slider turns the camera back to within one degree of where it started.
        Assert.True(Until(() => Mathf.Abs(Turned()) < 1f, 120));
    }

    [Fact]
    public void Q20_Low_stamina_shows_the_crisis_a_full_tension_gauge_the_fever_and_joins_are_logged()
    {
        // A state built from a new server's master data is prepared before Fresh, so the user
        // starts with the values set on it.
        var state = new GameServer.State(new GameServer.Server().Master);
        state.Me.tension = 600;                                                           // the tension the player brings
        Fresh(state);
        EnterQuest();
        var ui = GameObject.Find("UI Root/Camera").transform;
        Assert.False(ui.Find("CrisisScreen").gameObject.activeSelf);
        // Walking spends stamina until it falls under 100, where the crisis screen shows.
        WalkUntil(() => User.Instance.Stamina.Value < 100);                              // walked down under a fifth of 500
        Assert.True(ui.Find("CrisisScreen").gameObject.activeSelf);
        // Tension 700, 800, 900 and 1000: four rounds, each a potato picked up on the tile and
        // eaten from the rucksack, raising tension by 100 from 600.
        for (int tension = 700; tension <= 1000; tension += 100)                          // four baked potatoes found and eaten
        {
            PickUp(5012145);
            Eat(5012145);
            // Each round must reach exactly that round's tension.
            Assert.True(Until(() => User.Instance.Tension.Value == tension, 120));
            Tap(QuestPlayer.LocalPlayer);                                                 // a second tap lets go
        }
        Assert.True(ui.Find("FeverTimeText").gameObject.activeSelf);
        // At full tension, the manager reports being on the same tile with full tension, and the
        // fever screen shows.
        Assert.True(QuestManager.Instance.SameTileWithTensionMax.Value);
        Assert.True(ui.Find("FeverTimeScreen").gameObject.activeSelf);
        var friend = Friend(spawn: true);
        EngineLoop.Run(5);
        // A log line of the timeline must announce the friend's join.
        Assert.Contains(Find<Timeline>().Logs, l => l.transform.Find("Container/Message/Label").GetComponent<UILabel>().text.Contains("ともだちが参加しました"));
        // The contribution count event sets the friend's count to 1.
        friend.RaiseEvent(CustomEventCode.SetContributionCount, new Hashtable { { "user_id", 8 }, { "count", 1 } });   // the friend hands in the coconut
        EngineLoop.Run(2);
        // With the friend the only contributor, the list's text starts with the friend's name and
        // 100%.
        Assert.StartsWith("ともだち 100%", Find<ContributionRateList>().Text);
    }

    [Fact]
    public void Q21_An_effect_fired_on_a_tile_shows_for_everyone_on_that_tile_only()
    {
        Fresh();
        EnterQuest();
        var friend = Friend();
        var tile = QuestPlayer.LocalPlayer.CurrentTile;
        // The effect is fired at (1, 0, 1) on the current tile.
        EffectManager.Instance.Fire("FX/stamina_up", new Vector3(1, 0, 1), Quaternion.identity, tile);
        EngineLoop.Run(3);
        // Exactly one instance of the effect is created locally at that position.
        Assert.Single(UnityEngine.Object.FindObjectsOfType<Transform>(), t => t.name == "stamina_up(Clone)" && t.position == new Vector3(1, 0, 1));
        // The event sent to the friend names the tile, so others can tell whether it concerns
        // them.
        var sent = friend.Received.Single(e => e.code == CustomEventCode.EffectManagerInstantiate).Hash;
        Assert.Equal(tile.X, (int)sent["tileX"]);
        // The friend fires the same effect at the origin twice, tagged with this tile and with the
        // next tile in x.
        foreach (var x in new[] { tile.X, tile.X + 1 })                 // the friend's effects: on this tile, then on the next one
            friend.RaiseEvent(CustomEventCode.EffectManagerInstantiate, new Hashtable { { "prefabPath", "FX/tension_hi" }, { "position", Vector3.zero },
                { "rotation", Quaternion.identity }, { "tileX", x }, { "tileY", tile.Y } });
        EngineLoop.Run(3);
        // Only one instance appears at the origin, the one tagged with this tile.
        Assert.Single(UnityEngine.Object.FindObjectsOfType<Transform>(), t => t.name == "tension_hi(Clone)" && t.position == Vector3.zero);
    }

    /// <summary>
    /// Text reads a popup's Label child, the message of a TextPopup.
    /// </summary>
    static string Text(Component popup) => popup.transform.Find("Label").GetComponent<UILabel>().text;

    [Fact]
    public void Q6_Out_of_stamina_the_player_goes_down_then_continues_for_diamonds()
    {
        var state = new GameServer.State(new GameServer.Server().Master);
        // Forty free diamonds are added to the default user before Fresh.
        state.Me.diamond_free += 40;                                                        // a player who has 70
        var server = Fresh(state);
        EnterQuest();
        var me = QuestPlayer.LocalPlayer;
        WalkUntil(() => User.Instance.Stamina.Value == 0);                                  // walked out of stamina
        // At zero stamina the player plays 101034_Orz.
        Assert.True(Until(() => me.Animation.PlayingName == "101034_Orz", 60));             // sinks to the ground
        // The billboard's countdown reads "9" at this point.
        Assert.Equal("9", me.PlayerBillboard.transform.Find("Container/RemainingTime").GetComponent<UILabel>().text);
        // Within 400 frames the countdown ends and the player is down.
        Assert.True(Until(() => me.IsDead.Value, 400));                                     // ten seconds later: down
        var ask = Shown<TextPopup>();
        Assert.Contains("ダイヤ50個でスタミナが全回復します", Text(ask));
        UICamera.SimulateClick(ask.popup.positiveButton.gameObject);
        // Confirming the offer refills stamina to 500.
        Assert.True(Until(() => User.Instance.Stamina.Value == 500, 120));
        // Fifty diamonds are spent, leaving 20 of the 70.
        Assert.Equal(20, User.Instance.Diamond.Value);
        // The game server's total diamonds drop to 20 as well.
        Assert.Equal(20, server.State.Me.diamond_total);                                     // spent on the game server
        Assert.True(Until(() => !me.IsDead.Value && me.Animation.PlayingName == CharacterAnimation.Stand, 200));   // up again
        // A second fall brings the same offer again.
        WalkUntil(() => User.Instance.Stamina.Value == 0);                                  // down a second time: asked again
        Assert.True(Until(() => me.IsDead.Value, 400));
        Assert.Contains("ダイヤ50個でスタミナが全回復します", Text(Shown<TextPopup>()));
    }

    // The friend's client answers a request its player gets from ours (NetworkObject's request/response events).
    static void Answer(RemotePlayer friend, string method, params object[] responses)
    {
        // asked counts the matching requests, so the first takes responses[0], the second
        // responses[1], and so on.
        int asked = 0;
        friend.OnEvent += (code, content, sender) =>
        {
            var h = content as Hashtable;
            // Events of other codes, and requests for other methods, are left alone.
            if (code != CustomEventCode.NetworkObjectRequest || (string)h["method"] != method) return;
            // The response echoes owner_id, view_id and request_id so the requester can match it,
            // and goes only to the actor who sent the request.
            friend.RaiseEvent(CustomEventCode.NetworkObjectResponse, new Hashtable { { "owner_id", h["owner_id"] }, { "view_id", h["view_id"] },
                { "request_id", h["request_id"] }, { "response", responses[asked++] } }, new RaiseEventOptions { TargetActors = new[] { sender } });
        };
    }

    [Fact]
    public void Q10_A_handshake_the_friend_accepts_is_played_by_both_and_raises_tension()
    {
        Fresh();
        EnterQuest();
        var friend = Friend(spawn: true);
        // The first handshake request is refused and the second accepted.
        Answer(friend, "ReceiveJointEmotionRequest", false, true);                    // refused once, then accepted
        var me = QuestPlayer.LocalPlayer;
        // The other player in Players is the friend's spawned player.
        var other = QuestPlayer.Players.Values.Single(p => p != me);
        int tension = User.Instance.Tension.Value;
        // Two rounds of target, emotion entry and handshake; the second round breaks out right
        // after the click, and the first must show the refusal.
        for (int i = 0; i < 2; i++) {
            Tap(other);
            EngineLoop.Run(30);
            Click(Entry("エモーション"));
            EngineLoop.Run(30);
            Click(Icons().Single(icon => icon.Model.Emotion == Emotion.JointHandshake));
            if (i > 0) break;
            // Assert.False over Until requires the handshake not to play during the whole 120
            // frames.
            Assert.False(Until(() => me.Animation.PlayingName == CharacterAnimation.JointHandshake, 120));
            Tap(other);                                                                 // the friend untargeted: the menu closes
        }
        Assert.True(Until(() => me.Animation.PlayingName == CharacterAnimation.JointHandshake, 120));
        Assert.Equal(CharacterAnimation.JointHandshake, other.Animation.PlayingName);       // the friend's player shakes too
        // An accepted handshake raises the local tension.
        Assert.True(Until(() => User.Instance.Tension.Value > tension, 120));
    }

    [Fact]
    public void Q12_Feeding_a_friend_from_the_warehouse_gives_the_friend_stamina()
    {
        var server = Fresh();
        EnterQuest();
        var friend = Friend(spawn: true);
        var me = QuestPlayer.LocalPlayer;
        var other = QuestPlayer.Players.Values.Single(p => p != me);
        var tile = me.CurrentTile;
        // First the friend reports full tension and is refused; then tension 500, where feeding
        // goes through.
        foreach (var tension in new[] { Constants.TensionMax, 500 })              // the friend's client tells it is tired, first in its fever
        {
            // The friend's client sends its player's view data: position, rotations, tile, motion,
            // a flag, then tension and stamina 300.
            friend.SendSerializeView(other.GetComponent<PhotonView>(), other.Position, Quaternion.identity, 0, Quaternion.identity, tile.X, tile.Y, "Stand", false, tension, 300);
            EngineLoop.Run(2);
            // The local copy of the friend's player takes stamina 300 from that data.
            Assert.Equal(300, other.Stamina.Value);
            Tap(other);
            EngineLoop.Run(30);
            Click(Entry("つかう"));
            EngineLoop.Run(30);
            Click(Entry("倉庫", "つかう"));
            EngineLoop.Run(30);
            Click(Icon(5012145));
            // At tension 500 the loop ends after the click and the wait below checks the feeding.
            if (tension != Constants.TensionMax) break;
            Assert.True(Until(() => Notice == "フィーバー中だから使えないよ！", 300));  // refused, and nothing given or taken
            Assert.DoesNotContain(friend.Received, e => e.code == CustomEventCode.UseItemForFriend);
            // The refused feeding leaves both warehouse potatoes.
            Assert.Equal(2, GlobalObject.Instance.UserWarehouse.GetItemAmount(5012145));
            Tap(other);                                                           // let go
        }
        Assert.True(Until(() => friend.Received.Any(e => e.code == CustomEventCode.UseItemForFriend), 300));
        var used = friend.Received.First(e => e.code == CustomEventCode.UseItemForFriend).Hash;
        // to_user_id is converted because the stored number type may differ from int; it must be
        // the friend's 8.
        Assert.Equal(8, Convert.ToInt32(used["to_user_id"]));
        // The potato gives the friend 100 stamina.
        Assert.Equal(100, (int)used["stamina_add"]);
        Assert.Equal(1, GlobalObject.Instance.UserWarehouse.GetItemAmount(5012145));
        Assert.Equal(1, server.State.Amount(5012145));                              // taken from the camp's warehouse
    }

    [Fact]
    public void Q14_A_present_goes_to_the_friend_and_one_from_the_friend_is_taken_from_the_box()
    {
        Fresh();
        EnterQuest();
        var me = QuestPlayer.LocalPlayer;
        PickUp(1030299);                                                       // something found in this quest to give
        var friend = Friend(spawn: true);
        // Tapping the friend's player targets it and opens its menu.
        Tap(QuestPlayer.Players.Values.Single(p => p != me));
        EngineLoop.Run(30);
        Click(Entry("プレゼント"));
        EngineLoop.Run(30);
        Click(Icon(1030299));
        Assert.True(Until(() => Notice == "アイテムをプレゼントしました", 120));
        // The one branch the player had is gone from the rucksack after the present.
        Assert.Equal(0, GlobalObject.Instance.UserRucksack.GetItemAmount(1030299));
        Assert.Equal(8, Convert.ToInt32(friend.Received.First(e => e.code == CustomEventCode.SendPresent).Hash["to_user_id"]));

        // The friend's present to the local user is raised to the whole room.
        friend.RaiseEvent(CustomEventCode.SendPresent, new Hashtable { { "to_user_id", User.Instance.user_info.user_id }, { "item_id", 1050195 }, { "amount", 1 } },
            new RaiseEventOptions { Receivers = ExitGames.Client.Photon.Lite.ReceiverGroup.All });
        PresentBoxItem gift = null;
        // gift is assigned inside the predicate once a present box item is active.
        Assert.True(Until(() => (gift = Find<PresentBoxItem>()) != null && gift.gameObject.activeSelf, 60));
        UICamera.SimulateClick(gift.transform.Find("Button").gameObject);
        Assert.True(Until(() => GlobalObject.Instance.UserRucksack.GetItemAmount(1050195) == 1, 120));
        // Taking the present empties the present manager's list.
        Assert.True(Until(() => QuestManager.Instance.PresentManager.Presents.Count == 0, 30));
    }

    [Fact]
    public void Q7_After_the_connection_drops_reconnect_joins_the_same_room_again()
    {
        var server = Fresh();
        EnterQuest();
        Friend(spawn: true);
        var room = PhotonNetwork.room.name;
        // The panel is reached with transform.Find from the UI root, because GameObject.Find does
        // not find inactive objects and the panel starts hidden.
        var panel = GameObject.Find("UI Root/Camera").transform.Find("QuestDisconnected").gameObject;
        Assert.False(panel.activeSelf);
        // The room server drops the connection, which must bring up the disconnected panel and
        // leave the client without a room.
        RoomServer.DropConnection();
        Assert.True(Until(() => panel.activeSelf, 60));
        Assert.Null(PhotonNetwork.room);
        UICamera.SimulateClick(panel.transform.Find("Reconnect").gameObject);
        // Reconnecting may take up to 600 frames; the panel hides when it is done.
        Assert.True(Until(() => !panel.activeSelf, 600));
        // The client must be back in the room it had before the drop.
        Assert.Equal(room, PhotonNetwork.room.name);
        Assert.True(Until(() => QuestPlayer.LocalPlayer != null, 60));                  // the player is back in the room
        Assert.True(Until(() => QuestPlayer.Players.Count == 2, 60));                   // and sees the friend's again
        // The reconnection asks the game server at Quest/isClear.
        Assert.Contains(server.Received, r => r.Path == "Quest/isClear");
    }

    /// <summary>
    /// Scene is Unity's name of the loaded level; tests poll it to follow scene changes.
    /// </summary>
    static string Scene => Application.loadedLevelName;

    [Fact]
    public void Q3_The_start_gate_asks_then_takes_the_found_items_home_to_the_camp()
    {
        var server = Fresh();
        var quest = EnterQuest();
        // The server's amount of the item before the quest, so taking one home can be checked.
        int had = server.State.Amount(1030299);
        var me = QuestPlayer.LocalPlayer;
        PickUp(1030299);                                                       // a branch found on the way

        // Exactly one tile has goal_flag 1, and exactly one of its gateways is in the Goal state.
        var goalTile = quest.MapManager.Tiles.Single(t => t.goal_flag == 1);   // the gates off the map: goal there, start here
        Assert.Equal(QuestMapTile.GatewayState.Goal, goalTile.GatewayStates.Values.Single(g => g.Value == QuestMapTile.GatewayState.Goal).Value);
        var start = quest.MapManager.GetQuestMap(me.CurrentTile).Gateways[1];
        // On the start tile, gateway 1 is the start gate.
        Assert.Equal(QuestMapTile.GatewayState.Start, me.CurrentTile.GatewayStates[1].Value);
        start.SendMessage("OnTriggerEnter", me.GetComponent<Collider>());       // out through the start gate
        var ask = Shown<TextPopup>();
        // The start gate asks before taking the items home.
        Assert.Equal("アイテムをキャンプへ持ち帰りますか？", Text(ask));
        UICamera.SimulateClick(ask.popup.positiveButton.gameObject);
        Assert.True(Until(() => Scene == "QuestResult", 300));
        // The result holds the one 1030299 found.
        Assert.Contains(GlobalObject.Instance.ClearedQuestData.get_item_list, p => p.item_id == 1030299 && p.amount == 1);
        Assert.Null(GlobalObject.Instance.ClearedQuestData.user_list);         // going home is no clear
        Assert.True(Until(() => Scene == "Base", 300));                         // then the camp, which has it
        // After the result scene, the camp's server holds one more.
        Assert.Equal(had + 1, server.State.Amount(1030299));
        Assert.True(Until(() => GlobalObject.Instance.UserWarehouse.GetItemAmount(1030299) == had + 1, 300));
        EngineLoop.Run(300);                                                     // the camp settles in
    }

    [Fact]
    public void T9_Stage_clear_movie_plays_with_the_party_then_a_tap_returns_to_camp()
    {
        Fresh();
        // Mission 29 needs the felled tree's coconut, so chopping and picking up the drop clears
        // it.
        EnterQuest(29);                                                         // the forest, first time: the felled tree's coconut handed in
        PickUp(1030299);
        Chop(Find<Island.Quest.Tree>());
        PickDrop();
        Assert.True(Until(() => Scene == "QuestResult", 900));
        var ranking = Find<Island.UI.QuestResult.RankingResultBlock>();
        Assert.True(Until(() => ranking.IsShow && ranking.gameObject.activeSelf, 900));
        // The guide's Overlay is read once; it may stay hidden if the guide does not show.
        var overlay = GameObject.Find("UI Root/Camera").transform.Find("GuideScenario/Overlay").gameObject;
        UICamera.SimulateClick(ranking.transform.Find("Frame/Button").gameObject);
        // The bird's guide while unread (a page a tap), then the movie instead of the camp.
        Assert.True(Until(() => { if (overlay != null && overlay.activeInHierarchy) UICamera.SimulateClick(overlay); return Scene == "ClearMovie"; }, 300));
        // Whatever the movie put in Pool's temporary caches is cleared in the finally block,
        // whether or not the asserts pass.
        try
        {
            // tapcol is the collider that takes the taps on the movie's text.
            var tap = GameObject.Find("UI Root/Camera/ClearMovieText/Frame/tapcol");
            Assert.True(Until(() => GameObject.Find("MovieSetClearForest(Clone)/SmokeEffect") != null, 600));   // the movie plays
            Assert.NotNull(GameObject.Find("sands_1100_1(Clone)"));
            // The party of one stands in the first of the five places.
            var places = Enumerable.Range(1, 5).Select(i => GameObject.Find("MovieSetClearForest(Clone)/Locater/Character0" + i).GetComponentsInChildren<Character>().Length).ToArray();
            Assert.Equal(new[] { 1, 0, 0, 0, 0 }, places);

            // A tap before the closing text shows does nothing.
            UICamera.SimulateClick(tap);
            EngineLoop.Run(5);
            Assert.Equal("ClearMovie", Scene);
            // Once the closing Label exists, a tap ends the movie and returns to the camp.
            Assert.True(Until(() => GameObject.Find("UI Root/Camera/ClearMovieText/Frame/Label") != null, 300));
            UICamera.SimulateClick(tap);
            Assert.True(Until(() => Scene == "Base", 60));
        }
        finally
        {
            Pool.ClearTempCacheAll();
        }
    }

    [Fact]
    public void Q4_When_the_room_has_the_dream_s_items_the_quest_clears_into_the_result()
    {
        var server = Fresh();
        var quest = EnterQuest();
        // Coins before the clear, so the reward of 100 can be checked on the server and the
        // client.
        int coin = server.State.Me.coin;
        var friend = Friend(spawn: true);
        friend.RaiseEvent(CustomEventCode.SetContributionCount, new Hashtable { { "user_id", 8 }, { "count", 1 } });   // the friend hands in the coconut
        // The friend's contribution completes the dream's items, and the quest must clear within
        // 60 frames.
        Assert.True(Until(() => quest.Cleared, 60));
        Assert.True(GameObject.Find("UI Root/Camera/MissionCompleteMulti").activeSelf);
        // Retire is found with transform.Find since it is inactive, and must stay hidden after the
        // clear.
        Assert.False(GameObject.Find("UI Root/Camera").transform.Find("Retire").gameObject.activeSelf);
        Assert.True(Until(() => Scene == "QuestResult", 900));
        var result = GlobalObject.Instance.ClearedQuestData;
        Assert.Equal(1, result.mission_clear_data.mission_clear_after);
        // The result's user list, sorted by name, holds the friend and the local user.
        Assert.Equal(new[] { "ともだち", User.Instance.user_info.name }.OrderBy(n => n), result.user_list.Select(u => u.user_info.name).OrderBy(n => n));
        // The friend is credited with one cleared item.
        Assert.Equal(1, result.user_list.Single(u => u.user_id == 8).clear_item_cnt);
        Assert.Equal(11, GlobalObject.Instance.ClearedQuestMissionId);
        var ranking = Find<Island.UI.QuestResult.RankingResultBlock>();               // the ranking: the friend who brought it first
        Assert.True(Until(() => ranking.IsShow && ranking.gameObject.activeSelf, 900));    // on screen once the avatars are drawn
        // The ranking's first plate shows the friend with a count of "1", and the third plate
        // stays hidden with two players.
        Assert.Equal("ともだち", ranking.transform.Find("Frame/Player0/Plate/PlayerName").GetComponent<UILabel>().text);
        Assert.Equal("1", ranking.transform.Find("Frame/Player0/Plate/Sprite/Item/Label").GetComponent<UILabel>().text);
        Assert.False(ranking.transform.Find("Frame/Player2").gameObject.activeSelf);
        // An empty fGuideScenario makes the guide show after the ranking.
        GameManager.fGuideScenario = "";                                        // the guide is unread
        UICamera.SimulateClick(ranking.transform.Find("Frame/Button").gameObject);
        // then the bird's guide, a page a tap
        var guide = GameObject.Find("UI Root/Camera").transform.Find("GuideScenario").GetComponent<Island.UI.QuestResult.GuideScenarioManager>();
        var line = guide.m_textPlane.GetComponent<UILabel>();
        // The guide must be showing its first line before the overlay is tapped.
        Assert.True(Until(() => guide.IsShow && line.text == "よくがんばったね！", 300));
        UICamera.SimulateClick(guide.transform.Find("Overlay").gameObject);
        Assert.True(Until(() => line.text == "ごほうびに特大ヤシの実をあげる！", 300));
        // The second page shows one reward item.
        Assert.Equal(1, guide.m_viewItem.m_itemCount);                          // with the reward's picture
        Assert.NotEqual("Base", Scene);
        UICamera.SimulateClick(guide.transform.Find("Overlay").gameObject);
        Assert.True(Until(() => Scene == "Base", 300));
        // After the guide has been read, fGuideScenario holds "1,", so it is not shown again.
        Assert.Equal("1,", GameManager.fGuideScenario);                         // read: not shown again
        Assert.Equal(coin + 100, server.State.Me.coin);                          // the clear is the game server's too
        // The client's mission 11 is marked cleared and its coins match the server's.
        Assert.True(Until(() => GlobalObject.Instance.UserMissions.Single(m => m.mission_id == 11).Cleared && User.Instance.Coin.Value == coin + 100, 300));
        EngineLoop.Run(300);                                                     // the camp settles in
    }

    /// <summary>
    /// Tile builds a QuestMapTile from a hash shaped like the server's: rotation 0, no field items,
    /// and the given objects as its gather list.
    /// </summary>
    static QuestMapTile Tile(int x, int y, string code, int start = 0, int goal = 0, params object[] objects) => new QuestMapTile(new Hashtable
    {
        { "x", x }, { "y", y }, { "tile_code", code }, { "start_flag", start }, { "goal_flag", goal }, { "rotation", 0 },
        { "drop_item_list", new object[0] }, { "gather_object_list", objects },
    });

    /// <summary>
    /// Guard builds a hunting gather object with obj_id 9 as a long, max hp 10, the given hp and
    /// the gateway it guards.
    /// </summary>
    static Hashtable Guard(int gateway, int hp) => new Hashtable
    {
        { "obj_id", 9L }, { "place", 1 }, { "x", 1 }, { "y", 1 }, { "rank", 1 }, { "max_hp", 10 }, { "hp", hp }, { "combo", 0 },
        { "animal_id", 100301 }, { "guard_gateway", gateway }, { "gather_type", (int)GatherType.Hunting },
    };

    [Fact]
    public void Tile_rules_gateways_from_the_code_or_the_neighbours_gates_off_the_map_and_guards()
    {
        // World.Reset alone is enough here: these tests drive QuestMapTile directly, without the
        // server or scenes.
        World.Reset();
        var start = Tile(1, 1, "forest_01", start: 1, objects: Guard(3, 10));
        var east = Tile(2, 1, "cave_0101_0");
        var north = Tile(1, 2, "forest_02", goal: 1);
        var tiles = new System.Collections.Generic.List<QuestMapTile> { start, east, north };
        // Every tile is initialized before any is linked, so linking sees each neighbour's
        // gateways already set up.
        foreach (var t in tiles) t.Initialize(tiles);
        foreach (var t in tiles) t.LinkOtherTiles(tiles);

        // MapType of the start tile has 1 for its two neighbours and for the start gate on a free
        // side.
        Assert.Equal(new[] { 1, 1, 1, 0 }, start.MapType);          // neighbours east and north, the start gate on a free side
        Assert.Equal(new[] { 0, 1, 0, 1 }, east.MapType);           // as its code says
        Assert.Equal("Prefabs/Quest/Maps/cave/cave_0101_0", east.MapPath);
        Assert.Equal(QuestMapTile.GatewayState.Start, start.GatewayStates[1].Value);
        // The east tile's gateway 2 has no tile beyond it, so it is Locked.
        Assert.Equal(QuestMapTile.GatewayState.Locked, east.GatewayStates[2].Value);   // leads nowhere
        // Of the north tile's gateways, only one is not Unactivated, and it is the goal.
        Assert.Equal(QuestMapTile.GatewayState.Goal, north.GatewayStates.Values.Single(g => g.Value != QuestMapTile.GatewayState.Unactivated).Value);

        Assert.Equal(QuestMapTile.GatewayState.Locked, start.GatewayStates[3].Value);  // guarded by a living animal
        // Activating the guarded gate leaves it Locked while its guard's hp is above zero.
        start.ActivateGate(3, false);
        Assert.Equal(QuestMapTile.GatewayState.Locked, start.GatewayStates[3].Value);
        // Setting the guard's hp to 0 unlocks the gate to Unactivated without another call.
        start.gather_object_list[0].hp.Value = 0;
        Assert.Equal(QuestMapTile.GatewayState.Unactivated, start.GatewayStates[3].Value);

        start.ActivateGate(2, false);                                 // opening a gate opens the facing one next door
        Assert.Equal(QuestMapTile.GatewayState.Activated, east.GatewayStates[4].Value);
        // Activating the start gate leaves it in its Start state.
        start.ActivateGate(1, false);
        Assert.Equal(QuestMapTile.GatewayState.Start, start.GatewayStates[1].Value); // the start gate stays what it is
    }

    [Fact]
    public void Tile_rules_a_field_item_picked_up_goes_and_the_server_s_repop_comes_back_elsewhere()
    {
        World.Reset();
        var tile = Tile(1, 1, "forest_01");
        tile.drop_item_list.Add(new QuestItemModel { item_id = 1030299, amount = 1, area_index = 0, x = 2, y = 2 });
        tile.drop_item_list.Add(new QuestItemModel { item_id = 1050195, amount = 1, area_index = 1, x = 3, y = 3 });
        // Picking up the item of area 0 removes that entry, leaving area 1.
        tile.PickUpItem(new QuestItemModel { item_id = 1030299, amount = 1, area_index = 0 });
        Assert.Equal(new[] { 1 }, tile.drop_item_list.Select(i => i.area_index));
        // The repop fills area 0 with item 1030577, taking item_x 1.5 as its x.
        tile.RepopItem(new QuestRepopItemModel(new Hashtable { { "x", 1 }, { "y", 1 }, { "item_id", 1030577 }, { "amount", 2 }, { "area_index", 0 }, { "item_x", 1.5 }, { "item_y", 0.5 } }));
        Assert.Equal(1030577, tile.drop_item_list.Single(i => i.area_index == 0).item_id);
        Assert.Equal(1.5, tile.drop_item_list.Single(i => i.area_index == 0).x);
    }

    // Walks out through a gateway of the current tile (the physics stand-in has no triggers: the host reports the entry).
    static void Through(QuestManager quest, int gateway)
    {
        var me = QuestPlayer.LocalPlayer;
        var from = me.CurrentTile;
        // The gateway is sent OnTriggerEnter with the player's collider, the same entry a trigger
        // would report.
        quest.MapManager.GetQuestMap(from).Gateways[gateway].SendMessage("OnTriggerEnter", me.GetComponent<Collider>());
        // Two frames for the exit to start; callers then wait for the new tile.
        EngineLoop.Run(2);
    }

    [Fact]
    public void Goal_gate_rules_the_goal_asks_first_and_a_gather_mission_does_not_clear_at_the_gate()
    {
        Fresh();
        var quest = EnterQuest();
        var me = QuestPlayer.LocalPlayer;
        Through(quest, 2);
        Assert.True(Until(() => me.CurrentTile.x == 2 && me.CurrentTile.y == 1, 300));
        EngineLoop.Run(30);
        Through(quest, 3);
        Assert.True(Until(() => me.CurrentTile.goal_flag == 1, 300));
        EngineLoop.Run(30);
        // The gateway is picked by its Goal state rather than by number, since the goal tile's
        // layout decides it.
        Through(quest, me.CurrentTile.GatewayStates.Single(g => g.Value.Value == QuestMapTile.GatewayState.Goal).Key);
        var ask = Shown<TextPopup>();
        Assert.Contains("ゲートをくぐると夢を達成できます", Text(ask));
        UICamera.SimulateClick(ask.popup.positiveButton.gameObject);
        // Sixty frames after confirming leave time for a clear that must not come.
        EngineLoop.Run(60);
        Assert.False(quest.Cleared);                                  // the coconut is still missing
        // The player stays in the Quest scene.
        Assert.Equal("Quest", Scene);
    }

    [Fact]
    public void Retire_rules_the_retire_button_asks_then_leaves_the_room_for_the_camp_without_the_items()
    {
        Fresh();
        EnterQuest();
        // The Retire button is clicked where it sits under the UI root.
        UICamera.SimulateClick(GameObject.Find("UI Root/Camera/Retire"));
        var ask = Shown<TextPopup>();
        Assert.Equal("獲得したアイテムは持ち帰れません\nリタイアしますか？", Text(ask));        // no waiting for help when asked on purpose
        UICamera.SimulateClick(ask.popup.positiveButton.gameObject);
        // The failure screen must show within 30 frames of confirming.
        Assert.True(Until(() => GameObject.Find("UI Root/Camera/MissionFailure") != null && GameObject.Find("UI Root/Camera/MissionFailure").activeSelf, 30));
        Assert.True(Until(() => Scene == "Base", 300));
        EngineLoop.Run(300);                                                     // the camp settles in
        // The client leaves the Photon room and keeps no reconnection record.
        Assert.Null(PhotonNetwork.room);
        Assert.Null(ReConnectionInfo.Get());
    }

    [Fact]
    public void Q17_A_deer_flees_and_the_boar_of_the_goal_tile_wanders_is_synced_attacks_a_player_it_sees_and_is_speared()
    {
        Fresh();
        var quest = EnterQuest();
        var friend = Friend();
        var me = QuestPlayer.LocalPlayer;
        Through(quest, 2);                                                      // the next tile, where a spear lies
        Assert.True(Until(() => me.CurrentTile.x == 2 && me.CurrentTile.y == 1, 300));
        EngineLoop.Run(30);
        // 1030601 is picked up on the second tile to be used on the boar.
        PickUp(1030601);
        // Exactly one enemy with animal_id 100801 on this tile.
        var deer = UnityEngine.Object.FindObjectsOfType<Island.Quest.Enemy>().Single(e => e.Model.animal_id == 100801);
        // Two units in front of the deer's mesh, close enough to scare it.
        me.MoveToImmediate(deer.Position + deer.MeshTransform.forward * 2f);   // the deer of this tile hears the player near and runs
        // The deer must speed up to 4 and get more than 4 units away.
        Assert.True(Until(() => deer.Speed == 4f && (deer.Position - me.Position).magnitude > 4f, 300));
        Through(quest, 3);                                                      // then the boar's
        Assert.True(Until(() => me.CurrentTile.goal_flag == 1, 300));
        Island.Quest.Enemy boar = null;
        // boar is assigned inside the predicate once an enemy exists on the goal tile.
        Assert.True(Until(() => (boar = Find<Island.Quest.Enemy>()) != null, 60));
        var from = boar.Position;
        // It must move more than half a unit from where it was found.
        Assert.True(Until(() => (boar.Position - from).magnitude > 0.5f, 900)); // it wanders
        // Events of code 4 for the boar's viewID reach the friend, carrying its moves.
        Assert.Contains(friend.Received, e => e.code == 4 && (int)e.Hash["view_id"] == boar.GetComponent<PhotonView>().viewID);   // the leader's moves go out
        Tap(boar);                                                              // targeted, the rucksack's spear at hand
        Assert.True(boar.IsTarget);
        EngineLoop.Run(30);
        // The first icon opens the rucksack.
        Click(Icons()[0]);
        EngineLoop.Run(30);
        // Stamina before the boar's attack.
        int stamina = User.Instance.Stamina.Value;
        // Two units in front of the boar's mesh, where it sees the player.
        me.MoveToImmediate(boar.Position + boar.MeshTransform.forward * 2f);
        Assert.True(Until(() => User.Instance.Stamina.Value < stamina, 900));  // it notices, comes and hits
        // Five units straight away from the boar.
        me.MoveToImmediate(me.Position + (me.Position - boar.Position).normalized * 5f);   // steps back out of its reach
        Assert.True(Until(() => me.Animation.PlayingName == CharacterAnimation.Stand, 300));
        // The rucksack's item is used on the targeted boar.
        Click(Icon(1030601));
        // Its hp must reach zero within 300 frames.
        Assert.True(Until(() => boar.Model.hp.Value == 0, 300));               // speared
    }
}
