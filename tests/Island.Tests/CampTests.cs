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
public class CampTests
{
    class Runner : MonoBehaviour { }

    static bool Until(Func<bool> cond, int frames = 900) => EngineLoop.RunUntil(cond, frames);
    static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();

    /// <summary>A returning player (the server's default state) with the master data and the user loaded, in the camp.</summary>
    static (GameServer.Server server, BaseEntryPoint entry) EnterCamp(GameServer.State state = null)
    {
        World.Reset();
        var server = World.Server(state);
        GameManager.TutorialStateNo = TutorialState.None;
        Fragments.ClearStack();
        Pool.ClearTempCacheAll();
        // A returning player has heard every guide explanation.
        foreach (Island.Tutorial.Setsumei s in Enum.GetValues(typeof(Island.Tutorial.Setsumei))) Island.Tutorial.Kinou.DoneDone(s);
        // The device id the phone would give (the Android bridge of the engine stand-in answers nothing).
        typeof(OSInfo).GetField("uuid", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
            .SetValue(Singleton<OSInfo>.Instance, "camp-test-device");
        var runner = new GameObject("runner").AddComponent<Runner>();
        bool done = false;
        runner.StartCoroutine(Download(() => done = true));
        Assert.True(Until(() => done));
        done = false;
        Util.UpdateTopData().Subscribe(_ => done = true);
        Assert.True(Until(() => done));
        SceneManager.Instance.ChangeToBaseScene();
        Assert.True(Until(() => Find<BaseEntryPoint>() != null));
        var entry = Find<BaseEntryPoint>();
        float progress = 0;
        entry.LoadProgress.Subscribe(p => progress = p.Item1);
        Assert.True(Until(() => progress >= 1f), "progress " + progress + " scene " + Application.loadedLevelName);
        return (server, entry);
    }

    static System.Collections.IEnumerator Download(Action done)
    {
        yield return Island.Master.DB.Download("http://game-server.example/Master/master.sql");
        done();
    }

    [Fact]
    public void B1_Enter_the_camp_loads_grid_models_player_and_NPCs()
    {
        var (server, entry) = EnterCamp();
        Assert.Contains(server.Received, r => r.Path == "Camp/index");

        var grid = Find<Grid>();
        var ids = grid.Contents.Values.Select(c => c.Model.obj_id).OrderBy(i => i).ToArray();
        Assert.Equal(new[] { 1010001, 3040001, 3050001, 4010001, 4010005, 8010001 }, ids);
        var home = grid.Contents.Values.Single(c => c.Model.obj_id == 1010001);
        Assert.IsType<GridContentHome>(home);
        Assert.Equal(29, home.X);                       // server cells are 1-based
        Assert.Same(home, grid.Cells[29][29].Content);
        Assert.IsType<GridContentTrash>(grid.Contents.Values.Single(c => c.Model.obj_id == 8010001));

        Assert.Equal(10, GlobalObject.Instance.UserWarehouse.GetItemAmount(1030299));
        Assert.Single(GlobalObject.Instance.UserTrash);
        Assert.NotNull(Find<CampPlayer>());
        Assert.NotNull(Find<CampDeliveryNPC>());
        Assert.NotNull(Find<CampBaitenDeliveryNPC>());

        var hour = Find<WeatherManager>().CurrentTime.Hour;
        var bgm = 7 < hour && hour < 18 ? "Sounds/Base/BGM/bgm_camp_daytime" : "Sounds/Base/BGM/bgm_camp_night";
        Assert.Equal(bgm, SoundManager.Instance.currentBgm);
    }

    static T Shown<T>() where T : MonoBehaviour, IFragment
    {
        T p = null;
        Assert.True(Until(() => (p = Find<T>()) != null && p.IsShow));
        EngineLoop.Run(20);
        return p;
    }

    [Fact]
    public void B2_Visit_a_friends_camp_and_return()
    {
        var (server, _) = EnterCamp();
        GameObject.Find("UI Root/Camera").transform.Find("FriendListBlock").GetComponent<FriendListBlock>().Visit(2);
        Assert.True(Until(() => Application.loadedLevelName == "FriendBase"));
        var entry = Find<Island.Base.Friend.FriendBaseEntryPoint>();
        float progress = 0;
        entry.LoadProgress.Subscribe(p => progress = p.Item1);
        Assert.True(Until(() => progress >= 1f));
        Assert.Equal("2", server.Received.Last(r => r.Path == "Friend/visitCamp").Form["target_user_id"]);
        var ids = Find<Grid>().Contents.Values.Select(c => c.Model.obj_id).OrderBy(i => i).ToArray();
        Assert.Equal(new[] { 1010001, 3040001, 3090001, 8010001 }, ids);
        Assert.Equal(1, GlobalObject.Instance.FriendTrash.Single().from_user_id);

        UICamera.SimulateClick(GameObject.Find("UI Root/Camera/FriendBaseUI/Home/Button"));
        var popup = Shown<TextPopup>();
        UICamera.SimulateClick(popup.popup.positiveButton.gameObject);
        Assert.True(Until(() => Application.loadedLevelName == "Base" && Find<BaseEntryPoint>() != null));
        EngineLoop.Run(2);
        Assert.Equal(0, GlobalObject.Instance.UserIdForFriendBase);      // the own camp again
    }

    [Fact]
    public void B15_Deliver_to_a_visiting_NPC()
    {
        var (server, _) = EnterCamp();
        var npc = Find<CampDeliveryNPC>();
        Assert.True(Until(() => npc.Model.Step.Value == DeliveryNpc.Steps.Stay));
        int coin = User.Instance.Coin.Value;
        npc.Select();
        var popup = Shown<Island.UI.Base.DeliveryNpcPopup>();
        UICamera.SimulateClick(popup.popup.positiveButton.gameObject);
        Assert.True(Until(() => GlobalObject.Instance.UserWarehouse.GetItemAmount(1030299) == 7));
        Assert.Equal("1", server.Received.Last(r => r.Path == "DeliveryDealer/deliver").Form["delivery_no"]);
        Assert.Equal(coin + 200, User.Instance.Coin.Value);
        Assert.Equal(7, server.State.Amount(1030299));
        Assert.Empty(server.State.Deliveries);
    }

    [Fact]
    public void B16_Kiosk_NPC_sells_for_coins_and_a_rare_kiosk_comes_at_max_tension()
    {
        var (server, _) = EnterCamp();
        var npc = Find<CampBaitenDeliveryNPC>();
        Assert.True(Until(() => npc.Model.Step.Value == DeliveryNpcBase.Steps.Stay));
        int coin = User.Instance.Coin.Value;
        npc.Select();
        var popup = Shown<Island.UI.Base.BaitenDeliveryNpcPopup>();
        UICamera.SimulateClick(popup.transform.Find("Item0").gameObject);          // 5012145, three in stock
        Assert.True(Until(() => GlobalObject.Instance.UserWarehouse.GetItemAmount(5012145) == 3));
        Assert.Equal(coin - Island.Master.Item.Get(5012145).kiosk_price, User.Instance.Coin.Value);
        Assert.Equal(2, server.State.Kiosks.Single().sell_item[0].amount);

        server.State.Me.tension = 1000;
        User.Instance.Tension.Value = 1000;
        Assert.True(Until(() => UnityEngine.Object.FindObjectsOfType<CampBaitenDeliveryNPC>().Length == 2));
        Assert.Equal(1, GlobalObject.Instance.UserBaitenDeliveryNpcs.Last().rare_flag);
    }

    /// <summary>Two fingers moving apart: zooms in.</summary>
    static void Spread(int step)
    {
        for (int i = 0; i <= 10; i++) {
            Input.SetTouches(new Touch(0, new Vector2(300 - step * i, 500), i == 0 ? TouchPhase.Began : TouchPhase.Moved),
                             new Touch(1, new Vector2(340 + step * i, 500), i == 0 ? TouchPhase.Began : TouchPhase.Moved));
            EngineLoop.Step();
        }
        Input.SetTouches();
        EngineLoop.Run(2);
    }

    [Fact]
    public void B3_Camera_pans_with_a_drag_and_zooms_with_a_pinch()
    {
        EnterCamp();
        EngineLoop.Run(90);                                 // the opening camera sweep (2 s) hands input back
        var camera = BaseCamera.Instance;
        var start = camera.Transform.position;
        for (int i = 0; i <= 10; i++) { Input.SetMouse(new Vector3(300 + 20 * i, 500, 0), true); EngineLoop.Step(); }
        Input.SetMouse(new Vector3(500, 500, 0), false);
        EngineLoop.Run(2);
        Assert.True(camera.Transform.position.x < start.x - 0.5f, "dragging right moves the view left: " + start + " -> " + camera.Transform.position);

        var height = camera.Camera.transform.localPosition.y;
        Spread(10);
        Assert.True(camera.Camera.transform.localPosition.y < height, "spreading two fingers zooms in");
    }

    [Fact]
    public void B25_Task_queue_runs_by_priority_and_interrupts()
    {
        var manager = new Island.Task.TaskManager();
        var log = new System.Collections.Generic.List<string>();
        var runs = new System.Collections.Generic.Dictionary<string, Subject<Unit>>();
        Island.Task.ActionTask Task(string tag) => new Island.Task.ActionTask(() => { log.Add(tag); return runs[tag] = new Subject<Unit>(); })
            .SetTag(tag).SetStopper(() => log.Add("stop " + tag));

        Task("walk").AddTo(manager);
        Task("rest").AddTo(manager);                                   // same priority: waits
        Task("rest").AddTo(manager);                                   // same tag already queued: dropped
        Task("return").SetPriority(Island.Task.Priority.Higher).SetCanInterruptAll(true).AddTo(manager);
        runs["return"].OnCompleted();
        Assert.Equal(new[] { "walk", "stop walk", "return", "stop return", "rest" }, log);
    }

    static void Tap(Vector3 screen)
    {
        Input.SetMouse(screen, true); EngineLoop.Step();
        Input.SetMouse(screen, false); EngineLoop.Run(2);
    }

    [Fact]
    public void B4_Tap_selects_a_facility_and_the_camera_glides_to_it()
    {
        EnterCamp();
        EngineLoop.Run(90);
        var rock = Find<Grid>().Contents.Values.Single(c => c.Model.obj_id == 4010005);
        Tap(BaseCamera.Instance.Camera.WorldToScreenPoint(rock.Transform.position));
        Assert.Equal("岩", Island.UI.Base.GridContentStatus.Instance.GetComponent<UILabel>().text);
        Assert.True(Until(() => Vector3.Distance(BaseCamera.Instance.Transform.position, rock.Transform.position) < 0.01f, 60));
    }

    [Fact]
    public void B5_Build_a_facility_then_finish_it_with_diamonds()
    {
        var (server, _) = EnterCamp();
        EngineLoop.Run(90);
        var detail = GameObject.Find("UI Root/Camera").transform.Find("FacilityBuildDetailBlock").GetComponent<Island.UI.Base.FacilityBuildDetailBlock>();
        detail.Init(Island.Master.Facility.Get(3050001));                  // a farm: 50 coins
        var icon = detail.transform.Find("Frame/Container/Paper/ResourceIconContainer").GetChild(0);
        foreach (var part in new[] { "Background", "NameBg", "Label", "Question" })       // the icon's facility face
            Island.Player.Host.Node(icon, "Container/SubComponents/Facility/" + part);
        detail.PushTo();
        var build = detail.transform.Find("Frame/List/ScrollView/Grid/FacilityBuildDetailNewPlate/Container/Button").gameObject;
        Assert.True(Until(() => build.activeInHierarchy, 120));
        EngineLoop.Run(20);
        UICamera.SimulateClick(build);
        Island.UI.Base.GridContentBuildingMenu menu = null;
        Assert.True(Until(() => (menu = Find<Island.UI.Base.GridContentBuildingMenu>()) != null, 60));
        UICamera.SimulateClick(menu.transform.Find("Yes/Button").gameObject);
        Assert.True(Until(() => server.State.Camp.Count(c => c.obj_id == 3050001) == 2, 60));
        Assert.Equal(2950, server.State.Me.coin);
        var farm = Find<Grid>().Contents.Values.Single(c => c.Model.obj_id == 3050001 && c.Model.State == Content.FacilityState.Building);
        Assert.True(Until(() => farm.Model.id != 0, 60));
        Assert.True(Until(() => menu == null, 10));                          // the menu went with the drop

        Tap(BaseCamera.Instance.Camera.WorldToScreenPoint(farm.Transform.position));     // shows the time left
        var crystal = Island.UI.Base.RemainingTime.Instance.transform.Find("CrystalButton").gameObject;
        Assert.True(crystal.activeInHierarchy);
        UICamera.SimulateClick(crystal);
        var popup = Shown<DiamondPopup>();
        UICamera.SimulateClick(popup.popup.positiveButton.gameObject);      // 10 s left: one diamond
        Assert.True(Until(() => server.Received.Any(r => r.Path == "Camp/buildImmediateComplete"), 60));
        Assert.True(Until(() => User.Instance.Diamond.Value == 29, 60));
        Assert.Equal(1, server.State.Camp.Single(c => c.id == farm.Model.id).status);
    }

    static Island.UI.Base.GridContentMovingMenu LongTap(GridContent content)
    {
        var screen = BaseCamera.Instance.Camera.WorldToScreenPoint(content.Transform.position);
        Input.SetMouse(screen, true);
        Island.UI.Base.GridContentMovingMenu menu = null;
        Assert.True(Until(() => (menu = Find<Island.UI.Base.GridContentMovingMenu>()) != null, 60));
        Input.SetMouse(screen, false); EngineLoop.Run(2);
        return menu;
    }

    [Fact]
    public void B6_Move_rotate_and_store_a_facility()
    {
        var (server, _) = EnterCamp();
        EngineLoop.Run(90);
        var stove = Find<Grid>().Contents.Values.Single(c => c.Model.obj_id == 3050001);     // the farm
        var menu = LongTap(stove);
        UICamera.SimulateClick(menu.transform.Find("Rotation/Button").gameObject);
        Tap(BaseCamera.Instance.Camera.WorldToScreenPoint(stove.Transform.position));            // put it down
        Assert.True(Until(() => server.Received.Any(r => r.Path == "Camp/moveObject"), 60));
        Assert.Equal(1, server.State.Camp.Single(c => c.id == stove.Model.id).direction);

        menu = LongTap(stove);
        UICamera.SimulateClick(menu.transform.Find("Store/Button").gameObject);
        Assert.True(Until(() => server.State.Store.Any(o => o.obj_id == 3050001), 60));
        Assert.DoesNotContain(server.State.Camp, c => c.obj_id == 3050001);
        Assert.DoesNotContain(Find<Grid>().Contents.Values, c => c.Model.obj_id == 3050001);
    }

    [Fact]
    public void B7_Upgrade_a_facility()
    {
        var (server, _) = EnterCamp();
        EngineLoop.Run(90);
        var home = Find<Grid>().Contents.Values.Single(c => c.Model.obj_id == 1010001);
        var menu = LongTap(home);
        UICamera.SimulateClick(menu.transform.Find("Upgrade/Button").gameObject);
        var popup = Shown<Island.UI.Base.BuildConfirmPopup>();
        Assert.StartsWith("[00ff00]500", popup.transform.Find("Frame/NeedCoin/Label").GetComponent<UILabel>().text);   // green: affordable
        UICamera.SimulateClick(popup.transform.Find("Frame/Positive").gameObject);
        Assert.True(Until(() => server.State.Camp.Single(c => c.obj_id == 1010001).status == 4, 60));
        Assert.Equal(2, server.State.Camp.Single(c => c.obj_id == 1010001).obj_lv);
        Assert.Equal(Content.FacilityState.Upgrading, home.Model.State);
        Assert.Equal(2500, server.State.Me.coin);
        Assert.Equal(1, GlobalObject.Instance.UserWarehouse.GetItemAmount(1010068));
    }

    [Fact]
    public void B13_Rubbing_trash_in_the_own_camp_clears_it()
    {
        var (server, _) = EnterCamp();
        EngineLoop.Run(90);
        var trash = Find<Grid>().Contents.Values.OfType<GridContentTrash>().Single();
        Spread(30);                                                          // zoom in close
        var camera = BaseCamera.Instance.Camera;
        var left = camera.WorldToScreenPoint(trash.Transform.position + new Vector3(-0.2f, 0, 0));
        var right = camera.WorldToScreenPoint(trash.Transform.position + new Vector3(0.2f, 0, 0));
        Assert.True(Vector3.Distance(left, right) > 10f, "px " + Vector3.Distance(left, right));
        Input.SetMouse(camera.WorldToScreenPoint(trash.Transform.position), true); EngineLoop.Step();
        for (int i = 0; i < 10; i++) { Input.SetMouse(i % 2 == 0 ? left : right, true); EngineLoop.Step(); }
        Input.SetMouse(right, false);
        Assert.True(Until(() => server.Received.Any(r => r.Path == "Camp/removeTrash"), 150));
        Assert.True(Until(() => GlobalObject.Instance.UserWarehouse.GetItemAmount(2061923) == 1, 60));   // the item thrown away comes back
        Assert.Empty(server.State.Me.Trash);
        Assert.Empty(GlobalObject.Instance.UserTrash);
    }

    [Fact]
    public void Camp_rules_rush_price_tension_and_recipe_kinds()
    {
        Assert.Equal(0, ShorterTimes.GetCrystalAmount(0));                 // one diamond per started 10 minutes
        Assert.Equal(1, ShorterTimes.GetCrystalAmount(1));
        Assert.Equal(1, ShorterTimes.GetCrystalAmount(600));
        Assert.Equal(2, ShorterTimes.GetCrystalAmount(601));

        var tension = new Tension(990, DateTime.Now, DateTime.Now);
        Assert.False(tension.IsTensionMax.Value);
        tension.ImportTensionData(new TensionData(LitJson.JsonMapper.ToObject(
            "{\"tension\":1000,\"tension_max_end_date\":\"2030-01-01 00:00:00\",\"tension_cool_end_date\":\"2030-01-01 00:00:00\"}")));
        Assert.True(tension.IsTensionMax.Value);
        Assert.Equal(990, tension.Previous);

        World.Reset();
        World.Server();
        var runner = new GameObject("runner").AddComponent<Runner>();
        bool done = false;
        runner.StartCoroutine(Download(() => done = true));
        Assert.True(Until(() => done));
        Assert.Equal(Recipe.Type.Produce, new Recipe { combine_id = 6 }.recipe_type);     // on the joint workbench
        Assert.Equal(Recipe.Type.Converte, new Recipe { combine_id = 1 }.recipe_type);    // in the stove
        Assert.Equal(GroupCombine.ListState.ready, (GroupCombine.ListState)1);           // the server's open and started states
        Assert.Equal(GroupCombine.ListState.running, (GroupCombine.ListState)2);
    }

    static Island.UI.Quest.FanIcon[] Icons() =>
        UnityEngine.Object.FindObjectsOfType<Island.UI.Quest.FanIcon>().Where(i => i.gameObject.activeInHierarchy && i.Model != null).ToArray();
    static void Click(Island.UI.Quest.FanIcon icon) => UICamera.SimulateClick(icon.transform.Find("Container").gameObject);

    [Fact]
    public void B17_Eat_from_the_home_menu()
    {
        var (server, _) = EnterCamp();
        EngineLoop.Run(90);
        var home = Find<Grid>().Contents.Values.Single(c => c.Model.obj_id == 1010001);
        Tap(BaseCamera.Instance.Camera.WorldToScreenPoint(home.Transform.position));
        Assert.True(Until(() => Island.UI.Quest.FanMenu.Instance.IsShow, 30));
        EngineLoop.Run(20);
        Click(Icons().Single(i => i.Model.Children != null && i.Model.Children.AdapterName == "食べる"));
        EngineLoop.Run(20);
        Click(Icons().Single(i => i.Model.Item != null && i.Model.Item.item_id == 5012145));   // a baked potato: +100 each
        Assert.True(Until(() => User.Instance.Stamina.Value == 500, 60));
        Assert.Equal(600, User.Instance.Tension.Value);
        Assert.Equal(1, GlobalObject.Instance.UserWarehouse.GetItemAmount(5012145));
        Assert.Equal(1, server.State.Amount(5012145));
    }
}
}
