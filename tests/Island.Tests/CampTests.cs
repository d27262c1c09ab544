/*
 * Drives the camp scene end to end with simulated taps, drags, pinches and key presses, then
 * checks the client's state (Grid, GlobalObject, User) against both the requests the test server
 * recorded and that server's own State. Each scene test starts with EnterCamp, which clears the
 * previous scene's objects, resets the world, builds a server (from a prepared State when one is
 * passed) and waits until the Base scene reports full load progress. The static helpers (Tap,
 * LongTap, Menu, OpenBuildDetail, DropOn, DragRecipe, Eat) wrap the input sequences and wait with
 * Until for each precondition before pressing. Engine time moves only through EngineLoop.Step, Run
 * and RunUntil, so every wait and timer is counted in frames. B25 and the first half of Camp_rules
 * build their objects directly and need no scene.
 */
using System;
using System.Linq;
using Island;
using Island.Base;
using Island.Model;
using Island.UI;
using UniRx;
using UnityEngine;
using Xunit;

namespace Island.Tests {
/// <summary>
/// Holds no instance state: every helper is static and reaches the scene through FindObjectOfType
/// or fixed hierarchy paths under "UI Root/Camera", so renaming or moving one of those UI objects
/// breaks the lookups here.
/// </summary>
public class CampTests
{
    /// <summary>
    /// Every caller wraps the result in Assert.True, so a condition still false when the frame
    /// limit runs out fails the test. The 900-frame default covers scene loads; quick UI steps pass
    /// 10 to 300, and timers that need engine time to pass use far larger limits (2000, 9100,
    /// 19000).
    /// </summary>
    static bool Until(Func<bool> cond, int frames = 900) => EngineLoop.RunUntil(cond, frames);
    /// <summary>
    /// Returns null while no object of the type exists, which is what the waiting lambdas below
    /// compare against.
    /// </summary>
    static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();

    /// <summary>A returning player (the server's default state) launches the game and taps the title: in the camp, loaded.</summary>
    static (GameServer.Server server, BaseEntryPoint entry) EnterCamp(GameServer.State state = null)
    {
        // What an earlier test left ends as a scene does, so that it stops listening (OnDestroy).
        foreach (var go in UnityEngine.Object.FindObjectsOfType<GameObject>()) UnityEngine.Object.DestroyImmediate(go);
        // World.Reset runs before World.Server so the server is created, and the client cache
        // cleared, on a fresh world; a null state lets the server use its default state.
        World.Reset();
        var server = World.Server(state);
        Pool.ClearTempCacheAll();
        // A returning player has heard every guide explanation.
        foreach (Island.Tutorial.Setsumei s in Enum.GetValues(typeof(Island.Tutorial.Setsumei))) Island.Tutorial.Kinou.DoneDone(s);
        // The argument is the scene the title should lead to; the next wait only checks that a
        // BaseEntryPoint exists, not the scene name.
        World.ThroughTitle("Base");
        // The entry point is looked up again after the wait because the lambda result is only a
        // bool.
        Assert.True(Until(() => Find<BaseEntryPoint>() != null));
        var entry = Find<BaseEntryPoint>();
        float progress = 0;
        // LoadProgress emits tuples whose Item1 is the fraction loaded; the closure keeps the
        // latest value in a local so the next wait can poll it each frame.
        entry.LoadProgress.Subscribe(p => progress = p.Item1);
        // The failure message carries the last progress and the loaded scene name, which shows
        // whether the load stalled or a different scene came up.
        Assert.True(Until(() => progress >= 1f), "progress " + progress + " scene " + Application.loadedLevelName);
        return (server, entry);
    }

    [Fact]
    public void B1_Enter_the_camp_loads_grid_models_player_and_NPCs()
    {
        // The default state is used: one home, farm, stove, two obstacles, a trash object and the
        // NPCs checked below.
        var (server, entry) = EnterCamp();
        // The camp contents come from the Camp/index request, so at least one such request must
        // have been recorded by the time loading reaches 1.
        Assert.Contains(server.Received, r => r.Path == "Camp/index");

        var grid = Find<Grid>();
        // Ids are sorted because Contents is a dictionary whose enumeration order is not part of
        // the check.
        var ids = grid.Contents.Values.Select(c => c.Model.obj_id).OrderBy(i => i).ToArray();
        // Six contents in the default camp; B2 compares this with the four in the friend's camp.
        Assert.Equal(new[] { 1010001, 3040001, 3050001, 4010001, 4010005, 8010001 }, ids);
        // Single throws if the home appears twice, so this also checks that no content is
        // duplicated on load.
        var home = grid.Contents.Values.Single(c => c.Model.obj_id == 1010001);
        Assert.IsType<GridContentHome>(home);
        // X is compared with the server's 1-based value as it stands, and the next line uses that
        // same X as both indices into Cells.
        Assert.Equal(29, home.X);                       // server cells are 1-based
        // Same checks object identity: the cell must hold the very content object found in
        // Contents, not a copy.
        Assert.Same(home, grid.Cells[29][29].Content);
        Assert.IsType<GridContentTrash>(grid.Contents.Values.Single(c => c.Model.obj_id == 8010001));

        // The default warehouse holds 10 of item 1030299; B15 takes 3 of them away (10 to 7) and
        // B9 starts from a reduced amount.
        Assert.Equal(10, GlobalObject.Instance.UserWarehouse.GetItemAmount(1030299));
        // The one trash entry matches the single GridContentTrash above; B13 clears both.
        Assert.Single(GlobalObject.Instance.UserTrash);
        Assert.NotNull(Find<CampPlayer>());
        Assert.NotNull(Find<CampDeliveryNPC>());
        Assert.NotNull(Find<CampBaitenDeliveryNPC>());

        // The hour is read from the WeatherManager rather than the system clock, so the expected
        // track follows whatever time the scene uses.
        var hour = Find<WeatherManager>().CurrentTime.Hour;
        // Daytime is hours 8 through 17 only, since both bounds are strict: hour 7 gives the night
        // track, 8 and 17 the daytime one, 18 the night one again.
        var bgm = 7 < hour && hour < 18 ? "Sounds/Base/BGM/bgm_camp_daytime" : "Sounds/Base/BGM/bgm_camp_night";
        Assert.Equal(bgm, SoundManager.Instance.currentBgm);
    }

    /// <summary>
    /// T must be both a MonoBehaviour (to be found) and an IFragment (for IsShow); the popups used
    /// with it satisfy both.
    /// </summary>
    static T Shown<T>() where T : MonoBehaviour, IFragment
    {
        T p = null;
        // The assignment inside the lambda keeps the found object, so it is returned without a
        // second lookup once it is both present and shown.
        Assert.True(Until(() => (p = Find<T>()) != null && p.IsShow));
        // Twenty extra frames pass before the caller clicks, so clicks land on a popup that has
        // been shown for a while rather than on its first frame.
        EngineLoop.Run(20);
        return p;
    }

    /// <summary>Opens the menu fan and taps one of its buttons.</summary>
    static void Menu(string button)
    {
        // The menu fan must be opened by its trigger first; its buttons are addressed by name
        // under Buttons, for example "Friend" or "WorldMap".
        UICamera.SimulateClick(GameObject.Find("UI Root/Camera/BaseUI/PinterestMenu/Trigger"));
        // Fifteen frames pass between opening the fan and clicking so the buttons are out before
        // the click.
        EngineLoop.Run(15);
        UICamera.SimulateClick(GameObject.Find("UI Root/Camera/BaseUI/PinterestMenu/Buttons/" + button + "/Button"));
    }

    /// <summary>Visits friend 2's camp from the menu's friend list, until it has loaded.</summary>
    static void VisitFriend()
    {
        // Used from the player's own camp only, since it goes through the BaseUI menu.
        Menu("Friend");
        // GameObject.Find returns only active objects, so the friend list, which may still be
        // inactive, is reached through transform.Find from the camera object instead.
        var list = GameObject.Find("UI Root/Camera").transform.Find("FriendListBlock/List");
        // The list must be both active and filled with the friend's entry; 120 frames allow for
        // the request that loads it.
        Assert.True(Until(() => list.gameObject.activeInHierarchy && list.Find("ともだちA") != null, 120));
        EngineLoop.Run(20);
        // The list shows exactly one label, the single followed friend; a second entry would fail
        // here before any click.
        Assert.Single(list.GetComponentsInChildren<UILabel>());                       // the one the player follows
        UICamera.SimulateClick(list.Find("ともだちA").gameObject);
        // The friend's camp is its own scene with its own entry point, so both the scene name and
        // the entry point are waited for.
        Assert.True(Until(() => Application.loadedLevelName == "FriendBase" && Find<Island.Base.Friend.FriendBaseEntryPoint>() != null));
        float progress = 0;
        // Same progress pattern as EnterCamp: the visit only counts as loaded once Item1 reaches
        // 1.
        Find<Island.Base.Friend.FriendBaseEntryPoint>().LoadProgress.Subscribe(p => progress = p.Item1);
        Assert.True(Until(() => progress >= 1f));
    }

    [Fact]
    public void B2_Visit_a_friends_camp_and_return()
    {
        var (server, _) = EnterCamp();
        VisitFriend();
        // Last picks the most recent visitCamp request, and its form carries the friend's user id
        // as the string "2".
        Assert.Equal("2", server.Received.Last(r => r.Path == "Friend/visitCamp").Form["target_user_id"]);
        var ids = Find<Grid>().Contents.Values.Select(c => c.Model.obj_id).OrderBy(i => i).ToArray();
        // The friend's camp holds four contents, one of them the joint workbench 3090001 that the
        // own camp does not have.
        Assert.Equal(new[] { 1010001, 3040001, 3090001, 8010001 }, ids);
        // from_user_id 1 is the player's own id, the same one B14 counts in the friend's trash
        // after dumping.
        Assert.Equal(1, GlobalObject.Instance.FriendTrash.Single().from_user_id);

        // The Home button does not leave at once; it opens a TextPopup whose positive button
        // confirms the return.
        UICamera.SimulateClick(GameObject.Find("UI Root/Camera/FriendBaseUI/Home/Button"));
        var popup = Shown<TextPopup>();
        UICamera.SimulateClick(popup.popup.positiveButton.gameObject);
        // Waiting for both the scene name and a BaseEntryPoint ensures the own camp scene has
        // started, not just been requested.
        Assert.True(Until(() => Application.loadedLevelName == "Base" && Find<BaseEntryPoint>() != null));
        // Two frames let the entry point set its state before UserIdForFriendBase is read.
        EngineLoop.Run(2);
        // 0 marks the player's own camp; in the friend's camp the value is the friend's id.
        Assert.Equal(0, GlobalObject.Instance.UserIdForFriendBase);      // the own camp again
    }

