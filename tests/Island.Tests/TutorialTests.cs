using System;
using System.Collections;
using System.IO;
using System.Linq;
using Island;
using Island.Tutorial;
using Island.Tests;
using Island.UI;
using LitJson;
using UniRx;
using UnityEngine;
using Xunit;

public class TutorialTests : IDisposable
{
    public void Dispose()
    {
        // The controller's tween defaults and the step number outlive a test; later tests expect the usual ones.
        DG.Tweening.DOTween.defaultAutoKill = true;
        GameManager.TutorialStateNo = TutorialState.None;
    }

    static bool Until(Func<bool> cond, int frames = 900) => EngineLoop.RunUntil(cond, frames);

    static string NaviText => NaviCharaL.Instance.Text;

    // The guide has typed its line out and waits for a tap.
    static bool Spoke(string part) => NaviCharaL.Instance.CurrentState == NaviCharaBase.State.WaitClick && NaviText.Contains(part);

    static void TapNavi() => UICamera.SimulateClick(NaviCharaL.Instance.gameObject);

    static GameObject Scene()
    {
        World.Reset();
        return Island.Player.Host.UIScene();
    }

    // Taps through the guide's lines until it hides.
    static int TapThrough()
    {
        int lines = 0;
        while (Until(() => NaviCharaL.Instance.CurrentState == NaviCharaBase.State.WaitClick, 300))
        {
            lines++;
            TapNavi();
            if (NaviCharaL.Instance.CurrentState == NaviCharaBase.State.Hidden) break;
        }
        return lines;
    }

    // The master data downloaded, as the start does before any step.
    static GameServer.Server WithMaster()
    {
        World.Reset();
        var server = World.Server();
        World.Download();
        return server;
    }

    [Fact]
    public void T1_Controller_walks_the_steps_across_scenes()
    {
        var server = WithMaster();
        GameManager.TutorialStateNo = TutorialState.BaseCampKoya2;
        var controller = new GameObject("TutorialController").AddComponent<TutorialController>();
        controller.SendMessage("msgChangeToTutorialScene");
        // Koya2 has no scene of its own: the data is refreshed, steps 6 and 7 reported, then Koya3 opens in the camp.
        Assert.True(Until(() => controller.GetComponent<TutorialKoya3State>() != null, 600));
        Assert.Equal(TutorialState.BaseCampKoya3, GameManager.TutorialStateNo);
        Assert.Equal("Base", Application.loadedLevelName);
        Assert.Contains(server.Received, r => r.Path == "Top/getUserData");

        // The last step reports it is over: the tutorial ends and the camp opens without a step.
        var step = controller.GetComponent<TutorialKoya3State>();
        step.HelpCallBack(Help.TutorialIsOver, step);
        Assert.Equal(TutorialState.None, GameManager.TutorialStateNo);
        Assert.True(controller.GetComponent<TutorialKoya3State>() == null);
        EngineLoop.Run(5);
        Assert.Equal("Base", Application.loadedLevelName);
        Assert.Null(controller.GetComponent<TutorialStateBase>());
        GameManager.TutorialStateNo = TutorialState.None;
    }

    [Fact]
    public void T2_Question_step_flies_over_the_island_then_the_guide_greets_and_ends()
    {
        World.Reset();
        World.Server();
        GameManager.TutorialStateNo = TutorialState.Question;
        var controller = new GameObject("TutorialController").AddComponent<TutorialController>();
        controller.SendMessage("msgChangeToTutorialScene");
        Assert.True(Until(() => controller.GetComponent<TutorialQuestionState>() != null));
        Assert.Equal("TutorialQuestion", Application.loadedLevelName);

        Assert.True(Until(() => Spoke("ようこそ"), 1200));
        Assert.Equal("トゥモローアイランド", BrushFx.Instance.GetComponentsInChildren<UILabel>(true)[0].text);
        var view = TutorialQuestCameraWork.Instance.mainquestcameraparent.position;
        Assert.True((view - new Vector3(0, 1, 25)).magnitude < 0.01f, view.ToString());

        Assert.Equal(Selifs.Question.selif.Length, TapThrough());
        Assert.True(Until(() => GameManager.TutorialStateNo == TutorialState.Register, 300));
        Assert.True(controller.GetComponent<TutorialQuestionState>() == null);
        GameManager.TutorialStateNo = TutorialState.None;
    }

    // The camp opens at a tutorial step: the controller loads Base and adds the step.
    static T CampStep<T>(TutorialState state) where T : TutorialStateBase
    {
        bool loggedIn = false;
        Island.Util.UpdateTopData().Subscribe(_ => loggedIn = true);
        Assert.True(Until(() => loggedIn));
        GameManager.TutorialStateNo = state;
        Assert.NotNull(GameManager.Instance);
        var controller = UnityEngine.Object.FindObjectOfType<TutorialController>();                  // the game manager's
        controller.SendMessage("msgChangeToTutorialScene");
        Assert.True(Until(() => controller.GetComponent<T>() != null, 600));
        return controller.GetComponent<T>();
    }