    [Fact]
    public void B15_Deliver_to_a_visiting_NPC()
    {
        var (server, _) = EnterCamp();
        // Ninety frames cover the opening camera sweep and let the delivery NPC walk in.
        EngineLoop.Run(90);
        var npc = Find<CampDeliveryNPC>();
        // The NPC can only be served once its Step reaches Stay; tapping it while it still walks
        // would not open the popup.
        Assert.True(Until(() => npc.Model.Step.Value == DeliveryNpc.Steps.Stay));
        // The coin count is read just before the tap so the reward check below does not depend on
        // the starting amount.
        int coin = User.Instance.Coin.Value;
        // The screen point is taken 0.4 units above the NPC's position, and Tap waits until the
        // Character-layer raycast at that point hits this NPC's object.
        Tap(BaseCamera.Instance.Camera.WorldToScreenPoint(npc.transform.position + new Vector3(0, 0.4f, 0)), npc.gameObject);
        var popup = Shown<Island.UI.Base.DeliveryNpcPopup>();
        // The label lists what is wanted, three of the item counted in B1.
        Assert.Equal("木の枝 x3", popup.transform.Find("Label").GetComponent<UILabel>().text);
        UICamera.SimulateClick(popup.popup.positiveButton.gameObject);
        // 10 in the default warehouse minus the 3 delivered gives 7; waiting on the warehouse also
        // waits for the server's answer.
        Assert.True(Until(() => GlobalObject.Instance.UserWarehouse.GetItemAmount(1030299) == 7));
        // delivery_no "1" identifies the NPC's order in the deliver request.
        Assert.Equal("1", server.Received.Last(r => r.Path == "DeliveryDealer/deliver").Form["delivery_no"]);
        // The delivery pays 200 coins on top of the amount read before the tap.
        Assert.Equal(coin + 200, User.Instance.Coin.Value);
        Assert.Equal(7, server.State.Amount(1030299));
        // The server drops the fulfilled order, so no delivery is left.
        Assert.Empty(server.State.Deliveries);
        EngineLoop.Run(10);                                                         // glad for a while, then home and gone
        // Ten frames after the delivery the NPC's character animation is Joy.
        Assert.Equal("Joy", npc.GetComponentInChildren<Island.Quest.CharacterAnimation>().PlayingName);
        // The NPC object is destroyed once it leaves; the engine's overloaded == null is true for
        // a destroyed object, and 3000 frames allow for the walk out.
        Assert.True(Until(() => npc == null, 3000));
    }

    [Fact]
    public void B16_Kiosk_NPC_sells_for_coins_and_a_rare_kiosk_comes_at_max_tension()
    {
        // A State built from a fresh server's Master can be changed before EnterCamp passes it to
        // World.Server.
        var state = new GameServer.State(new GameServer.Server().Master);
        // Starting at 900 leaves one eaten potato (+100, as B17 shows) to reach 1000, the level
        // Camp_rules shows as maximum.
        state.Me.tension = 900;
        var (server, _) = EnterCamp(state);
        EngineLoop.Run(90);
        var npc = Find<CampBaitenDeliveryNPC>();
        // The kiosk NPC has its own Steps type on DeliveryNpcBase, compared here the same way as
        // the delivery NPC's Stay.
        Assert.True(Until(() => npc.Model.Step.Value == DeliveryNpcBase.Steps.Stay));
        int coin = User.Instance.Coin.Value;
        Tap(BaseCamera.Instance.Camera.WorldToScreenPoint(npc.transform.position + new Vector3(0, 0.4f, 0)), npc.gameObject);
        var popup = Shown<Island.UI.Base.BaitenDeliveryNpcPopup>();
        UICamera.SimulateClick(popup.transform.Find("Item0").gameObject);          // 5012145, three in stock
        // The default warehouse holds 2 of 5012145 (B17 eats one and leaves 1), so one bought from
        // the kiosk makes 3.
        Assert.True(Until(() => GlobalObject.Instance.UserWarehouse.GetItemAmount(5012145) == 3));
        // The price is read from the master item, so the check follows any change to kiosk_price.
        Assert.Equal(coin - Island.Master.Item.Get(5012145).kiosk_price, User.Instance.Coin.Value);
        // The kiosk's first slot had three; one sold leaves 2.
        Assert.Equal(2, server.State.Kiosks.Single().sell_item[0].amount);

        // Thirty frames let the kiosk popup close before the home menu is opened.
        EngineLoop.Run(30);
        // 900 plus 100 makes 1000, the maximum tension.
        Eat(5012145);                                                               // the potato bought: tension to the top
        // Reaching maximum tension brings a second kiosk NPC, so two now exist at once.
        Assert.True(Until(() => UnityEngine.Object.FindObjectsOfType<CampBaitenDeliveryNPC>().Length == 2));
        // Last is taken on the assumption that the NPC that arrived at maximum tension is appended
        // after the first; rare_flag 1 marks it rare.
        Assert.Equal(1, GlobalObject.Instance.UserBaitenDeliveryNpcs.Last().rare_flag);
    }

    /// <summary>Two fingers moving apart: zooms in.</summary>
    static void Spread(int step)
    {
        // Eleven frames, i from 0 to 10: the first frame begins both touches and the others move
        // them.
        for (int i = 0; i <= 10; i++) {
            // The fingers start 40 px apart (300 and 340) and each moves step px outward per
            // frame; with step 10 they end at 200 and 440, 240 px apart, and with step 30 at 0 and
            // 640.
            Input.SetTouches(new Touch(0, new Vector2(300 - step * i, 500), i == 0 ? TouchPhase.Began : TouchPhase.Moved),
                             new Touch(1, new Vector2(340 + step * i, 500), i == 0 ? TouchPhase.Began : TouchPhase.Moved));
            EngineLoop.Step();
        }
        // SetTouches with no arguments lifts both fingers, and the two frames after it let the
        // camera handle the release.
        Input.SetTouches();
        EngineLoop.Run(2);
    }

    [Fact]
    public void B3_Camera_pans_with_a_drag_and_zooms_with_a_pinch()
    {
        // EnterCamp's result is not needed; only the camera is checked.
        EnterCamp();
        // Input given during the sweep would not move the camera, so the drag waits 90 frames.
        EngineLoop.Run(90);                                 // the opening camera sweep (2 s) hands input back
        var camera = BaseCamera.Instance;
        var start = camera.Transform.position;
        // The mouse is held down for eleven frames while x goes from 300 to 500 in 20 px steps, a
        // 200 px drag to the right.
        for (int i = 0; i <= 10; i++) { Input.SetMouse(new Vector3(300 + 20 * i, 500, 0), true); EngineLoop.Step(); }
        // The release comes at the drag's last point so it adds no extra movement.
        Input.SetMouse(new Vector3(500, 500, 0), false);
        EngineLoop.Run(2);
        // Dragging right must move the camera left by more than 0.5 world units; the message shows
        // both positions when it does not.
        Assert.True(camera.Transform.position.x < start.x - 0.5f, "dragging right moves the view left: " + start + " -> " + camera.Transform.position);

        // Zoom is read from the inner camera's local height: lower means closer.
        var height = camera.Camera.transform.localPosition.y;
        Spread(10);
        Assert.True(camera.Camera.transform.localPosition.y < height, "spreading two fingers zooms in");
    }

    [Fact]
    public void B25_Task_queue_runs_by_priority_and_interrupts()
    {
        // The TaskManager is built directly, with no scene or server, so this test does not use
        // EnterCamp.
        var manager = new Island.Task.TaskManager();
        var log = new System.Collections.Generic.List<string>();
        var runs = new System.Collections.Generic.Dictionary<string, Subject<Unit>>();
        // Each run logs its tag and stores a fresh Subject in runs under that tag, overwriting any
        // earlier one; completing that Subject ends the run, and the stopper logs "stop" plus the
        // tag.
        Island.Task.ActionTask Task(string tag) => new Island.Task.ActionTask(() => { log.Add(tag); return runs[tag] = new Subject<Unit>(); })
            .SetTag(tag).SetStopper(() => log.Add("stop " + tag));

        // The queue is empty, so walk starts at once and logs "walk".
        Task("walk").AddTo(manager);
        Task("rest").AddTo(manager);                                   // same priority: waits
        Task("rest").AddTo(manager);                                   // same tag already queued: dropped
        // Higher priority with CanInterruptAll stops walk ("stop walk") and starts return at once.
        Task("return").SetPriority(Island.Task.Priority.Higher).SetCanInterruptAll(true).AddTo(manager);
        // Completing return's Subject ends it ("stop return"); the queued rest starts next, while
        // the interrupted walk is not started again.
        runs["return"].OnCompleted();
        // The expected log shows walk dropped after its interruption and the second rest never
        // run.
        Assert.Equal(new[] { "walk", "stop walk", "return", "stop return", "rest" }, log);
        // Rest is running at the same priority, so this walk only waits in the queue.
        Task("walk").AddTo(manager);
        manager.RemoveAllTask();                                       // the NPC's step changes: nothing queued starts
        // RemoveAllTask stopped the running rest, and the queued walk never logged a start.
        Assert.Equal(new[] { "walk", "stop walk", "return", "stop return", "rest", "stop rest" }, log);
    }

    /// <summary>A tap at the screen point once the camp character first under it, if any, is the one meant: a tap on a character selects it.</summary>
    static void Tap(Vector3 screen, GameObject character = null)
    {
        // With a target the wait lasts until the Character-layer raycast at the point hits that
        // object's collider; with none it lasts until nothing on that layer is under the point, so
        // a passing NPC cannot take the tap. The limit is 300 frames.
        Assert.True(Until(() => BaseCamera.Instance.RaycastThrough("Character", screen, out RaycastHit hit) ? hit.collider.gameObject == character : character == null, 300));
        // One frame pressed and then a release at the same point: a tap without movement, unlike
        // the drags in B3 and B13.
        Input.SetMouse(screen, true); EngineLoop.Step();
        Input.SetMouse(screen, false); EngineLoop.Run(2);
    }

    [Fact]
    public void B4_Tap_selects_a_facility_and_the_camera_glides_to_it()
    {
        EnterCamp();
        EngineLoop.Run(90);
        // 4010005 is the obstacle shown under this label in the default camp.
        var rock = Find<Grid>().Contents.Values.Single(c => c.Model.obj_id == 4010005);
        Tap(BaseCamera.Instance.Camera.WorldToScreenPoint(rock.Transform.position));
        // The status label names the selected content, which shows the tap selected it.
        Assert.Equal("岩", Island.UI.Base.GridContentStatus.Instance.GetComponent<UILabel>().text);
        // The camera glides until its position is within 0.01 of the rock, and must get there
        // within 60 frames.
        Assert.True(Until(() => Vector3.Distance(BaseCamera.Instance.Transform.position, rock.Transform.position) < 0.01f, 60));
    }

    /// <summary>The build button, a category of the build list, then the named facility's icon: its build detail.</summary>
    static Transform OpenBuildDetail(int category, string name)
    {
        // The blocks opened below may start inactive, so they are reached by transform.Find from
        // the camera object.
        var ui = GameObject.Find("UI Root/Camera").transform;
        UICamera.SimulateClick(ui.Find("BaseUI/Build/Button").gameObject);
        // The build list block has to be active before its categories can be clicked.
        Assert.True(Until(() => ui.Find("FacilityBuildBlock").gameObject.activeInHierarchy, 120));
        EngineLoop.Run(20);
        // Categories are named Category0, Category1 and so on; the farm is in 0 and the stove in
        // 1.
        UICamera.SimulateClick(ui.Find("FacilityBuildBlock/Frame/Categories/Category" + category).gameObject);
        EngineLoop.Run(5);
        var list = ui.Find("FacilityBuildBlock/Frame/List/ScrollView/Grid");
        // Single matches the plate whose name label equals the given name, and fails if none or
        // several do.
        UICamera.SimulateClick(list.Cast<Transform>().Single(t => t.Find("Container/Name").GetComponent<UILabel>().text == name).gameObject);
        var detail = ui.Find("FacilityBuildDetailBlock");
        // The detail block must report IsShow and be active, and the 20 frames after it give its
        // buttons time to appear.
        Assert.True(Until(() => detail.GetComponent<Island.UI.Base.FacilityBuildDetailBlock>().IsShow && detail.gameObject.activeInHierarchy, 120));
        EngineLoop.Run(20);
        return detail;
    }

    [Fact]
    public void B5_Build_a_facility_then_finish_it_with_diamonds()
    {
        var (server, _) = EnterCamp();
        EngineLoop.Run(90);
        // A farm costs 50 coins, so the default 3000 drops to 2950.
        var detail = OpenBuildDetail(0, "畑");                                 // a farm: 50 coins
        // The build button belongs to the new-build plate, not to a restore plate as in B6.
        var build = detail.Find("Frame/List/ScrollView/Grid/FacilityBuildDetailNewPlate/Container/Button").gameObject;
        Assert.True(Until(() => build.activeInHierarchy, 120));
        EngineLoop.Run(20);
        // Clicking build puts the new farm on the grid with its building menu.
        UICamera.SimulateClick(build);
        Island.UI.Base.GridContentBuildingMenu menu = null;
        Assert.True(Until(() => (menu = Find<Island.UI.Base.GridContentBuildingMenu>()) != null, 60));
        UICamera.SimulateClick(menu.transform.Find("Yes/Button").gameObject);
        // The default camp has one farm, so two on the server means the new one was placed.
        Assert.True(Until(() => server.State.Camp.Count(c => c.obj_id == 3050001) == 2, 60));
        Assert.Equal(2950, server.State.Me.coin);
        // Single picks the farm in the Building state, which only the new one is in.
        var farm = Find<Grid>().Contents.Values.Single(c => c.Model.obj_id == 3050001 && c.Model.State == Content.FacilityState.Building);
        // The client's model id is 0 until the server's id arrives; the diamond rush below needs
        // it.
        Assert.True(Until(() => farm.Model.id != 0, 60));
        // The building menu object is destroyed after the drop, so the captured variable reads as
        // null.
        Assert.True(Until(() => menu == null, 10));                          // the menu went with the drop

        Tap(BaseCamera.Instance.Camera.WorldToScreenPoint(farm.Transform.position));     // shows the time left
        var crystal = Island.UI.Base.RemainingTime.Instance.transform.Find("CrystalButton").gameObject;
        // The crystal button only shows for a content with time left.
        Assert.True(crystal.activeInHierarchy);
        UICamera.SimulateClick(crystal);
        var popup = Shown<DiamondPopup>();
        // Ten seconds left: GetCrystalAmount(10) is 1 by the rule in Camp_rules.
        UICamera.SimulateClick(popup.popup.positiveButton.gameObject);      // 10 s left: one diamond
        Assert.True(Until(() => server.Received.Any(r => r.Path == "Camp/buildImmediateComplete"), 60));
        // 30 diamonds in the default state minus 1 gives 29.
        Assert.True(Until(() => User.Instance.Diamond.Value == 29, 60));
        // Status 1 on the server is the finished state after the rush.
        Assert.Equal(1, server.State.Camp.Single(c => c.id == farm.Model.id).status);
    }

    /// <summary>
    /// Unlike Tap, the press is held across frames until the moving menu appears.
    /// </summary>
    static Island.UI.Base.GridContentMovingMenu LongTap(GridContent content)
    {
        var screen = BaseCamera.Instance.Camera.WorldToScreenPoint(content.Transform.position);
        Input.SetMouse(screen, true);
        Island.UI.Base.GridContentMovingMenu menu = null;
        // A long press opens the GridContentMovingMenu, and the press is held up to 60 frames for
        // it.
        Assert.True(Until(() => (menu = Find<Island.UI.Base.GridContentMovingMenu>()) != null, 60));
        // Released only after the menu exists, then two frames so the menu takes the release.
        Input.SetMouse(screen, false); EngineLoop.Run(2);
        return menu;
    }

    [Fact]
    public void B6_Move_rotate_and_store_a_facility()
    {
        var (server, _) = EnterCamp();
        EngineLoop.Run(90);
        // The variable is named stove but holds the default farm, 3050001.
        var stove = Find<Grid>().Contents.Values.Single(c => c.Model.obj_id == 3050001);     // the farm
        var menu = LongTap(stove);
        // Rotation turns the content while it is lifted; the tap below puts it down, which sends
        // the move.
        UICamera.SimulateClick(menu.transform.Find("Rotation/Button").gameObject);
        Tap(BaseCamera.Instance.Camera.WorldToScreenPoint(stove.Transform.position));            // put it down
        // The server direction becomes 1 after one rotation.
        Assert.True(Until(() => server.State.Camp.Single(c => c.id == stove.Model.id).direction == 1, 60));
        Assert.Contains(server.Received, r => r.Path == "Camp/moveObject");

        menu = LongTap(stove);
        // Store takes the content out of the camp into the store list.
        UICamera.SimulateClick(menu.transform.Find("Store/Button").gameObject);
        // The store entry on the server is waited for, then the camp and the client grid are both
        // checked for the farm's absence.
        Assert.True(Until(() => server.State.Store.Any(o => o.obj_id == 3050001), 60));
        Assert.DoesNotContain(server.State.Camp, c => c.obj_id == 3050001);
        Assert.DoesNotContain(Find<Grid>().Contents.Values, c => c.Model.obj_id == 3050001);

        // Opening the farm's build detail now shows a restore plate for the stored farm;
        // GetComponentInChildren takes the first one found.
        var plate = OpenBuildDetail(0, "畑").GetComponentInChildren<Island.UI.Base.FacilityBuildDetailRestorePlate>();    // the stored farm
        UICamera.SimulateClick(plate.transform.Find("Container/Button").gameObject);
        Island.UI.Base.GridContentBuildingMenu building = null;
        Assert.True(Until(() => (building = Find<Island.UI.Base.GridContentBuildingMenu>()) != null, 120));
        // Confirming places the stored farm back, sending restoreObj rather than a new build.
        UICamera.SimulateClick(building.transform.Find("Yes/Button").gameObject);
        Assert.True(Until(() => server.State.Camp.Any(c => c.obj_id == 3050001), 60));
        // The store loses the entry once the farm is back in the camp.
        Assert.DoesNotContain(server.State.Store, o => o.obj_id == 3050001);
        Assert.Contains(server.Received, r => r.Path == "Camp/restoreObj");
    }

    [Fact]
    public void B7_Upgrade_a_facility_with_diamonds_for_the_coins_short()
    {
        var state = new GameServer.State(new GameServer.Server().Master);
        // With 300 coins the upgrade's 500 is 200 short, which costs one diamond.
        state.Me.coin = 300;                                                    // 200 short of the 500: one diamond
        var (server, _) = EnterCamp(state);
        EngineLoop.Run(90);
        var home = Find<Grid>().Contents.Values.Single(c => c.Model.obj_id == 1010001);
        // Upgrade is reached through the long-press menu, not through Tap.
        var menu = LongTap(home);
        UICamera.SimulateClick(menu.transform.Find("Upgrade/Button").gameObject);
        var popup = Shown<Island.UI.Base.BuildConfirmPopup>();
        // The cost label starts with the NGUI red color tag because the coins are short.
        Assert.StartsWith("[ff0000]500", popup.transform.Find("Frame/NeedCoin/Label").GetComponent<UILabel>().text);   // red: short
        UICamera.SimulateClick(popup.transform.Find("Frame/Positive").gameObject);
        // A confirm with too few coins leads to the SubstitutePopup, which offers diamonds for the
        // shortfall.
        var substitute = Shown<SubstitutePopup>();
        UICamera.SimulateClick(substitute.popup.positiveButton.gameObject);
        // Status 4 on the server marks an upgrade in progress, and obj_lv already shows the new
        // level 2.
        Assert.True(Until(() => server.State.Camp.Single(c => c.obj_id == 1010001).status == 4, 60));
        Assert.Equal(2, server.State.Camp.Single(c => c.obj_id == 1010001).obj_lv);
        Assert.Equal(Content.FacilityState.Upgrading, home.Model.State);
        // All 300 coins go to the upgrade, and one diamond covers the rest: 30 to 29.
        Assert.Equal(0, server.State.Me.coin);
        Assert.Equal(29, server.State.Me.diamond_total);
        // The default warehouse has 3 of 1010068 (B11 empties it by putting in 2 and then 1), so
        // one left means the upgrade took 2.
        Assert.Equal(1, GlobalObject.Instance.UserWarehouse.GetItemAmount(1010068));
    }

    [Fact]
    public void B13_Rubbing_trash_in_the_own_camp_clears_it()
    {
        var (server, _) = EnterCamp();
        EngineLoop.Run(90);
        // The default camp has exactly one trash object, so Single fails if a second one appears.
        var trash = Find<Grid>().Contents.Values.OfType<GridContentTrash>().Single();
        // Thirty px per frame spreads the fingers from 40 to 640 px apart, a closer zoom than B3.
        Spread(30);                                                          // zoom in close
        var camera = BaseCamera.Instance.Camera;
        // Two points 0.2 units either side of the trash give the rubbing path.
        var left = camera.WorldToScreenPoint(trash.Transform.position + new Vector3(-0.2f, 0, 0));
        var right = camera.WorldToScreenPoint(trash.Transform.position + new Vector3(0.2f, 0, 0));
        // After the zoom the 0.4-unit span must cover more than 10 px on screen, or the rub would
        // move too little; the message shows the distance.
        Assert.True(Vector3.Distance(left, right) > 10f, "px " + Vector3.Distance(left, right));
        // The first frame presses on the trash itself so the rub starts on it.
        Input.SetMouse(camera.WorldToScreenPoint(trash.Transform.position), true); EngineLoop.Step();
        // Ten frames held down, alternating left and right: five strokes each way across the
        // trash.
        for (int i = 0; i < 10; i++) { Input.SetMouse(i % 2 == 0 ? left : right, true); EngineLoop.Step(); }
        Input.SetMouse(right, false);
        // The removeTrash request may take up to 150 frames after the release.
        Assert.True(Until(() => server.Received.Any(r => r.Path == "Camp/removeTrash"), 150));
        // The item carried by the trash comes back to the warehouse as one unit.
        Assert.True(Until(() => GlobalObject.Instance.UserWarehouse.GetItemAmount(2061923) == 1, 60));   // the item thrown away comes back
        // Both the server's trash list and the client's are emptied.
        Assert.Empty(server.State.Me.Trash);
        Assert.Empty(GlobalObject.Instance.UserTrash);
    }