    // A shown popup of type T, once its buttons are wired.
    static T Shown<T>() where T : MonoBehaviour, IFragment
    {
        T p = null;
        Assert.True(Until(() => (p = UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault(x => x.IsShow)) != null));
        EngineLoop.Run(20);
        return p;
    }

    [Fact]
    public void T4_Koya1_step_builds_the_mat_and_buys_coins()
    {
        var server = WithMaster();
        server.State.Camp.RemoveAll(c => c.obj_id == 1010001);                                  // no hut yet
        server.State.Me.exp = 290;                                                              // the mat's 10 short of level 3
        server.State.Me.lv = 2;
        var errors = new System.Collections.Generic.List<string>();
        Action<string, LogType> log = (m, t) => { if ((t == LogType.Error || t == LogType.Exception) && m.Contains("Tutorial")) errors.Add(m); };
        EngineLoop.Logged += log;
        try
        {
            var step = CampStep<TutorialKoya1State>(TutorialState.BaseCampKoya1);
            // The camera circles the player, then the guide speaks and points at the build button.
            Assert.True(Until(() => Spoke("いい場所を見つけたよ"), 900), string.Join("\n", errors));
            Assert.Equal(Selifs.Koya1.hajimari.Length, TapThrough());
            var ui = GameObject.Find("UI Root/Camera").transform;
            UICamera.SimulateClick(ui.Find("BaseUI/Build/Button").gameObject);
            Assert.True(Until(() => ui.Find("FacilityBuildBlock").gameObject.activeInHierarchy, 120), string.Join("\n", errors));
            UICamera.SimulateClick(ui.Find("FacilityBuildBlock/Frame/Categories/Category1").gameObject);
            Assert.True(Until(() => Spoke("つくりたいもの"), 300), string.Join("\n", errors));
            Assert.Equal(Selifs.Koya1.kensetsugamen.Length, TapThrough());
            var koya = ui.Find("FacilityBuildBlock").GetComponent<TutorialFacilityBuildBlock>().GetKoyaIcon();
            UICamera.SimulateClick(koya.gameObject);
            Assert.True(Until(() => Spoke("材料とコイン"), 300), string.Join("\n", errors));
            // The line between waits on its own while the cost and coins are pointed out with a long press.
            Assert.Equal(Selifs.Koya1.hitsuyou.Length - 1, TapThrough());
            // Not coins enough: the guide points at the coin button; the shop opens and the guide gives diamonds.
            var coinButton = GameObject.Find("Header/Coin/Button");
            Assert.True(Until(() => coinButton.GetComponentInChildren<Yajirushi2d>() != null, 300), string.Join("\n", errors));
            UICamera.SimulateClick(coinButton);
            Assert.True(Until(() => Spoke("コインと交換"), 300), string.Join("\n", errors));
            int diamonds = Island.Model.User.Instance.Diamond.Value, coins = Island.Model.User.Instance.Coin.Value;
            Assert.Equal(Selifs.Koya1.coinkounyuu.Length - 1, TapThrough());                         // the last waits on the gift
            Assert.True(Until(() => Island.Model.User.Instance.Diamond.Value == diamonds + 10, 300), string.Join("\n", errors));
            // The cheapest offer, confirmed: the coins come when the player closes the notice.
            var cheapest = CoinListBlock.Instance.GetLeastPricedButton();
            Assert.True(Until(() => cheapest.GetComponentInChildren<Yajirushi2d>() != null, 300));
            UICamera.SimulateClick(cheapest.gameObject);
            var ask = Shown<DiamondPopup>();
            UICamera.SimulateClick(ask.popup.positiveButton.gameObject);
            var notice = Shown<Island.UI.TextPopup>();
            Assert.Equal(coins, Island.Model.User.Instance.Coin.Value);
            UICamera.SimulateClick(notice.popup.positiveButton.gameObject);
            Assert.True(Until(() => Island.Model.User.Instance.Coin.Value == coins + 2500, 300), string.Join("\n", errors));
            Assert.Contains(server.Received, r => r.Path == "ShopCoin/purchase");
            // The build list opens again on the mat.
            Assert.True(Until(() => koya.GetComponentInChildren<Yajirushi2d>() != null, 300), string.Join("\n", errors));
            // The mat is placed: its build button, the guide's tips on moving it, then Yes.
            UICamera.SimulateClick(koya.gameObject);
            var build = ui.Find("FacilityBuildDetailBlock/Frame/List/ScrollView/Grid/FacilityBuildDetailNewPlate/Container/Button").gameObject;
            Assert.True(Until(() => build.GetComponentInChildren<Yajirushi2d>() != null, 300), string.Join("\n", errors));
            EngineLoop.Run(20);
            UICamera.SimulateClick(build);
            Island.UI.Base.GridContentBuildingMenu menu = null;
            Assert.True(Until(() => (menu = UnityEngine.Object.FindObjectOfType<Island.UI.Base.GridContentBuildingMenu>()) != null, 120), string.Join("\n", errors));
            Assert.True(Until(() => NaviCharaL.Instance.CurrentState == NaviCharaBase.State.WaitClick, 600), string.Join("\n", errors));
            TapThrough();
            UICamera.SimulateClick(menu.transform.Find("Yes/Button").gameObject);
            Assert.True(Until(() => Spoke("必ず時間がかかる"), 300), string.Join("\n", errors));
            // The mat is under way and its time held until the guide has shown the crystals.
            var grid = UnityEngine.Object.FindObjectOfType<Island.Base.Grid>();
            Assert.True(Until(() => grid.Contents.Values.Any(c => c.Model.obj_id == 1010001), 300), string.Join("\n", errors));
            var mat = grid.Contents.Values.Single(c => c.Model.obj_id == 1010001);
            Assert.Equal(Island.Model.Content.FacilityState.Building, mat.Model.State);
            Assert.True(mat.Model.IsStop && Island.UI.Base.RemainingTime.Instance.IsStop);
            // The guide gives diamonds and points at the crystals: spent, the mat is done at once.
            TapThrough();
            var crystal = Island.UI.Base.RemainingTime.Instance.transform.Find("CrystalButton").gameObject;
            Assert.True(Until(() => crystal.GetComponentInChildren<Yajirushi2d>() != null, 600), string.Join("\n", errors));
            diamonds = Island.Model.User.Instance.Diamond.Value;
            UICamera.SimulateClick(crystal);
            UICamera.SimulateClick(Shown<DiamondPopup>().popup.positiveButton.gameObject);
            Assert.True(Until(() => Spoke("できた"), 600), mat.Model.State + string.Join("\n", errors));
            Assert.Equal(diamonds - 1, Island.Model.User.Instance.Diamond.Value);
            TapThrough();
            // Tapped, the mat gives its experience: level 3; closed, the guide shows level and experience, then reports.
            EngineLoop.Run(30);
            var screen = Island.Base.BaseCamera.Instance.Camera.WorldToScreenPoint(mat.Transform.position);
            // A tap on the player, when he walks in front of the mat, would select him instead.
            Assert.True(Until(() => !Island.Base.BaseCamera.Instance.RaycastThrough("Character", screen, out RaycastHit _), 300));
            Input.SetMouse(screen, true); EngineLoop.Step();
            Input.SetMouse(screen, false); EngineLoop.Run(2);
            Assert.True(Until(() => Island.Model.User.Instance.user_info.lv == 3, 300), mat.Model.State + string.Join("\n", errors));
            var levelup = GameObject.Find("UI Root/Camera/BaseUI/UserLevelUp");
            Assert.True(Until(() => levelup.activeInHierarchy, 300), string.Join("\n", errors));
            UICamera.SimulateClick(levelup.transform.Find("Close/Button").gameObject);
            var model = mat.Model;
            TapThrough();
            Assert.True(Until(() => GameManager.TutorialStateNo == TutorialState.Yashinomi, 600), string.Join("\n", errors));
            var sent = server.Received.Last(r => r.Path == "Tutorial/index");
            Assert.Equal(new[] { "4", model.x_1.ToString() }, new[] { sent.Form["scene"], sent.Form["x"] });
            Assert.Equal(server.State.Camp.Single(c => c.obj_id == 1010001).id, model.id);
            Assert.DoesNotContain(server.Received, r => r.Path.StartsWith("Camp/build"));
            Assert.Empty(errors);
        }
        finally { EngineLoop.Logged -= log; }
    }