    [Fact]
    public void Camp_rules_rush_price_tension_and_recipe_kinds()
    {
        // One diamond per started 600 seconds: 0 s costs 0, 1 s and 600 s cost 1, and 601 s costs
        // 2.
        Assert.Equal(0, ShorterTimes.GetCrystalAmount(0));                 // one diamond per started 10 minutes
        Assert.Equal(1, ShorterTimes.GetCrystalAmount(1));
        Assert.Equal(1, ShorterTimes.GetCrystalAmount(600));
        Assert.Equal(2, ShorterTimes.GetCrystalAmount(601));

        // Both dates are now, and 990 is below the maximum.
        var tension = new Tension(990, DateTime.Now, DateTime.Now);
        Assert.False(tension.IsTensionMax.Value);
        // Imported data with tension 1000 and end dates ahead of now sets the maximum flag.
        tension.ImportTensionData(new TensionData(LitJson.JsonMapper.ToObject(
            "{\"tension\":1000,\"tension_max_end_date\":\"2030-01-01 00:00:00\",\"tension_cool_end_date\":\"2030-01-01 00:00:00\"}")));
        Assert.True(tension.IsTensionMax.Value);
        // Previous keeps the value held before the import, 990.
        Assert.Equal(990, tension.Previous);

        // The recipe checks need master data, so the world is reset, a server built and
        // World.Download called; the checks above run without any of this.
        World.Reset();
        World.Server();
        World.Download();
        // combine_id 6 is the joint workbench recipe, the same one B11 uses for its experience
        // check.
        Assert.Equal(Recipe.Type.Produce, new Recipe { combine_id = 6 }.recipe_type);     // on the joint workbench
        Assert.Equal(Recipe.Type.Converte, new Recipe { combine_id = 1 }.recipe_type);    // in the stove
        // The casts pin the server's numbers: 1 is ready and 2 is running, the status B11 finds
        // after starting.
        Assert.Equal(GroupCombine.ListState.ready, (GroupCombine.ListState)1);           // the server's open and started states
        Assert.Equal(GroupCombine.ListState.running, (GroupCombine.ListState)2);
    }

    /// <summary>
    /// Icons are active fan icons with a model; inactive or empty ones, as of a closed group, are
    /// left out.
    /// </summary>
    static Island.UI.Quest.FanIcon[] Icons() =>
        UnityEngine.Object.FindObjectsOfType<Island.UI.Quest.FanIcon>().Where(i => i.gameObject.activeInHierarchy && i.Model != null).ToArray();
    /// <summary>
    /// The click goes to the Container child, which takes the icon's input.
    /// </summary>
    static void Click(Island.UI.Quest.FanIcon icon) => UICamera.SimulateClick(icon.transform.Find("Container").gameObject);

    /// <summary>Taps the home and eats the item from its menu.</summary>
    static void Eat(int item_id)
    {
        // The eat group is found by its adapter name among the icons that have Children.
        OpenHomeMenu();
        Click(Icons().Single(i => i.Model.Children != null && i.Model.Children.AdapterName == "食べる"));
        // Twenty frames let the group open before its item icon is searched.
        EngineLoop.Run(20);
        // Single fails if the item is missing from the group or shown twice.
        Click(Icons().Single(i => i.Model.Item != null && i.Model.Item.item_id == item_id));
    }

    [Fact]
    public void B17_Eat_from_the_home_menu()
    {
        var (server, _) = EnterCamp();
        EngineLoop.Run(90);
        // 5012145 gives 100 stamina and 100 tension.
        Eat(5012145);                                                               // a baked potato: +100 each
        // 500 stamina after +100 means the default state starts at 400.
        Assert.True(Until(() => User.Instance.Stamina.Value == 500, 60));
        // Tension likewise goes from 500 to 600.
        Assert.Equal(600, User.Instance.Tension.Value);
        // Two held in the default warehouse, one eaten.
        Assert.Equal(1, GlobalObject.Instance.UserWarehouse.GetItemAmount(5012145));
        Assert.Equal(1, server.State.Amount(5012145));
    }

    [Fact]
    public void B21_Dream_note_and_HUD_show_the_missions_and_a_clear_pops_up_then_opens_its_page()
    {
        var (server, _) = EnterCamp();
        EngineLoop.Run(90);
        var ui = GameObject.Find("UI Root/Camera").transform;
        // The local function returns the UILabel text at a path under any transform.
        string Text(Transform t, string path) => t.Find(path).GetComponent<UILabel>().text;
        // The HUD shows the current camp mission's title and progress, "0/1" before any stove is
        // built.
        Assert.Equal("かまどは料理に使う", Text(ui, "BaseUI/MissionProgress/Title"));       // the camp mission: build a stove
        Assert.Equal("0/1", Text(ui, "BaseUI/MissionProgress/RateValue"));

        // The dream note opens on the current mission first.
        UICamera.SimulateClick(ui.Find("BaseUI/DreamNote/Button").gameObject);
        var current = ui.Find("DreamNoteBlock/Frame/Container/CurrentMission");
        Assert.True(Until(() => current.gameObject.activeInHierarchy, 120));
        Assert.Equal("かまどを作ろう", Text(current, "Label"));
        // The open button on the note's cover leads to the category list.
        UICamera.SimulateClick(ui.Find("DreamNoteBlock/Frame/CoverDummy/OpenButton").gameObject);   // the categories
        var categories = ui.Find("MissionCategoryBlock/Categories");
        // The category entry is named after the category and is waited for before clicking.
        Assert.True(Until(() => categories.gameObject.activeInHierarchy && categories.Find("森の探索") != null, 120));
        EngineLoop.Run(20);
        UICamera.SimulateClick(categories.Find("森の探索").gameObject);
        var page = ui.Find("MissionBlock");
        // The mission rows are named after the missions, so the row is found by its title.
        Assert.True(Until(() => page.gameObject.activeInHierarchy && page.Find("Missions/ヤシの実を集めよう") != null, 120));
        EngineLoop.Run(20);
        UICamera.SimulateClick(page.Find("Missions/ヤシの実を集めよう").gameObject);
        EngineLoop.Run(2);
        Assert.Equal("森で特大ヤシの実を1つ集める", Text(page, "Mission/Description"));
        // The sub-missions are read in hierarchy order from the labels under SubMissions.
        Assert.Equal(new[] { "木の枝を3つ集める", "1人でクリアする" }, page.Find("Mission/SubMissions").GetComponentsInChildren<UILabel>().Select(l => l.text));
        // Three Escape presses, one per screen opened above (note, categories, mission page); each
        // is held one frame, released, then 60 frames pass.
        for (int i = 0; i < 3; i++) { Input.SetKey(KeyCode.Escape, true); EngineLoop.Step(); Input.SetKey(KeyCode.Escape, false); EngineLoop.Run(60); }
        Assert.False(page.gameObject.activeInHierarchy);

        // The stove is in build category 1 under its own name.
        var build = OpenBuildDetail(1, "かまど").Find("Frame/List/ScrollView/Grid/FacilityBuildDetailNewPlate/Container/Button").gameObject;
        Assert.True(Until(() => build.activeInHierarchy, 120));
        EngineLoop.Run(20);
        UICamera.SimulateClick(build);
        Island.UI.Base.GridContentBuildingMenu menu = null;
        Assert.True(Until(() => (menu = Find<Island.UI.Base.GridContentBuildingMenu>()) != null, 60));
        UICamera.SimulateClick(menu.transform.Find("Yes/Button").gameObject);
        GridContent stove = null;
        // The default camp already holds a stove, so the new one is told apart by a nonzero id and
        // the Building state; FirstOrDefault returns null until it exists.
        Assert.True(Until(() => (stove = Find<Grid>().Contents.Values.FirstOrDefault(c => c.Model.obj_id == 3040001 && c.Model.id != 0 && c.Model.State == Content.FacilityState.Building)) != null, 60));
        // As in B5, the building menu goes once the stove is dropped.
        Assert.True(Until(() => menu == null, 10));
        // Finishing the stove with diamonds completes the camp mission.
        Tap(BaseCamera.Instance.Camera.WorldToScreenPoint(stove.Transform.position));    // finished for diamonds: the mission is met
        UICamera.SimulateClick(Island.UI.Base.RemainingTime.Instance.transform.Find("CrystalButton").gameObject);
        UICamera.SimulateClick(Shown<DiamondPopup>().popup.positiveButton.gameObject);

        // A clear shows the result popup without any further input.
        var popup = Shown<Island.UI.Base.BaseMissionResultPopup>();
        Assert.Equal("かまどを作ろう", Text(popup.transform, "Frame/MissionName"));
        // The reward is not paid at once: two gifts wait in the server's present box.
        Assert.Equal(2, server.State.Gifts.Count);                           // the clear reward waits in the present box
        UICamera.SimulateClick(popup.transform.Find("Frame/Button").gameObject);
        // The popup's button opens the mission page on the next camp mission, so the page is
        // waited for after the click.
        Assert.True(Until(() => page.GetComponent<Island.UI.Base.MissionBlock>().IsShow && page.gameObject.activeInHierarchy, 90));
        Assert.Equal("はじまりのキャンプ", Text(page, "Category"));
        // The next mission asks for the stove built just now.
        Assert.Equal("かまどを1つ建てる", Text(page, "Mission/Description"));
    }

    [Fact]
    public void A7_News_list_of_the_camp_with_read_marks()
    {
        var (server, _) = EnterCamp();
        EngineLoop.Run(90);
        var ui = GameObject.Find("UI Root/Camera").transform;
        UICamera.SimulateClick(ui.Find("BaseUI/Info/Button").gameObject);
        var list = ui.Find("InformationBlock/Frame/List");
        // The news list first shows two entries.
        Assert.True(Until(() => list.gameObject.activeInHierarchy && list.childCount == 2, 120));
        UICamera.SimulateClick(ui.Find("InformationBlock/Frame/Buttons/Friend").gameObject);      // who newly follows
        // The Friend tab lists one new follower in place of the news.
        Assert.True(Until(() => list.childCount == 1 && list.Find("ともだちB") != null, 60));
        UICamera.SimulateClick(ui.Find("InformationBlock/Frame/Buttons/Information").gameObject);
        // Switching back to Information restores the two news entries.
        Assert.True(Until(() => list.childCount == 2, 60));
        var item = list.GetChild(0);                                        // newest first
        Assert.Equal("メンテナンスのお知らせ", item.Find("Title").GetComponent<UILabel>().text);
        // The newest entry starts unread, so its marker is on.
        Assert.True(item.Find("Unread").gameObject.activeSelf);
        UICamera.SimulateClick(item.gameObject);
        var popup = Shown<Island.UI.Base.InformationPopup>();
        // The popup shows that entry's message body.
        Assert.Equal("メンテナンスは終わりました。", popup.transform.Find("ScrollView/Anchor/Message").GetComponent<UILabel>().text);
        // Opening the entry turns its marker off at once, without waiting for the server.
        Assert.False(item.Find("Unread").gameObject.activeSelf);
        // Two entries with one read leaves one unread.
        Assert.Equal(1, GlobalObject.Instance.Informations.Unread.Value);
        // The read mark reaches the server's entry with id 2 within 60 frames.
        Assert.True(Until(() => server.State.Infos.Single(i => i.id == 2).read_flag == 1, 60));
    }

    [Fact]
    public void A8_Item_book_counts_the_finds_and_pays_a_reached_goal()
    {
        var state = new GameServer.State(new GameServer.Server().Master);
        // One more food item than the default makes the food goal reached as well.
        state.Add(1050195, 1);                                              // a second kind of food: the food goal is reached too
        var (server, _) = EnterCamp(state);
        EngineLoop.Run(90);
        var ui = GameObject.Find("UI Root/Camera").transform;
        UICamera.SimulateClick(ui.Find("BaseUI/ItemBook/Button").gameObject);
        var grid = ui.Find("ItemBook/Frame/ScrollView/Grid");
        ItemBookGenre[] genres = null;
        // The book shows seven genres, waited for until all seven rows exist.
        Assert.True(Until(() => (genres = grid.GetComponentsInChildren<ItemBookGenre>()).Length == 7, 120));
        Assert.Equal("道具", genres[0].genreName.text);
        // "held/total": 9 kinds of tools held out of 61.
        Assert.Equal("9/61", genres[0].genreNum.text);                     // nine kinds of tools held
        // GetComponentsInChildren with true also finds the goals on the inactive goals tab.
        var goals = ui.Find("ItemBook/Frame/Page/TabAchieve/Grid").GetComponentsInChildren<ItemBookAchieve>(true);
        // Label reads the text at a path under a goal's Frame.
        string Label(ItemBookAchieve g, string path) => g.transform.Find("Frame/" + path).GetComponent<UILabel>().text;
        // Three goals show the claim button: the food goal and two others.
        Assert.Equal(3, goals.Count(g => Label(g, "Label_btn") == "受け取る"));
        var reached = goals.Single(g => Label(g, "Label_title") == "動物アイテムを2コ集めよう！");
        Assert.Equal("達成報酬：肥料×3", Label(reached, "Label_reward"));
        // The fertilizer amount before the claim, so the reward can be checked as a difference.
        int had = server.State.Amount(1040001);
        // HideTabAchieve switches to the goals tab, CurrentTab 1.
        UICamera.SimulateClick(ui.Find("ItemBook/Frame/Page/HideTabAchieve").gameObject);     // the goals tab
        Assert.Equal(1, ui.Find("ItemBook/Frame/Page").GetComponent<ItemBookPage>().CurrentTab.Value);
        UICamera.SimulateClick(reached.transform.Find("Frame/Button").gameObject);
        var paid = Shown<IconPopup>();
        // The popup reports the reward it paid, three fertilizer.
        Assert.Equal("肥料を3コ受け取りました", paid.transform.Find("Frame/Label").GetComponent<UILabel>().text);
        // The claimed goal's button turns into the achieved mark.
        Assert.Equal("達成済み", Label(reached, "Label_btn"));
        Assert.Equal(had + 3, server.State.Amount(1040001));

        int diamonds = User.Instance.Diamond.Value, coins = User.Instance.Coin.Value;
        // ToList fixes the two goals still claimable before the loop, since claiming changes their
        // labels.
        foreach (var goal in goals.Where(g => Label(g, "Label_btn") == "受け取る").ToList()) {            // five diamonds and 500 coins
            // The previous IconPopup belongs to a ContainerPopup, whose close button is clicked
            // before the next claim.
            UICamera.SimulateClick(NGUITools.FindInParents<ContainerPopup>(paid.gameObject).transform.Find("Frame/Close").gameObject);
            EngineLoop.Run(20);
            // After the popup closes the book shows its first tab again, so the goals tab is
            // selected each time.
            UICamera.SimulateClick(ui.Find("ItemBook/Frame/Page/HideTabAchieve").gameObject);       // the book opens again on its first tab
            Assert.True(Until(() => goal.gameObject.activeInHierarchy, 60));
            UICamera.SimulateClick(goal.transform.Find("Frame/Button").gameObject);
            paid = Shown<IconPopup>();
            // Each goal's button is waited for until it shows the achieved mark.
            Assert.True(Until(() => Label(goal, "Label_btn") == "達成済み", 60));
        }
        // Both remaining goals together pay 5 diamonds and 500 coins.
        Assert.Equal((diamonds + 5, coins + 500), (User.Instance.Diamond.Value, User.Instance.Coin.Value));
        // The client and the server agree on the final diamonds and coins.
        Assert.Equal((server.State.Me.diamond_total, server.State.Me.coin), (User.Instance.Diamond.Value, User.Instance.Coin.Value));
    }

    [Fact]
    public void B18_Warehouse_lists_the_items_and_the_rucksack_grows_for_diamonds()
    {
        var (server, _) = EnterCamp();
        EngineLoop.Run(90);
        UICamera.SimulateClick(GameObject.Find("UI Root/Camera/BaseUI/Warehouse/Button"));
        // The inventory block may still be inactive, so it is found by transform.Find.
        var block = GameObject.Find("UI Root/Camera").transform.Find("InventoryBlock");
        Assert.True(Until(() => block.gameObject.activeInHierarchy, 120));
        EngineLoop.Run(20);
        // Only active icons count; the scroll view may keep inactive ones for reuse.
        var icons = block.GetComponentInChildren<TFScrollView>().Icons.Where(i => i.gameObject.activeSelf).ToArray();
        // One icon per warehouse entry on the server.
        Assert.Equal(server.State.Warehouse.Count, icons.Length);
        // Icons are sorted by item id, and 1010068 is the lowest held.
        Assert.Equal(1010068, ((ItemPair)icons[0].Resource).item_id);       // sorted by item id
        // The rucksack holds 20 in the default state.
        Assert.Equal("20", block.Find("Frame/Rucksack/CurrentValue").GetComponent<UILabel>().text);

        UICamera.SimulateClick(block.Find("Frame/Rucksack/Button").gameObject);
        // The expansion popup shows the size after one expansion, 25.
        var popup = Shown<Island.UI.Base.RuckExpandPopup>();
        Assert.Equal("25", popup.transform.Find("After").GetComponent<UILabel>().text);
        UICamera.SimulateClick(popup.popup.positiveButton.gameObject);
        // 20 plus 5 gives 25 on the client, and the server's item_cnt_max_quest matches it.
        Assert.True(Until(() => GlobalObject.Instance.UserRucksack.MaxAmount == 25, 60));
        Assert.Equal(25, server.State.Me.item_cnt_max_quest);
        // The expansion costs 10 diamonds: 30 to 20.
        Assert.True(Until(() => User.Instance.Diamond.Value == 20, 30));
        // The warehouse block's own label also shows the new size.
        Assert.Equal("25", block.Find("Frame/Rucksack/CurrentValue").GetComponent<UILabel>().text);
    }

    [Fact]
    public void B10_Call_an_animal_into_a_pen_and_feed_it()
    {
        var master = new GameServer.Server().Master;
        var state = new GameServer.State(master);
        // Place adds the pen to the camp at cell 40, 40 and returns its server entry, so
        // pen.animal_cnt can be read later.
        var pen = state.Place(state.Camp, master, 3060001, 40, 40);          // a sheep pen: one wool (1070001) calls a sheep
        var (server, _) = EnterCamp(state);
        EngineLoop.Run(90);
        var fence = Find<Grid>().Contents.Values.Single(c => c.Model.obj_id == 3060001);
        Tap(BaseCamera.Instance.Camera.WorldToScreenPoint(fence.Transform.position));
        // Tapping an empty pen offers to call an animal with an item or diamonds; the positive
        // button uses the item.
        var popup = Shown<ItemOrDiamondPopup>();
        UICamera.SimulateClick(popup.popup.positiveButton.gameObject);
        // The server's pen counts one animal within 60 frames.
        Assert.True(Until(() => pen.animal_cnt == 1, 60));
        Assert.Equal(1, fence.Model.animal_cnt);
        // The default warehouse holds 2 wool; one calls the sheep, leaving 1.
        Assert.Equal(1, GlobalObject.Instance.UserWarehouse.GetItemAmount(1070001));
        Assert.Equal(1, server.State.Amount(1070001));
        // The sheep is a child of the pen's transform.
        var sheep = fence.Transform.GetComponentsInChildren<DomesticAnimal>();                // in the pen, hungry
        Assert.Single(sheep);
        // Find returns null while the model is not yet there, and the pattern fails on null, so
        // the wait lasts until that mesh exists and is active.
        Assert.True(Until(() => sheep[0].transform.Find("Container/ani_3060001_mod(Clone)/mesh/ani_01011") is Transform t && t.gameObject.activeSelf, 30));
        EngineLoop.Run(20);
        // Tapping the sheep opens the pen's fan menu with its recipes.
        Tap(BaseCamera.Instance.Camera.WorldToScreenPoint(sheep[0].transform.position));     // fed from the pen's menu
        Assert.True(Until(() => Island.UI.Quest.FanMenu.Instance.IsShow, 30));
        EngineLoop.Run(40);
        // Recipe 4 feeds the sheep.
        DragRecipe(4);
        Assert.True(Until(() => server.State.Recipes.Any(r => r.user_obj_id == fence.Model.id && r.combine_id == 4), 150));
        // The server has 4 of 1030327 after feeding.
        Assert.Equal(4, server.State.Amount(1030327));
        // A different mesh switches on while the sheep eats.
        Assert.True(Until(() => sheep[0].transform.Find("Container/ani_3060001_mod(Clone)/mesh/ani_01012").gameObject.activeSelf, 30));   // eating, moving

        // The recipe reaches status 2 (done) only once its timer has run, so this limit is far
        // larger than the others.
        Assert.True(Until(() => GlobalObject.Instance.UserRecipeModel.Any(r => r.user_obj_id == fence.Model.id && r.status == 2), 9100));   // five minutes on
        EngineLoop.Run(30);
        var shown = fence.Transform.GetComponentInChildren<Island.UI.Base.CompleteCombineItem>().transform.Find("ItemContainer");
        // One wool icon shows over the pen when it is done.
        Assert.Equal(1, shown.childCount);                                                   // the wool over the pen
        Tap(BaseCamera.Instance.Camera.WorldToScreenPoint(fence.Transform.position));           // is picked up
        // Tapping picks the wool up: 1 plus 1 makes 2 on the server and the client.
        Assert.True(Until(() => server.State.Amount(1070001) == 2, 90));
        Assert.Equal(2, GlobalObject.Instance.UserWarehouse.GetItemAmount(1070001));
        // The icon over the pen is gone once picked up.
        Assert.Equal(0, shown.childCount);
    }

    [Fact]
    public void B12_Clear_an_obstacle_by_dragging_its_tool_onto_it()
    {
        var (server, _) = EnterCamp();
        EngineLoop.Run(90);
        // The obstacle that the hatchet clears.
        var tree = Find<Grid>().Contents.Values.Single(c => c.Model.obj_id == 4010001);      // cleared with a hatchet (1060588)
        var at = BaseCamera.Instance.Camera.WorldToScreenPoint(tree.Transform.position);
        Tap(at);
        // The camera glides to the tree after the tap, which moves the tree on screen.
        EngineLoop.Run(40);                                                                  // the camera glides to the tree
        // The screen point is taken again after the glide.
        at = BaseCamera.Instance.Camera.WorldToScreenPoint(tree.Transform.position);
        // Dragging only works with no character under the point, so an NPC standing there is
        // waited out.
        Assert.True(Until(() => !BaseCamera.Instance.RaycastThrough("Character", at, out RaycastHit _), 300));
        // A press 3 px to the right, one frame, then a move onto the tree: a drag, not a tap.
        Input.SetMouse(at + new Vector3(3, 0, 0), true); EngineLoop.Step();                  // the tool dragged in
        Input.SetMouse(at, true); EngineLoop.Step();                                         // onto the tree
        Input.SetMouse(at, false); EngineLoop.Step();
        // The obstacle leaves the server's camp, then the client's grid.
        Assert.True(Until(() => !server.State.Camp.Any(c => c.obj_id == 4010001), 60));
        // The hatchet is still held after use, one of it.
        Assert.Equal(1, GlobalObject.Instance.UserWarehouse.GetItemAmount(1060588));
        Assert.DoesNotContain(Find<Grid>().Contents.Values, c => c.Model.obj_id == 4010001);
    }