    [Fact]
    public void T6_Koya3_step_upgrades_the_mat_and_gives_starter_clothes()
    {
        var server = WithMaster();
        var errors = new System.Collections.Generic.List<string>();
        Action<string, LogType> log = (m, t) => { if ((t == LogType.Error || t == LogType.Exception) && m.Contains("Tutorial")) errors.Add(m); };
        EngineLoop.Logged += log;
        try
        {
            server.State.Me.exp = 280;                                                            // 30 short of level 3
            server.State.Me.lv = 2;
            var step = CampStep<TutorialKoya3State>(TutorialState.BaseCampKoya3);
            // The camera circles the mat, then the guide asks for a long press on it.
            Assert.True(Until(() => Spoke("お疲れ様"), 900), string.Join("\n", errors));
            Assert.Equal(Selifs.Koya3.hajimari.Length, TapThrough());
            var koya = UnityEngine.Object.FindObjectOfType<TutorialGridContentHome>();
            var screen = Island.Base.BaseCamera.Instance.Camera.WorldToScreenPoint(koya.Transform.position);
            Input.SetMouse(screen, true);
            Island.UI.Base.GridContentMovingMenu menu = null;
            Assert.True(Until(() => (menu = UnityEngine.Object.FindObjectOfType<Island.UI.Base.GridContentMovingMenu>()) != null, 90), string.Join("\n", errors));
            Input.SetMouse(screen, false);
            EngineLoop.Run(2);
            // Only the upgrade is offered.
            Assert.False(menu.transform.Find("Rotation/Button").GetComponent<Island.UIButton>().isEnabled);
            UICamera.SimulateClick(menu.transform.Find("Upgrade/Button").gameObject);
            var popup = Shown<Island.UI.Base.BuildConfirmPopup>();
            UICamera.SimulateClick(popup.transform.Find("Frame/Positive").gameObject);
            Assert.True(Until(() => server.State.Camp.Single(c => c.obj_id == 1010001).status == 4, 60), string.Join("\n", errors));
            EngineLoop.FixedDeltaTime = 1f;                                                       // the five minutes' work
            Assert.True(Until(() => koya.Model.State == Island.Model.Content.FacilityState.UpgradeCompletion, 400), koya.Model.State + string.Join("\n", errors));
            EngineLoop.FixedDeltaTime = 1 / 30f;
            // A tap takes the finished hut; the level-up shows and, closed, the guide hands out clothes.
            screen = Island.Base.BaseCamera.Instance.Camera.WorldToScreenPoint(koya.Transform.position);
            Input.SetMouse(screen, true); EngineLoop.Step();
            Input.SetMouse(screen, false); EngineLoop.Run(2);
            var levelup = GameObject.Find("UI Root/Camera/BaseUI/UserLevelUp");
            Assert.True(Until(() => levelup.activeInHierarchy, 300), string.Join("\n", errors));
            UICamera.SimulateClick(levelup.transform.Find("Close/Button").gameObject);
            Assert.True(Until(() => Spoke("すごいや"), 300), string.Join("\n", errors));
            Assert.Equal(Selifs.Koya3.afterupgrade.Length, TapThrough());
            // Five starter clothes, one of each kind, unroll on the scroll; a tap puts it away.
            Assert.True(Until(() => UnityEngine.Object.FindObjectOfType<AvatarGetFx>() != null, 300), string.Join("\n", errors));
            var scroll = UnityEngine.Object.FindObjectOfType<AvatarGetFx>().transform;
            Assert.All(Enumerable.Range(0, 5), i => Assert.NotNull(scroll.Find("makimono/img_avatar" + i).GetComponentsInChildren<Island.UI.ResourceIcon>(true).FirstOrDefault()));
            var ids = (System.Collections.Generic.List<int>)typeof(TutorialKoya3State).GetField("AvatarIds", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(step);
            var kinds = ids.Select(id => Island.Master.Avatar.Get(Island.Master.Item.Get(id).avatar_id).avatar_type).OrderBy(k => k);
            Assert.Equal(new[] { Island.Master.AvatarType.Hat, Island.Master.AvatarType.Accessory, Island.Master.AvatarType.Tops,
                Island.Master.AvatarType.Bottoms, Island.Master.AvatarType.Shoes }, kinds);
            EngineLoop.Run(300);
            Input.SetMouse(new Vector3(320, 568), true); EngineLoop.Step();
            Input.SetMouse(new Vector3(320, 568), false); EngineLoop.Step();
            Assert.True(Until(() => Spoke("服を着替えたい"), 300), string.Join("\n", errors));
            TapThrough();
            // The hut's menu opens by itself with only its avatar button usable: it opens the dressing screen.
            Assert.True(Until(() => Island.UI.Quest.FanMenu.Instance.IsShow, 60), string.Join("\n", errors));
            EngineLoop.Run(20);
            var icons = UnityEngine.Object.FindObjectsOfType<Island.UI.Quest.FanIcon>().Where(i => i.gameObject.activeInHierarchy && i.Model != null).ToArray();
            Assert.Single(icons, i => i.IsEnabled);
            UICamera.SimulateClick(icons.Single(i => i.IsEnabled).transform.Find("Container").gameObject);
            Assert.True(Until(() => Spoke("服やアクセサリー"), 300), string.Join("\n", errors));
            TapThrough();
            var back = UnityEngine.Object.FindObjectOfType<TitlePlate>().transform.Find("Container/BackButton").gameObject;
            EngineLoop.Run(5);
            UICamera.SimulateClick(back);                                                         // 決定: the outfit is kept for the report
            Assert.True(Until(() => Spoke("着替えはバッチリ"), 300), string.Join("\n", errors));
            TapThrough();
            // The gift box: the information button, its gift tab, then back to the camp and the dream note.
            UICamera.SimulateClick(GameObject.Find("UI Root/Camera/BaseUI/Info/Button"));
            var gift = GameObject.Find("UI Root/Camera").transform.Find("InformationBlock/Frame/Buttons/Gift").gameObject;
            Assert.True(Until(() => gift.GetComponentInChildren<Yajirushi2d>() != null, 120), string.Join("\n", errors));
            Assert.False(gift.transform.parent.Find("Friend").GetComponent<Collider>().enabled);
            UICamera.SimulateClick(gift);
            EngineLoop.Run(5);
            UICamera.SimulateClick(back);
            Assert.True(Until(() => Spoke("プレゼントは"), 300), string.Join("\n", errors));
            TapThrough();
            Assert.True(Until(() => GameManager.TutorialStateNo == TutorialState.None, 600), string.Join("\n", errors));
            var report = server.Received.Single(r => r.Path == "Tutorial/index" && r.Form["scene"] == "8");
            Assert.Equal(ids.Select(i => i.ToString()), Enumerable.Range(1, 5).Select(i => report.Form["avatar_id_" + i]));
            Assert.Equal(Island.Model.User.Instance.user_info.avatar.Tops.ToString(), report.Form["ava_tops"]);
            Assert.DoesNotContain(server.Received, r => r.Path == "Avatar/change");
            Assert.Empty(errors);
        }
        finally { EngineLoop.Logged -= log; EngineLoop.FixedDeltaTime = 1 / 30f; }
    }

    [Fact]
    public void T7_Register_step_guide_greets_the_name_then_ends_on_register_done()
    {
        Scene();
        FirstRun();
        var go = new GameObject("TutorialController");
        var step = go.AddComponent<TutorialRegisterState>();
        object over = null;
        step.HelpCallBack = (help, param) => over = param;
        EngineLoop.Step();

        bool named = false;
        go.SendMessage("msgUserInputDone", new Hashtable { { "username", "タロウ" }, { "callback", (Action)(() => named = true) } });
        Assert.True(Until(() => Spoke("タロウ！")));
        Assert.False(named);
        TapNavi();
        Assert.True(named);
        Assert.Equal(NaviCharaBase.State.Hidden, NaviCharaL.Instance.CurrentState);

        go.SendMessage("msgSexstobeSelected", null);
        Assert.True(Until(() => Spoke("男の子？")));
        TapNavi();

        go.SendMessage("msgRegisterDone");
        Assert.True(Until(() => over != null));
        Assert.Same(step, over);
        FirstRun();
    }

    // The register step's reactions show once per run of the app: as at a fresh start.
    static void FirstRun()
    {
        foreach (var f in new[] { "isFirsttime", "isFirsttime2", "isFirsttime3" })
            typeof(TutorialRegisterState).GetField(f, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, true);
    }

    [Fact]
    public void T8_Feature_explanation_shows_its_tips_once()
    {
        Scene();
        CTips.Instance.ClearCache();
        Kinou.ResetPlayerPrefs();
        new GameObject("Kinou").AddComponent<Kinou>();
        var lines = new System.Collections.Generic.List<int>();
        bool done = false;
        Kinou.Explain(Setsumei.kari).Subscribe(t => lines.Add(t.Item1), () => done = true);
        Assert.True(Kinou.IsDone(Setsumei.kari));
        Assert.NotEqual(0, PlayerPrefs.GetInt(Kinou.DONEDONEKEY) & (1 << (int)Setsumei.kari));

        // Each tip stays 5 s before the guide takes a tap.
        Assert.True(Until(() => lines.Count == 1));
        var tip = GameObject.Find("Tutorial_animalGet(Clone)");
        Assert.True(tip != null && tip.activeSelf);
        TapNavi();
        Assert.True(Until(() => lines.Count == 2));
        Assert.False(tip.activeSelf);
        var kari = GameObject.Find("Tutorial_kari(Clone)");
        Assert.True(kari.activeSelf);
        TapNavi();
        Assert.True(Until(() => Spoke("動物に襲われると")));
        Assert.False(kari.activeSelf);
        Assert.Equal(2, TapThrough());
        Assert.True(done);
        Assert.Equal(new[] { 0, 1, 2, 3 }, lines);

        bool again = false;
        Kinou.Explain(Setsumei.kari).Subscribe(_ => again = true, () => { });
        EngineLoop.Run(200);
        Assert.False(again);
    }

    [Fact]
    public void T9_Stage_clear_movie_plays_with_the_party_then_a_tap_returns_to_camp()
    {
        WithMaster();
        const string set = "Prefabs/Quest/Movies/MovieSetClearJungle", tile = "Prefabs/Quest/Maps/lake/lake_1010_1";
        var movieSet = EngineLoop.Prefab(() => {
            var g = new GameObject("MovieSetClearJungle", typeof(Animator), typeof(Island.Movie.MovieSound));
            for (int i = 1; i <= 5; i++) Island.Player.Host.Child(g, "Player0" + i, typeof(Island.Movie.MovieCharacter));
            return g;
        });
        EngineLoop.RegisterBundleAsset(set, _ => movieSet);
        EngineLoop.RegisterBundleAsset(tile, _ => EngineLoop.Prefab(() => new GameObject("lake_1010_1")));
        try
        {
            GlobalObject.Instance.SelectQuestMissionId = 131;
            GlobalObject.Instance.ClearedQuestData = new Island.Model.Quest.StageClear {
                user_list = new[] { 1, 2, 1 }.Select(sex => {
                    var looks = Island.Model.EquippedLooks.Default(sex);
                    return new Island.Model.Quest.StageClear.UserData { user_info = new Island.Model.Friend { looks = looks, avatar = Island.Model.EquippedAvatar.Default(looks) } };
                }).ToArray() };
            GlobalObject.Instance.ClearedQuestData.user_list[2].user_info = GlobalObject.Instance.ClearedQuestData.user_list[0].user_info;
            var ui = Island.Player.Host.UIScene();
            Island.Player.Host.Child(ui, "Camera/ClearMovieText/Frame/Label", typeof(UILabel));
            var tap = Island.Player.Host.Child(ui, "Camera/ClearMovieText/Frame/tapcol", typeof(Island.UIButton), typeof(BoxCollider));
            Island.Player.Host.Child(ui, "Camera/ClearMovieText").AddComponent<Island.UI.ClearMovieText>();

            new GameObject("Movie").AddComponent<Island.Movie.MovieSelector>();
            Animator animator = null;
            Assert.True(Until(() => (animator = UnityEngine.Object.FindObjectOfType<Animator>()) != null && animator.speed == 1, 600));
            Assert.NotNull(GameObject.Find("lake_1010_1(Clone)"));
            // The same player twice stands once: two of the five places are taken.
            var places = Enumerable.Range(1, 5).Select(i => GameObject.Find("MovieSetClearJungle(Clone)/Player0" + i).GetComponentsInChildren<Character>().Length).ToArray();
            Assert.Equal(new[] { 1, 1, 0, 0, 0 }, places);

            // A tap before the closing text shows does nothing.
            UICamera.SimulateClick(tap);
            EngineLoop.Run(5);
            Assert.NotEqual("Base", Application.loadedLevelName);
            Assert.True(Until(() => GameObject.Find("UI Root/Camera/ClearMovieText/Frame/Label") != null, 300));
            Assert.Equal(0f, animator.speed);
            UICamera.SimulateClick(tap);
            Assert.True(Until(() => Application.loadedLevelName == "Base", 60));
        }
        finally
        {
            Pool.ClearTempCacheAll();
        }
    }

    [Fact]
    public void T10_Avatar_capture_shoots_the_icons_not_yet_written()
    {
        World.Reset();
        var server = World.Server();
        var cam = new GameObject("Camera", typeof(Camera));
        new GameObject("Directional light", typeof(Light));
        var ui = Island.Player.Host.UIScene();
        foreach (var b in new[] { "AvatarAll", "AvatarDiff" }) Island.Player.Host.Child(ui, "Camera/Grid/" + b, typeof(Island.UIButton), typeof(BoxCollider));
        var root = Path.Combine(Path.GetTempPath(), "island-avatarcapture-" + Guid.NewGuid().ToString("N"));
        var cwd = Directory.GetCurrentDirectory();
        Directory.SetCurrentDirectory(Directory.CreateDirectory(root).FullName);
        var said = new System.Collections.Generic.List<string>();
        Action<string, LogType> log = (m, _) => said.Add(m);
        EngineLoop.Logged += log;
        try
        {
            new GameObject("AvatarCapture").AddComponent<Island.Tool.AvatarCapture>();
            Assert.True(Until(() => server.Received.Any(r => r.Path == "Top/index")));
            EngineLoop.Run(10);
            // Every icon but the one-piece's is on disk already: the diff run shoots that one only.
            Directory.CreateDirectory("Assets/BundleResources/Images/Item");
            Directory.CreateDirectory("Assets/BundleResources/Images/Hair");
            foreach (var row in Island.Master.DB.Query("select item_id from m_item"))
                if ((int)row["item_id"] != 1071844) File.WriteAllText("Assets/BundleResources/Images/Item/item_" + row["item_id"] + ".png", "");
            File.WriteAllText("Assets/BundleResources/Images/Hair/309000002.png", "");
            UICamera.SimulateClick(GameObject.Find("UI Root/Camera/Grid/AvatarDiff"));
            Assert.True(Until(() => said.Contains("書き出しが終了しました"), 600));
            Assert.True(new FileInfo("Assets/BundleResources/Images/Item/item_1071844.png").Length > 0);
            Assert.Equal(0, new FileInfo("Assets/BundleResources/Images/Item/item_1071001.png").Length);
            // The one-piece is shot from above on a hand-set pose, two of the model's parts hidden.
            var chara = UnityEngine.Object.FindObjectOfType<Character>();
            var mesh = chara.transform.Find("MeshParent/Mesh");
            Assert.False(mesh.GetChild(4).gameObject.activeSelf || mesh.GetChild(5).gameObject.activeSelf);
            Assert.Equal(76.67f, cam.transform.eulerAngles.x, 1);
            Assert.Equal(new Vector3(-0.01129323f, -0.005490202f, -0.2957921f), Island.Util.FindChild(chara.transform, "jt_L_hip").localPosition);
            Assert.Equal(0.02f, chara.transform.position.x, 3);                                  // the girl's body, nudged
        }
        finally
        {
            EngineLoop.Logged -= log;
            Directory.SetCurrentDirectory(cwd);
        }
    }

    [Fact]
    public void T11_Facility_layout_tool_places_a_facility_and_writes_the_layout()
    {
        var server = WithMaster();
        // The camp's name label over a selected facility (the tool selects what it places).
        Island.Player.Host.Prefab("Prefabs/NewUI/Base/GridContentStatus", () => {
            var g = new GameObject("GridContentStatus", typeof(UILabel), typeof(TweenAlpha), typeof(TweenScale));
            g.AddComponent<Island.UI.Base.GridContentStatus>();
            return g;
        });
        Island.Player.Host.UIScene();
        var grid = new GameObject("Grid");
        Island.Player.Host.Child(grid, "GridContents");
        var model = grid.AddComponent<Island.Base.Grid>();
        var eye = new GameObject("BaseCamera");
        Island.Player.Host.Child(eye, "GameObject/Camera", typeof(Camera), typeof(nk_PostFX_FakeHDR));
        eye.AddComponent<Island.Base.BaseCamera>();
        Island.Player.Host.Child(new GameObject("ObjList"), "ScrollPanel/Grid");
        var output = new GameObject("OutputButton", typeof(Island.UIButton), typeof(BoxCollider));
        for (int id = 4010001; id <= 4010009; id++) new GameObject("Facility" + id, typeof(Island.UIButton), typeof(BoxCollider));
        var root = Path.Combine(Path.GetTempPath(), "island-baseinit-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(root);
        var cwd = Directory.GetCurrentDirectory();
        Directory.SetCurrentDirectory(root);
        try
        {
            new GameObject("BaseInit").AddComponent<Island.Tool.BaseInit>();
            Assert.True(Until(() => server.Received.Any(r => r.Path == "Top/index")));
            EngineLoop.Run(10);

            UICamera.SimulateClick(GameObject.Find("Facility4010001"));
            var building = UnityEngine.Object.FindObjectOfType<Island.UI.Base.GridContentBuildingMenu>();
            Assert.NotNull(building);
            UICamera.SimulateClick(building.transform.Find("Yes/Button").gameObject);
            EngineLoop.Run(5);
            var placed = Assert.Single(model.Contents.Values);
            Assert.Equal(4010001, placed.Model.obj_id);

            UICamera.SimulateClick(output);
            var lines = File.ReadAllLines(Path.Combine(root, "Capture/output.txt"));
            Assert.Equal(new[] { placed.Model.x_1 + "\t" + placed.Model.y_1 + "\t4010001\t1" }, lines);
        }
        finally { Directory.SetCurrentDirectory(cwd); }
    }

    [Fact]
    public void T12_Map_capture_shows_each_tile_in_turn_and_shoots_it()
    {
        World.Reset();
        var root = Path.Combine(Path.GetTempPath(), "island-mapcapture-" + Guid.NewGuid().ToString("N"));
        var maps = Path.Combine(root, "Assets/BundleResources/Prefabs/Quest/Maps/sands");
        Directory.CreateDirectory(maps);
        foreach (var f in new[] { "sands_1100_1.prefab", "sands_1100_2.prefab", "sands_1100_1.prefab.meta" }) File.WriteAllText(Path.Combine(maps, f), "");
        foreach (var t in new[] { "sands_1100_1", "sands_1100_2" })
            Pool.commonCache["Prefabs/Quest/Maps/sands/" + t] = EngineLoop.Prefab(() => new GameObject(t));
        var shots = new System.Collections.Generic.List<string>();
        Action<string, LogType> log = (m, _) => { if (m.StartsWith("CaptureScreenshot: ")) shots.Add(m.Substring(19)); };
        var cwd = Directory.GetCurrentDirectory();
        Directory.SetCurrentDirectory(root);
        EngineLoop.Logged += log;
        try
        {
            new GameObject("MapCapture").AddComponent<Island.Tool.MapCapture>();
            Assert.True(Until(() => shots.Count == 1, 40));
            var tiles = UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.name.StartsWith("sands_1100_")).ToList();
            Assert.Single(tiles);
            Assert.Equal(90f, tiles[0].eulerAngles.y, 2);
            Assert.True(Until(() => shots.Count == 2, 40));
            Assert.Single(UnityEngine.Object.FindObjectsOfType<Transform>(), t => t.name.StartsWith("sands_1100_"));
            Assert.Equal(new[] { "Capture/sands_1100_1.png", "Capture/sands_1100_2.png" }, shots.OrderBy(x => x));
            EngineLoop.Run(60);
            Assert.Equal(2, shots.Count);
            Assert.True(Directory.Exists(Path.Combine(root, "Capture")));
        }
        finally
        {
            EngineLoop.Logged -= log;
            Directory.SetCurrentDirectory(cwd);
            Pool.commonCache.Remove("Prefabs/Quest/Maps/sands/sands_1100_1");
            Pool.commonCache.Remove("Prefabs/Quest/Maps/sands/sands_1100_2");
        }
    }

    [Fact]
    public void T13_Debug_popup_saves_a_status_and_applies_the_servers_value()
    {
        World.Reset();
        var server = World.Server();
        Island.Player.Host.UIScene();
        new GameObject("DebugObserver").AddComponent<DebugObserver>();
        var sky = new GameObject("CameraAndSky");
        var popup = new GameObject("DebugPopup", typeof(TweenAlpha), typeof(TweenScale));
        popup.SetActive(false);
        Type button = typeof(Island.UIButton);
        foreach (var b in new[] { "MenuContents/StatusButton", "MenuContents/ItemButton", "MenuContents/SnsButton", "StatusContents/BackButton",
            "ItemContents/SaveButton", "ItemContents/BackButton", "SnsContents/MailButton", "SnsContents/LineButton", "SnsContents/TwitterButton",
            "SnsContents/FacebookButton", "SnsContents/BackButton" })
            Island.Player.Host.Child(popup, "Frame/" + b, button, typeof(BoxCollider));
        foreach (var p in new[] { "Coin", "Diamond", "Lv", "Exp", "Stamina" })
        {
            Island.Player.Host.Child(popup, "Frame/StatusContents/ListPanel/Grid/" + p + "Panel/SaveButton", button, typeof(BoxCollider));
            Island.Player.Host.Child(popup, "Frame/StatusContents/ListPanel/Grid/" + p + "Panel/Value", typeof(UIInput));
        }
        Island.Player.Host.Child(popup, "Frame/ItemContents/ListPanel", typeof(UIScrollView));
        Island.Player.Host.Child(popup, "Frame/ItemContents/ListPanel/Grid", typeof(UIGrid));
        Island.Player.Host.Child(popup, "Frame/ItemContents/AmountInput", typeof(UIInput));
        popup.AddComponent<DebugPopup>();
        popup.SetActive(true);
        EngineLoop.Step();
        Assert.True(GameObject.Find("DebugObserver") == null);
        popup.GetComponent<DebugPopup>().Show(null);
        Assert.False(sky.activeSelf);

        Island.Model.User.Instance.Stamina.Value = 100;
        UICamera.SimulateClick(popup.transform.Find("Frame/MenuContents/StatusButton").gameObject);
        var stamina = popup.transform.Find("Frame/StatusContents/ListPanel/Grid/StaminaPanel/Value").GetComponent<UIInput>();
        Assert.True(popup.transform.Find("Frame/StatusContents").gameObject.activeSelf);
        Assert.Equal("100", stamina.value);

        stamina.value = "9999";
        UICamera.SimulateClick(popup.transform.Find("Frame/StatusContents/ListPanel/Grid/StaminaPanel/SaveButton").gameObject);
        Assert.True(Until(() => Island.Model.User.Instance.Stamina.Value == 500, 300));
        Assert.Equal("500", stamina.value);
        Assert.Contains(server.Received, r => r.Path == "DebugUnity/updateUserStatus" && r.Form["target"] == "stamina" && r.Form["value"] == "9999");
    }

    [Fact]
    public void T14_Developer_test_scenes_ready_their_helpers()
    {
        Scene();
        var dev = new GameObject("Dev");
        dev.AddComponent<IxsarioTest>();
        dev.AddComponent<kinoutest>();
        dev.AddComponent<TestZennelin>();
        dev.AddComponent<TestZennelin2>();
        EngineLoop.Step();
        var made = GameObject.Find("UI Root/Camera/TutorialObjs").GetComponentsInChildren<Transform>(true).Select(t => t.name).ToList();
        Assert.Contains("NaviCharaL", made);
        Assert.Contains("AvatarGetFx", made);
        Assert.Contains("TutorialGetDiaOrCoin", made);

        var errors = new System.Collections.Generic.List<string>();
        var said = 0;
        Action<string, LogType> log = (m, t) => { if (t == LogType.Error) errors.Add(m); if (m == "aaaa") said++; };
        EngineLoop.Logged += log;
        try
        {
            var hoge = new TestZennelin.Hoge();
            hoge.Execute();
            Assert.Equal(new[] { "No events handlers" }, errors);
            hoge.OnTest += () => Debug.Log("aaaa");
            hoge.OnTest += () => Debug.Log("aaaa");
            hoge.Execute();
            Assert.Equal(2, said);
            hoge.Remove();
            hoge.Execute();
            Assert.Equal(2, errors.Count);
        }
        finally { EngineLoop.Logged -= log; }
    }

    [Fact]
    public void Rules_a_halting_line_waits_for_release_and_seen_explanations_outlive_a_restart()
    {
        Scene();
        var navi = NaviCharaL.Instance;
        int clicks = 0;
        navi.WhenClickedAfterSpeakDone.Subscribe(_ => clicks++);
        bool spoken = false;
        navi.ShowAndSpeak(new Navi(Bird.Anime.SameAsBefore).Selif, Bird.Anime.SameAsBefore).Subscribe(() => spoken = true);
        Assert.True(spoken);
        Assert.Equal(NaviCharaBase.State.Halt, navi.CurrentState);
        TapNavi();
        Assert.Equal(0, clicks);
        navi.ReleaseHaltState();
        Assert.Equal(1, clicks);
        navi.ReleaseHaltState();
        Assert.Equal(1, clicks);

        // Without a controller nobody hears a step's message.
        Assert.False(TutorialController.BroadcastMessage("msgRegisterDone"));

        Kinou.ResetPlayerPrefs();
        new GameObject("Kinou").AddComponent<Kinou>();
        Kinou.DoneDone(Setsumei.gomi);
        EngineLoop.Reset(true);
        Kinou.donedone = 0;
        Assert.False(Setsumei.gomi.IsDone());
        new GameObject("Kinou").AddComponent<Kinou>();
        Assert.True(Setsumei.gomi.IsDone());
        Assert.False(Setsumei.kari.IsDone());
    }

    [Fact]
    public void T15_Kiosk_display_rows_imported_are_found_by_item()
    {
        Island.Master.KioskDisplay.import(JsonMapper.ToObject(
            "[{\"id\":1,\"item_id\":1001,\"amount\":3,\"price\":120},{\"id\":2,\"item_id\":1002,\"amount\":1,\"price\":80}]"));
        Assert.Equal(2, Island.Master.KioskDisplay.Items.Count);
        var row = Island.Master.KioskDisplay.Get(1002);
        Assert.Equal(2, row.id);
        Assert.Equal(80, row.price);
    }
}