    [Fact]
    public void B14_Dump_trash_in_a_friends_camp()
    {
        var (server, _) = EnterCamp();
        VisitFriend();
        // Thirty frames for the friend's UI to settle before the drag.
        EngineLoop.Run(30);

        // The trash icon in the friend's dump panel; two are held.
        var icon = GameObject.Find("UI Root/Camera/FriendBaseUI/DumpTrash/Grid/Trash1/Container");    // 1060103, two held
        // Cell [10][10] of the friend's grid, named free by the code, is where the trash goes
        // down.
        var free = Find<Grid>().Cells[10][10].GetPosition();
        // The mouse is pressed at the icon's screen position so both the UI press and the engine
        // input start there.
        Input.SetMouse(new Vector3(40, 600, 0), true);
        UICamera.SimulatePress(icon, true);
        // Six frames of pressing count as a long press and pick the icon up.
        EngineLoop.Run(6);                                                                  // a long press picks it up
        Input.SetMouse(new Vector3(600, 600, 0), true);
        // The mouse moves from x 40 to 600, the same 560 px the drag reports, out of the panel.
        UICamera.SimulateDrag(icon, new Vector2(560, 0)); EngineLoop.Step();                  // out of the panel: a trash to place
        Input.SetMouse(BaseCamera.Instance.Camera.WorldToScreenPoint(free), true);
        // The small drag makes the pickup follow the mouse, now over the free cell.
        UICamera.SimulateDrag(icon, new Vector2(-10, -10)); EngineLoop.Step();               // over a free cell
        // Releasing the UI press and then the mouse drops the trash on the cell and opens its
        // building menu.
        UICamera.SimulatePress(icon, false);
        Input.SetMouse(BaseCamera.Instance.Camera.WorldToScreenPoint(free), false);
        Island.UI.Base.GridContentBuildingMenu menu = null;
        Assert.True(Until(() => (menu = Find<Island.UI.Base.GridContentBuildingMenu>()) != null, 30));
        UICamera.SimulateClick(menu.transform.Find("Yes/Button").gameObject);
        var friend = server.State.Friends.Single(f => f.user_id == 2);
        // The friend's trash from user 1 goes from one (seen in B2) to two.
        Assert.True(Until(() => friend.Trash.Count(t => t.from_user_id == 1) == 2, 60));
        // The friend's camp now holds two trash objects.
        Assert.Equal(2, friend.Camp.Count(c => c.obj_id == 8010001));                          // a trash object there now
        // One of the two held trash items was used.
        Assert.True(Until(() => GlobalObject.Instance.UserWarehouse.GetItemAmount(1060103) == 1, 30));
    }

    [Fact]
    public void B24_An_accident_brings_rain_then_times_out()
    {
        // Date(0) puts the accident at the server's now, so it starts while the camp loads.
        var state = new GameServer.State(new GameServer.Server().Master) { AccidentDate = GameServer.State.Date(0) };   // due now
        var (server, _) = EnterCamp(state);
        Island.UI.Accident ui = null;
        // The Accident UI must exist and show accident_2, waited for up to 300 frames.
        Assert.True(Until(() => (ui = Find<Island.UI.Accident>()) != null && ui.transform.Find("accident_2").gameObject.activeSelf, 300));
        Assert.Equal("大雨", ui.transform.Find("accident_2/obi_top/warning/Label").GetComponent<UILabel>().text);
        // Any touch, here near the corner, reads the warning and starts the weather.
        Input.SetMouse(new Vector3(5, 5, 0), true); EngineLoop.Step();          // a touch anywhere reads it
        Input.SetMouse(new Vector3(5, 5, 0), false);
        // Rain starts after the touch; fog is set to exactly 0.3.
        Assert.True(Until(() => Find<WeatherManager>().RainLevel > 0, 60));
        Assert.Equal(0.3f, Find<WeatherManager>().FogLevel);
        Assert.False(ui.transform.Find("accident_1").gameObject.activeSelf);          // the warning goes with the detail

        // 400 seconds added to the server clock passes the accident's 300.
        server.State.ClockOffset += 400;                                            // past its five minutes
        // GetUserData sends a request, which lets the client find the accident ended and report
        // it.
        API.GetUserData();
        Assert.True(Until(() => server.Received.Any(r => r.Path == "Accident/timeup"), 90));
        // The server drops the accident after the timeup request.
        Assert.True(Until(() => server.State.Accident == null, 30));
    }

    static void OpenHomeEntry(string name)
    {
        // Opens the home's fan menu and then a single entry found by its name.
        OpenHomeMenu();
        // Single fails if no single entry, or more than one, carries the name.
        Click(Icons().Single(i => i.Model.Single != null && i.Model.Single.name == name));
    }

    /// <summary>Taps the home: its menu fans out.</summary>
    static void OpenHomeMenu()
    {
        // Each call searches the grid for the home again, so a home replaced by an upgrade is
        // found too.
        var home = Find<Grid>().Contents.Values.Single(c => c.Model.obj_id == 1010001);
        Tap(BaseCamera.Instance.Camera.WorldToScreenPoint(home.Transform.position));
        // The fan menu has to show before any icon is searched, then 20 frames let it fan out.
        Assert.True(Until(() => Island.UI.Quest.FanMenu.Instance.IsShow, 30));
        EngineLoop.Run(20);
    }

    [Fact]
    public void B19_Change_the_profile_comment_and_name()
    {
        var (server, _) = EnterCamp();
        EngineLoop.Run(90);
        OpenHomeEntry("ステータス");
        var block = GameObject.Find("UI Root/Camera").transform.Find("StatusDetailBlock");
        Assert.True(Until(() => block.GetComponent<Island.UI.Base.StatusDetailBlock>().IsShow && block.gameObject.activeInHierarchy, 120));
        EngineLoop.Run(20);
        // The default state's comment.
        Assert.Equal("よろしくね", block.Find("Frame/Container/Comment/Value").GetComponent<UILabel>().text);

        UICamera.SimulateClick(block.Find("Frame/Container/Comment/Button").gameObject);
        var popup = Shown<InputConfirmPopup>();
        // The text is set on the UIInput directly rather than typed.
        popup.transform.Find("Input/Label").GetComponent<UIInput>().value = "いっしょに遊ぼう";
        UICamera.SimulateClick(popup.popup.positiveButton.gameObject);
        // The block's label and the server both take the new comment.
        Assert.True(Until(() => block.Find("Frame/Container/Comment/Value").GetComponent<UILabel>().text == "いっしょに遊ぼう", 60));
        Assert.Equal("いっしょに遊ぼう", server.State.Me.comment);

        // The comment popup must be gone before the name popup is opened, so Shown does not return
        // the old one.
        Assert.True(Until(() => Find<InputConfirmPopup>() == null, 60));
        UICamera.SimulateClick(block.Find("Frame/Texture/UserChange").gameObject);
        popup = Shown<InputConfirmPopup>();
        // The friend's name is taken, so the server refuses it.
        popup.transform.Find("Input/Label").GetComponent<UIInput>().value = "ともだちA";             // taken
        UICamera.SimulateClick(popup.popup.positiveButton.gameObject);
        // A refused name keeps the popup open and shows its message.
        Assert.True(Until(() => popup.transform.Find("Message").gameObject.activeSelf, 60));
        popup.transform.Find("Input/Label").GetComponent<UIInput>().value = "しまんちゅ";
        // Setting a free name and confirming again reuses the same popup.
        UICamera.SimulateClick(popup.popup.positiveButton.gameObject);
        Assert.True(Until(() => server.State.Me.name == "しまんちゅ", 60));
        // A name change costs 20 diamonds: 30 to 10.
        Assert.True(Until(() => User.Instance.Diamond.Value == 10, 60));             // 20 diamonds
        Assert.Equal("しまんちゅ", block.Find("Frame/Container/Name/Value").GetComponent<UILabel>().text);
    }

    /// <summary>Opens the fan menu's group, long-presses the item's icon and drags it onto the content.</summary>
    static void DropOn(GridContent target, string group, int item_id)
    {
        // Thirty frames after the last action let the menu settle before its icons are searched.
        EngineLoop.Run(30);
        // An icon with an Item means a group is already open, so the group must be closed first.
        var open = Icons().FirstOrDefault(i => i.Model.Item != null);
        // Clicking the open item's Parent returns to the group list.
        if (open != null) { UICamera.SimulateClick(open.Parent.gameObject); EngineLoop.Run(20); }   // back from the open group
        Click(Icons().Single(i => i.Model.Children != null && i.Model.Children.AdapterName == group));
        EngineLoop.Run(20);
        // Single fails if the group does not show the item exactly once.
        var icon = Icons().Single(i => i.Model.Item != null && i.Model.Item.item_id == item_id).transform.Find("Container").gameObject;
        var at = BaseCamera.Instance.Camera.WorldToScreenPoint(target.Transform.position);
        UICamera.SimulatePress(icon, true);
        // Six frames of pressing pick the item up.
        EngineLoop.Run(6);                                                          // a long press picks it up
        Input.SetMouse(at, true);
        // A five-pixel drag with the mouse on the target makes the item follow it there.
        UICamera.SimulateDrag(icon, new Vector2(5, 5)); EngineLoop.Step();
        UICamera.SimulatePress(icon, false);
        // Releasing over the target drops the item on it; two frames let the drop be handled.
        Input.SetMouse(at, false); EngineLoop.Run(2);
    }

    [Fact]
    public void B8_Manure_plant_and_harvest_a_crop()
    {
        var state = new GameServer.State(new GameServer.Server().Master);
        // The default warehouse's seedling entry is set to 0, so the seedling must be bought with
        // a diamond.
        state.Warehouse.Single(i => i.item_id == 1050001).amount = 0;                 // no seedling: one bought with a diamond
        var (server, _) = EnterCamp(state);
        EngineLoop.Run(90);
        var farm = Find<Grid>().Contents.Values.OfType<GridContentFarm>().Single();
        // The farm's server entry, read later for manured_value.
        var onServer = server.State.Camp.Single(c => c.id == farm.Model.id);
        Tap(BaseCamera.Instance.Camera.WorldToScreenPoint(farm.Transform.position));
        Assert.True(Until(() => Island.UI.Quest.FanMenu.Instance.IsShow, 30));
        EngineLoop.Run(40);
        // The fertilizer of rarity 2 raises manured_value to 2.
        DropOn(farm, "肥料", 1040001);                                               // rarity 2: four times the crop
        Assert.True(Until(() => onServer.manured_value == 2, 60));
        DropOn(farm, "苗", 1050001);
        // Too few seedlings lead to the SubstitutePopup; confirming pays one diamond.
        UICamera.SimulateClick(Shown<SubstitutePopup>().popup.positiveButton.gameObject);
        // Recipe 7 on this farm is the planting.
        Assert.True(Until(() => server.State.Recipes.Any(r => r.user_obj_id == farm.Model.id && r.combine_id == 7), 60));
        Assert.Equal(0, GlobalObject.Instance.UserWarehouse.GetItemAmount(1050001));
        Assert.Equal(29, server.State.Me.diamond_total);
        // 30 to 29, on the server and the client.
        Assert.Equal(29, User.Instance.Diamond.Value);

        // Thirty frames before tapping again to show the time left.
        EngineLoop.Run(30);
        Tap(BaseCamera.Instance.Camera.WorldToScreenPoint(farm.Transform.position));        // the time left
        var crystal = Island.UI.Base.RemainingTime.Instance.transform.Find("CrystalButton").gameObject;
        // The crystal button must be active before the click.
        Assert.True(Until(() => crystal.activeInHierarchy, 30));
        UICamera.SimulateClick(crystal);
        // The rush makes the recipe done at once.
        UICamera.SimulateClick(Shown<DiamondPopup>().popup.positiveButton.gameObject);
        // Status 2 on the client means the crop is ripe.
        Assert.True(Until(() => GlobalObject.Instance.UserRecipeModel.Any(r => r.user_obj_id == farm.Model.id && r.status == 2), 90));
        EngineLoop.Run(20);
        var at = BaseCamera.Instance.Camera.WorldToScreenPoint(farm.Transform.position);
        // A press on the farm and a move of 4 px while held; the harvest comes from this touch,
        // not from a plain tap.
        Input.SetMouse(at, true); EngineLoop.Step();                                  // a touch on the ripe farm harvests
        Input.SetMouse(at + new Vector3(4, 0, 0), true); EngineLoop.Step();
        Input.SetMouse(at, false);
        // 12 crops, waited for on the client and then checked on the server.
        Assert.True(Until(() => GlobalObject.Instance.UserWarehouse.GetItemAmount(1050195) == 12, 90));
        Assert.Equal(12, server.State.Amount(1050195));
        // The server holds 4 seedlings after the harvest.
        Assert.Equal(4, server.State.Amount(1050001));
    }

    [Fact]
    public void B14_Collect_from_the_own_trash_grown_in_a_friends_camp()
    {
        var (server, _) = EnterCamp();
        VisitFriend();
        EngineLoop.Run(90);
        // The player's own trash in the friend's camp grew to level 4.
        var trash = Find<Grid>().Contents.Values.OfType<GridContentTrash>().Single();     // thrown three days ago: level 4
        Assert.Equal(4, trash.Model.obj_lv);
        int coin = User.Instance.Coin.Value;
        Tap(BaseCamera.Instance.Camera.WorldToScreenPoint(trash.Transform.position));
        // Tapping sends getItemFromTrash.
        Assert.True(Until(() => server.Received.Any(r => r.Path == "Friend/getItemFromTrash"), 60));
        // A level 4 trash pays 50 coins.
        Assert.True(Until(() => User.Instance.Coin.Value == coin + 50, 120));
        // 3000 in the default state plus 50.
        Assert.Equal(3050, server.State.Me.coin);
    }

    [Fact]
    public void B20_Dress_the_avatar_from_the_hanger_rack()
    {
        var state = new GameServer.State(new GameServer.Server().Master);
        // Added so the tops selector shows two hangers.
        state.Add(1071002, 1);                                                    // a striped shirt in the warehouse
        var (server, _) = EnterCamp(state);
        EngineLoop.Run(90);
        OpenHomeEntry("アバター");
        var block = GameObject.Find("UI Root/Camera").transform.Find("AvatarEquipmentBlock");
        // The avatar block may take up to 600 frames to show, more than the other blocks.
        Assert.True(Until(() => block.GetComponent<Island.UI.Base.AvatarEquipmentBlock>().IsShow && block.gameObject.activeInHierarchy, 600));
        EngineLoop.Run(30);
        // The Tops type button filters the hangers.
        UICamera.SimulateClick(block.Find("Frame/Selector/Types/Tops").gameObject);
        EngineLoop.Run(5);
        var hangers = block.GetComponentsInChildren<Island.UI.Base.HangerIcon>().Where(h => h.gameObject.activeSelf).ToArray();
        // Sorted by item id, the added shirt comes first and the worn T-shirt second.
        Assert.Equal(2, hangers.Length);                                          // the shirt and the worn T-shirt, by item id
        // A press and release on the hanger selects it; five frames then let the Equipped marks
        // change.
        UICamera.SimulatePress(hangers[0].gameObject, true); EngineLoop.Step();
        UICamera.SimulatePress(hangers[0].gameObject, false); EngineLoop.Run(5);
        // Only the selected hanger shows Equipped.
        Assert.True(hangers[0].transform.Find("Pivot/Container/Equipped").gameObject.activeSelf);
        Assert.False(hangers[1].transform.Find("Pivot/Container/Equipped").gameObject.activeSelf);

        // The back button saves the choice.
        UICamera.SimulateClick(Find<Island.UI.TitlePlate>().transform.Find("Container/BackButton").gameObject);   // 決定
        // The server's avatar tops becomes the shirt, and the client's avatar agrees.
        Assert.True(Until(() => server.State.Me.avatar.tops == 1071002, 120));
        Assert.Equal(1071002, User.Instance.user_info.avatar.GetItemIdByType(Island.Master.AvatarType.Tops));
    }

    /// <summary>Drags the recipe's icon from the open menu into the slots at the screen's centre.</summary>
    static void DragRecipe(int combine_id)
    {
        // The recipe icon is found by combine_id among the open icons; Single fails if none or
        // several match.
        var icon = Icons().Single(i => i.Model.Recipe != null && i.Model.Recipe.combine_id == combine_id).transform.Find("Container").gameObject;
        // The slots open at the screen's centre; dividing by 2f keeps the half pixel for odd
        // sizes.
        var slot = new Vector3(Screen.width / 2f, Screen.height / 2f, 0);
        UICamera.SimulatePress(icon, true);
        // Twenty frames of pressing pick the recipe up and let the slots open.
        EngineLoop.Run(20);                                                         // picked up; the slots open
        Input.SetMouse(slot, true);
        // The drag with the mouse over the centre moves the recipe into the slots.
        UICamera.SimulateDrag(icon, new Vector2(5, 5)); EngineLoop.Step();
        UICamera.SimulatePress(icon, false);
        // Releasing there starts the combine, or opens a popup when something is short.
        Input.SetMouse(slot, false);
    }

    [Fact]
    public void B9_Combine_by_dragging_a_recipe_into_the_slots()
    {
        var state = new GameServer.State(new GameServer.Server().Master);
        // One twig where two are needed, so one diamond covers the other.
        state.Warehouse.Single(i => i.item_id == 1030299).amount = 1;                 // one twig short: a diamond for it
        var (server, _) = EnterCamp(state);
        EngineLoop.Run(90);
        var stove = Find<Grid>().Contents.Values.Single(c => c.Model.obj_id == 3040001);
        Tap(BaseCamera.Instance.Camera.WorldToScreenPoint(stove.Transform.position));
        Assert.True(Until(() => Island.UI.Quest.FanMenu.Instance.IsShow, 30));
        EngineLoop.Run(40);
        // Recipe 1 turns two twigs into a log.
        DragRecipe(1);                                                              // two twigs: a log
        UICamera.SimulateClick(Shown<SubstitutePopup>().popup.positiveButton.gameObject);
        // The combine request may take up to 150 frames to reach the server.
        Assert.True(Until(() => server.State.Recipes.Any(r => r.user_obj_id == stove.Model.id && r.combine_id == 1), 150));
        // The one twig is used: 0 left on both sides.
        Assert.Equal(0, server.State.Amount(1030299));
        Assert.Equal(0, GlobalObject.Instance.UserWarehouse.GetItemAmount(1030299));
        // 30 to 29 diamonds for the missing twig.
        Assert.Equal(29, server.State.Me.diamond_total);
        Assert.Equal(29, User.Instance.Diamond.Value);

        // Status 2 is reached after a minute of engine time, within 2000 frames.
        Assert.True(Until(() => GlobalObject.Instance.UserRecipeModel.Any(r => r.user_obj_id == stove.Model.id && r.status == 2), 2000));   // a minute on
        EngineLoop.Run(30);
        var shown = stove.Transform.GetComponentInChildren<Island.UI.Base.CompleteCombineItem>().transform.Find("ItemContainer");
        // One log icon over the stove.
        Assert.Equal(1, shown.childCount);                                                      // the log over the stove
        Tap(BaseCamera.Instance.Camera.WorldToScreenPoint(stove.Transform.position));          // is picked up
        // The default warehouse's 3 logs plus the one made gives 4.
        Assert.True(Until(() => GlobalObject.Instance.UserWarehouse.GetItemAmount(1010068) == 4, 90));
        Assert.Equal(4, server.State.Amount(1010068));
        // The icon goes once picked up.
        Assert.Equal(0, shown.childCount);
    }

    [Fact]
    public void B22_World_map_shows_the_stages_and_opens_the_first()
    {
        EnterCamp();
        EngineLoop.Run(90);
        // The world map is opened from the menu fan.
        Menu("WorldMap");
        var map = GameObject.Find("UI Root/Camera").transform.Find("WorldMap");
        // disp is a static flag the map sets when it shows; the wait needs it and the map object
        // to be active.
        Assert.True(Until(() => map.gameObject.activeInHierarchy && Island.UI.Base.WorldMapManager.disp, 120));
        EngineLoop.Run(10);
        // Points are read in hierarchy order; indices 0, 1 and 2 are the first three stages.
        var points = map.GetComponentsInChildren<Island.UI.Base.WorldMapPointView>();
        // The first stage is open.
        Assert.False(points[0].m_objLock.activeSelf);
        Assert.Equal("はじまりの森", points[0].m_lblStageName.text);
        // The third stage is locked.
        Assert.True(points[2].m_objLock.activeSelf);                                // category 3 is not open
        Assert.Equal("鉄壁の崖", points[2].m_lblStageName.text);

        // Clicking a point shows its message.
        UICamera.SimulateClick(points[0].m_btnPointer.gameObject);
        var message = Shown<Island.UI.Base.WorldMapMessage>();
        Assert.Equal("はじまりの森", message.m_lblName.text);
        // An open stage offers the OK button, and its pointer tween runs.
        Assert.True(message.m_objOk.activeSelf && points[0].m_twnPointer.enabled);
        // NG closes the message without leaving the map.
        UICamera.SimulateClick(message.m_objNg);
        EngineLoop.Run(10);
        // Pressing the map stops the pointer tweens.
        UICamera.SimulatePress(map.Find("Screen/Scale/ScrollView/Map").gameObject, true);    // a press on the map stills the pointers
        Assert.False(points[0].m_twnPointer.enabled);
        // Releasing the press; the tween stays off until the next check.
        UICamera.SimulatePress(map.Find("Screen/Scale/ScrollView/Map").gameObject, false);

        UICamera.SimulateClick(points[0].m_btnPointer.gameObject);
        message = Shown<Island.UI.Base.WorldMapMessage>();
        // OK opens the mission page for that stage.
        UICamera.SimulateClick(message.m_objOk);                                    // to the dream note of that stage
        var note = GameObject.Find("UI Root/Camera").transform.Find("MissionBlock");
        Assert.True(Until(() => note.gameObject.activeInHierarchy, 60));
        EngineLoop.Run(20);
        var rows = note.Find("Missions").Cast<Transform>().Select(t => t.name);
        // Rows are named after the missions and listed in hierarchy order.
        Assert.Equal(new[] { "ヤシの実を集めよう", "木の枝を集めよう", "森の奥へ行こう" }, rows);   // the stage's missions, of any category
        // Selecting a row before going back checks that the selection does not block the return.
        UICamera.SimulateClick(note.Find("Missions/森の奥へ行こう").gameObject);
        EngineLoop.Run(2);
        // The title plate's back button returns to the map.
        UICamera.SimulateClick(Find<Island.UI.TitlePlate>().transform.Find("Container/BackButton").gameObject);   // back to the map
        Assert.True(Until(() => !note.gameObject.activeInHierarchy && map.gameObject.activeInHierarchy, 60));
        EngineLoop.Run(10);
        UICamera.SimulateClick(points[1].m_btnPointer.gameObject);
        // The second stage has no missions.
        UICamera.SimulateClick(Shown<Island.UI.Base.WorldMapMessage>().m_objOk);    // stage 2 holds none of them
        Assert.True(Until(() => note.gameObject.activeInHierarchy, 60));
        EngineLoop.Run(20);
        // An empty list leaves the mission name empty.
        Assert.Equal(0, note.Find("Missions").childCount);
        Assert.Equal("", note.Find("Mission/Name").GetComponent<UILabel>().text);
        // With no mission selected the Quest button does nothing.
        UICamera.SimulateClick(note.Find("Quest/Button").gameObject);               // nothing selected: nothing starts
        EngineLoop.Run(30);
        // Still the Base scene after 30 frames, so no quest started.
        Assert.Equal("Base", Application.loadedLevelName);

        // Back to the map, then the first stage again.
        UICamera.SimulateClick(Find<Island.UI.TitlePlate>().transform.Find("Container/BackButton").gameObject);
        Assert.True(Until(() => !note.gameObject.activeInHierarchy && map.gameObject.activeInHierarchy, 60));
        EngineLoop.Run(10);
        UICamera.SimulateClick(points[0].m_btnPointer.gameObject);
        UICamera.SimulateClick(Shown<Island.UI.Base.WorldMapMessage>().m_objOk);
        Assert.True(Until(() => note.gameObject.activeInHierarchy, 60));
        EngineLoop.Run(20);
        // A mission is selected this time.
        UICamera.SimulateClick(note.Find("Missions/木の枝を集めよう").gameObject);
        EngineLoop.Run(2);
        // With a selected mission the Quest button loads the Quest scene.
        UICamera.SimulateClick(note.Find("Quest/Button").gameObject);
        Assert.True(Until(() => Application.loadedLevelName == "Quest", 120));
        // The selected mission's id is kept for the Quest scene.
        Assert.Equal(13, GlobalObject.Instance.SelectQuestMissionId);
    }

    [Fact]
    public void B11_Joint_workbench_combine_is_filled_started_and_picked_up()
    {
        var master = new GameServer.Server().Master;
        var state = new GameServer.State(master);
        // The workbench is placed at cell 40, 30, clear of the pen B10 puts at 40, 40.
        state.Place(state.Camp, master, 3090001, 40, 30);                          // the joint workbench
        var (server, _) = EnterCamp(state);
        EngineLoop.Run(90);
        var bench = Find<Grid>().Contents.Values.Single(c => c.Model.obj_id == 3090001);
        Tap(BaseCamera.Instance.Camera.WorldToScreenPoint(bench.Transform.position));
        // The workbench's list popup is found once and kept, since it is opened again later.
        var lists = GameObject.Find("UI Root/Camera").transform.Find("Popup_g_combine_lists").GetComponent<Island.UI.Base.Popup_g_combine_lists>();
        Assert.True(Until(() => lists.IsShow && lists.gameObject.activeInHierarchy, 60));
        // Opening the bench sends indexCoCombine.
        Assert.Contains(server.Received, r => r.Path == "CampObj/indexCoCombine");
        EngineLoop.Run(40);
        // No joint combine exists yet, so the only row is the one that starts a new combine.
        var row = lists.GetComponentsInChildren<Island.UI.Base.GroupCombineList>().Single();      // none running yet: only the new one
        Assert.Equal("新規合成を開始する", row.hostNameLabel.text);
        // Press and release on the row, not SimulateClick, open the combine panel.
        UICamera.SimulatePress(row.gameObject, true); UICamera.SimulatePress(row.gameObject, false);
        var panel = GameObject.Find("UI Root/Camera").transform.Find("Popup_g_combine").GetComponent<Island.UI.Base.Popup_g_combine>();
        Assert.True(Until(() => panel.IsShow && panel.gameObject.activeInHierarchy, 60));
        EngineLoop.Run(20);

        // The drop area is converted through the UI camera, not BaseCamera, because it belongs to
        // the UI.
        var pot = GameObject.Find("UI Root/Camera").GetComponent<Camera>().WorldToScreenPoint(panel.transform.Find("Frame/OnCombineArea").position);
        var put = GameObject.Find("UI Root/Camera").transform.Find("CombineInputPopup").GetComponent<Island.UI.Base.CombineInputPopup>();
        // Drags a log onto the drop area, sets the amount on the input popup's reel and confirms.
        void PutLogs(int amount)
        {
            // The log icon is found by item id among the draggable icons.
            var log = panel.GetComponentsInChildren<ItemIconDraggable>().Single(i => i.Item.item_id == 1010068).gameObject;
            // The UI press and the engine mouse both start so the drag ends at the drop area.
            UICamera.SimulatePress(log, true); Input.SetMouse(pot, true);              // logs dragged up to the pot
            // Dragging 300 px up moves the log onto the area.
            UICamera.SimulateDrag(log, new Vector2(0, 300)); EngineLoop.Step();
            UICamera.SimulatePress(log, false); Input.SetMouse(pot, false);
            // The input popup shows after the drop; 20 frames let its reel settle.
            Assert.True(Until(() => put.IsShow && put.gameObject.activeInHierarchy, 60)); EngineLoop.Run(20);
            var digit = put.transform.Find("Frame/Reel1/Scroll/Grid").GetChild(0).gameObject;    // the ones reel turned up that many digits
            // A drag of 200 px per digit turns the ones reel by the amount: 2 gives 400 px.
            UICamera.SimulatePress(digit, true); UICamera.SimulateDrag(digit, new Vector2(0, amount * 200)); UICamera.SimulatePress(digit, false);
            // The popup's value must equal the amount before OK is clicked.
            Assert.True(Until(() => put.Value == amount, 120)); EngineLoop.Run(2);
            UICamera.SimulateClick(put.transform.Find("Frame/BtnOk").gameObject);
        }
        // Two logs put in: 3 to 1.
        PutLogs(2);
        Assert.True(Until(() => server.Received.Any(r => r.Path == "CampObj/inputCoCombine"), 60));
        // The client's warehouse waits for the server's answer.
        Assert.True(Until(() => GlobalObject.Instance.UserWarehouse.GetItemAmount(1010068) == 1, 60));
        // The panel shows again after the input closes.
        Assert.True(Until(() => panel.IsShow, 60)); EngineLoop.Run(20);              // the last log in as well
        // The last log put in: 1 to 0.
        PutLogs(1);
        Assert.True(Until(() => GlobalObject.Instance.UserWarehouse.GetItemAmount(1010068) == 0, 60));
        // Single, since only this one joint combine exists.
        var co = server.State.CoCombines.Single();                                  // a friend puts the third in
        var friend = server.State.Friends[0];
        // The friend's log is added straight to the server state at index 2 with status 1, the
        // third entry after the player's two.
        co.item_list.Add(new GameServer.CoCombineEntry { co_combine_id = co.co_combine_id, user_id = friend.user_id, user_name = friend.name, item_id = 1010068, amount = 1, index = 2, status = 1,
            user_looks = friend.looks, user_avatar = friend.avatar });

        // The panel reads the entries only when opened, so it is closed and opened again.
        Assert.True(Until(() => panel.IsShow, 60)); EngineLoop.Run(20);              // closed and opened again to see them
        // Closing the panel and then the list, with frames between, before tapping the bench
        // again.
        UICamera.SimulateClick(panel.transform.Find("Frame/Close").gameObject); EngineLoop.Run(20);
        UICamera.SimulateClick(lists.transform.Find("Frame/Close").gameObject); EngineLoop.Run(40);
        Tap(BaseCamera.Instance.Camera.WorldToScreenPoint(bench.Transform.position));
        Assert.True(Until(() => lists.IsShow && lists.gameObject.activeInHierarchy, 60)); EngineLoop.Run(40);
        // The row is now found by the combine's id, since a second row exists.
        row = lists.GetComponentsInChildren<Island.UI.Base.GroupCombineList>().Single(r => r.co_combine_id == co.co_combine_id);
        UICamera.SimulatePress(row.gameObject, true); UICamera.SimulatePress(row.gameObject, false);
        // The start button shows when the combine holds what it needs.
        Assert.True(Until(() => panel.IsShow && panel.transform.Find("Frame/btn_start").gameObject.activeInHierarchy, 60));
        // Index 1 is the player's second entry, the single log put in last.
        var last = panel.GetComponentsInChildren<Island.UI.Base.GroupCombineListIcon>()[1];            // the last log taken out again
        UICamera.SimulateClick(last.transform.Find("btn_reject").gameObject); EngineLoop.Run(20);
        // The YesNoPopup confirms taking the log out.
        UICamera.SimulateClick(GameObject.Find("UI Root/Camera").GetComponentInChildren<Island.UI.YesNoPopup>().transform.Find("Frame/Yes").gameObject);
        // Only the rejected log comes back: 0 to 1.
        Assert.True(Until(() => GlobalObject.Instance.UserWarehouse.GetItemAmount(1010068) == 1, 60));   // that one back, not both
        // The reject closes the panel and shows the list again.
        Assert.True(Until(() => lists.IsShow && lists.gameObject.activeInHierarchy, 60)); EngineLoop.Run(40);
        row = lists.GetComponentsInChildren<Island.UI.Base.GroupCombineList>().Single(r => r.co_combine_id == co.co_combine_id);
        UICamera.SimulatePress(row.gameObject, true); UICamera.SimulatePress(row.gameObject, false);
        Assert.True(Until(() => panel.IsShow && panel.transform.Find("Frame/btn_start").gameObject.activeInHierarchy, 60));
        // The faces show the player and the friend, in that order.
        Assert.Equal(new[] { server.State.Me.name, friend.name }, panel.transform.Find("Frame/FaceGrid").GetComponentsInChildren<Island.UI.Base.FaceIconCoCombine>()
            .Select(f => f.transform.Find("Name").GetComponent<UILabel>().text));                    // the faces of those who put in
        // Starting the combine sets the bench's recipe to status 1 and the server's combine to 2,
        // running.
        UICamera.SimulateClick(panel.transform.Find("Frame/btn_start").gameObject);
        Assert.True(Until(() => GlobalObject.Instance.UserRecipeModel.Any(r => r.user_obj_id == bench.Model.id && r.status == 1), 60));
        Assert.Equal(2, co.status);

        // Ten minutes of engine time bring status 2, within 19000 frames.
        Assert.True(Until(() => GlobalObject.Instance.UserRecipeModel.Any(r => r.user_obj_id == bench.Model.id && r.status == 2), 19000));  // ten minutes on
        EngineLoop.Run(30);
        // The experience before picking up, so the recipe's exp can be checked as a difference.
        int exp = User.Instance.Exp.Value;
        // Only the host picks up, with a tap on the bench.
        Tap(BaseCamera.Instance.Camera.WorldToScreenPoint(bench.Transform.position));   // the host picks the result up
        Assert.True(Until(() => server.Received.Any(r => r.Path == "CampObj/combineComplete"), 120));
        // One of the result item.
        Assert.True(Until(() => GlobalObject.Instance.UserWarehouse.GetItemAmount(1010106) == 1, 60));
        // Experience rises by the exp of recipe 6 read from the master data.
        Assert.Equal(exp + Island.Master.Recipe.Get(6).exp, User.Instance.Exp.Value);
        // The bench's recipe is removed from the client once picked up.
        Assert.True(Until(() => !GlobalObject.Instance.UserRecipeModel.Any(r => r.user_obj_id == bench.Model.id), 60));
    }
}
}
