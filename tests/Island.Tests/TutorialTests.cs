/*
 * Drives the game's tutorial frame by frame against a fake game server, using simulated clicks,
 * touches and mouse presses, and asserts on the guide character's state, the scenes loaded and the
 * requests the server received. Until bounds every wait in frames; Spoke, TapThrough and Step<T>
 * read the guide and the controller, and all the step methods build on them. NewInstall resets the
 * world and the register step's static flags, then passes the title. Question, Register, Quest1,
 * Koya1, Yashinomi and Koya3 must run in that order, because each step starts from what the one
 * before it left. The other facts load developer scenes, switching the working directory and log
 * handlers for the duration and restoring them in finally blocks.
 */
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

public partial class TutorialTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for each fact and disposes it afterwards, so these resets run
    /// after every test, whether it passed or failed.
    /// </summary>
    public void Dispose()
    {
        // The controller's tween defaults and the step number outlive a test; later tests expect the usual ones.
        DG.Tweening.DOTween.defaultAutoKill = true;
        GameManager.TutorialStateNo = TutorialState.None;
    }

    /// <summary>
    /// Every wait in this class counts frames rather than time, with 900 frames as the default
    /// budget. Callers assert on the returned bool, so a stalled condition fails at the exact wait
    /// where it stalled.
    /// </summary>
    static bool Until(Func<bool> cond, int frames = 900) => EngineLoop.RunUntil(cond, frames);

    static string NaviText => NaviCharaL.Instance.Text;

    // The guide has typed its line out and waits for a tap.
    static bool Spoke(string part) => NaviCharaL.Instance.CurrentState == NaviCharaBase.State.WaitClick && NaviText.Contains(part);

    /// <summary>
    /// A UI click on the guide's own object advances a line that waits for a tap. The Rules test
    /// shows that the same click does nothing while a line halts.
    /// </summary>
    static void TapNavi() => UICamera.SimulateClick(NaviCharaL.Instance.gameObject);

    // A bare UI scene, opened after the start has downloaded its data.
    static GameObject Scene()
    {
        // WithMaster resets the world first, so a bare scene never carries state over from an
        // earlier test.
        WithMaster();
        return Island.Player.Host.UIScene();
    }

    // Taps through the guide's lines until it hides.
    static int TapThrough()
    {
        // Counts the taps given, so callers can compare the result with the length of a script's
        // line array.
        int lines = 0;
        // Each pass waits up to 300 frames for the guide to wait on a tap, and the loop ends when
        // none comes. A line that halts on its own instead of waiting ends the count early, which
        // is why Koya1 expects one line fewer than its script in two places.
        while (Until(() => NaviCharaL.Instance.CurrentState == NaviCharaBase.State.WaitClick, 300))
        {
            lines++;
            TapNavi();
            // Checked straight after the tap. Once the click hides the guide there is no next
            // line, so the loop stops at once instead of spending another 300 frames waiting.
            if (NaviCharaL.Instance.CurrentState == NaviCharaBase.State.Hidden) break;
        }
        return lines;
    }

    // The master data downloaded, as the start does before any step.
    static GameServer.Server WithMaster()
    {
        // Everything is reset before the server is created, so the download starts from nothing.
        World.Reset();
        var server = World.Server();
        World.Download();
        // The server is returned so callers can inspect the requests it received and the state it
        // holds.
        return server;
    }

    // A new install launched and its title tapped: the tutorial's first step.
    static GameServer.Server NewInstall()
    {
        World.Reset();
        var server = World.Server();
        // The server's state is replaced with a new-install state built from its own master data
        // before anything launches.
        server.State = GameServer.State.NewInstall(server.Master);
        // The register step's reaction flags are static and would otherwise stay false after an
        // earlier test in the same process.
        FirstRun();
        World.ThroughTitle("TutorialQuestion");
        return server;
    }

    // Each step starts from what the steps before it leave, played by taps from the title.
    [Fact]
    public void T2_Question_step_flies_over_the_island_then_the_guide_greets_and_ends() { NewInstall(); Question(); }

    /// <summary>
    /// Each fact replays every earlier step from a new install, so a failure in an early step also
    /// fails every later fact. The server is passed along because Register, Quest1 and Koya1 check
    /// what it holds or received.
    /// </summary>
    [Fact]
    public void T7_Register_step_guide_greets_the_name_then_ends_on_register_done() { var s = NewInstall(); Question(); Register(s); }

    [Fact]
    public void T3_First_quest_step_gathers_and_goes_home() { var s = NewInstall(); Question(); Register(s); Quest1(s); }

    [Fact]
    public void T4_Koya1_step_builds_the_mat_and_buys_coins() { var s = NewInstall(); Question(); Register(s); Quest1(s); Koya1(s); }

    [Fact]
    public void T5_Yashinomi_step_finds_and_eats_the_coconut()
    {
        // Ends once the controller reaches BaseCampKoya2 and scene 5 has been reported.
        var s = NewInstall(); Question(); Register(s); Quest1(s); Koya1(s); Yashinomi(s);
    }

    [Fact]
    public void T1_T6_A_new_user_taps_from_the_title_through_every_step_the_last_Koya3_to_the_camp()
    {
        var server = NewInstall();
        Question();
        Register(server);
        Quest1(server);
        Koya1(server);
        Yashinomi(server);
        // Koya2 has no scene of its own: the data is refreshed, steps 6 and 7 reported, then Koya3 opens in the camp.
        Koya3(server);
        // Requires exactly one Tutorial/index report per scene, from 1 to 8, in order and with no
        // repeats. Quest1 checks scene 3, Koya1 scene 4, Yashinomi scene 5 and Koya3 scene 8 along
        // the way.
        Assert.Equal(Enumerable.Range(1, 8).Select(i => i.ToString()), server.Received.Where(r => r.Path == "Tutorial/index").Select(r => r.Form["scene"]));
        // The last step over, the camp opens without a step.
        Assert.True(Until(() => Application.loadedLevelName == "Base", 300));
        // Step<T> finds the live step as a TutorialStateBase component on the controller, so
        // having none means no step is running.
        Assert.Null(UnityEngine.Object.FindObjectOfType<TutorialController>().GetComponent<TutorialStateBase>());
    }

    // The fly-over, then the guide greets; its last line ends the step.
    static void Question()
    {
        // The controller is read from the step's own object and kept, so the removal of the step
        // component can be checked after the step ends.
        var controller = Step<TutorialQuestionState>().GetComponent<TutorialController>();
        Assert.True(Until(() => Spoke("ようこそ"), 1200));
        // The true argument includes inactive labels. The first one must already show the title
        // text while the fly-over runs.
        Assert.Equal("トゥモローアイランド", BrushFx.Instance.GetComponentsInChildren<UILabel>(true)[0].text);
        var view = TutorialQuestCameraWork.Instance.mainquestcameraparent.position;
        // The camera parent must sit within 0.01 of (0, 1, 25). The actual position is passed as
        // the message, so a failure shows where it stopped.
        Assert.True((view - new Vector3(0, 1, 25)).magnitude < 0.01f, view.ToString());

        // Every line of the question script is tapped exactly once, so the tap count equals the
        // script's length.
        Assert.Equal(Selifs.Question.selif.Length, TapThrough());
        // The order matters: the step number changes first, then the step component goes, and then
        // the Register scene loads.
        Assert.True(Until(() => GameManager.TutorialStateNo == TutorialState.Register, 300));
        Assert.True(controller.GetComponent<TutorialQuestionState>() == null);
        Assert.True(Until(() => Application.loadedLevelName == "Register", 300));
    }

    // The step that the game manager's controller adds once the step's scene is loaded.
    static T Step<T>() where T : TutorialStateBase
    {
        var controller = UnityEngine.Object.FindObjectOfType<TutorialController>();                  // the game manager's
        // The component is polled because the controller adds it only after the step's scene has
        // loaded. The wait is bounded at 600 frames.
        Assert.True(Until(() => controller.GetComponent<T>() != null, 600));
        return controller.GetComponent<T>();
    }

    // A shown popup of type T, once its buttons are wired.
    static T Shown<T>() where T : MonoBehaviour, IFragment
    {
        T p = null;
        // p is assigned inside the condition, so the popup that satisfied it is the one returned.
        // IsShow skips instances that exist but are hidden, and the wait uses Until's default of
        // 900 frames.
        Assert.True(Until(() => (p = UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault(x => x.IsShow)) != null));
        // Twenty more frames pass before a caller clicks any of the popup's buttons.
        EngineLoop.Run(20);
        return p;
    }

    // Koya1: the mat is built, coins bought, the mat finished with crystals and tapped.
    static void Koya1(GameServer.Server server)
    {
        // Collects every error or exception log whose message contains "Tutorial". The collected
        // messages are joined into the failure text of each wait, so a stalled wait shows what the
        // tutorial logged.
        var errors = new System.Collections.Generic.List<string>();
        Action<string, LogType> log = (m, t) => { if ((t == LogType.Error || t == LogType.Exception) && m.Contains("Tutorial")) errors.Add(m); };
        // The handler is removed in finally, so it cannot keep collecting into this list during
        // later tests.
        EngineLoop.Logged += log;
        try
        {
            Step<TutorialKoya1State>();
            // The camera circles the player, then the guide speaks and points at the build button.
            Assert.True(Until(() => Spoke("いい場所を見つけたよ"), 900), string.Join("\n", errors));
            Assert.Equal(Selifs.Koya1.hajimari.Length, TapThrough());
            // Every later Find in this step is relative to the UI camera.
            var ui = GameObject.Find("UI Root/Camera").transform;
            UICamera.SimulateClick(ui.Find("BaseUI/Build/Button").gameObject);
            Assert.True(Until(() => ui.Find("FacilityBuildBlock").gameObject.activeInHierarchy, 120), string.Join("\n", errors));
            UICamera.SimulateClick(ui.Find("FacilityBuildBlock/Frame/Categories/Category1").gameObject);
            Assert.True(Until(() => Spoke("つくりたいもの"), 300), string.Join("\n", errors));
            Assert.Equal(Selifs.Koya1.kensetsugamen.Length, TapThrough());
            // The hut icon is kept because it is clicked twice: once to see the cost, and again
            // after the coins arrive.
            var koya = ui.Find("FacilityBuildBlock").GetComponent<TutorialFacilityBuildBlock>().GetKoyaIcon();
            UICamera.SimulateClick(koya.gameObject);
            Assert.True(Until(() => Spoke("材料とコイン"), 300), string.Join("\n", errors));
            // The line between waits on its own while the cost and coins are pointed out with a long press.
            Assert.Equal(Selifs.Koya1.hitsuyou.Length - 1, TapThrough());
            // The guide points at the coin button; the shop opens and the guide gives diamonds.
            var coinButton = GameObject.Find("Header/Coin/Button");
            // A Yajirushi2d under a control is how these steps detect that the guide is pointing
            // at it. Each such wait checks for the arrow before clicking.
            Assert.True(Until(() => coinButton.GetComponentInChildren<Yajirushi2d>() != null, 300), string.Join("\n", errors));
            UICamera.SimulateClick(coinButton);
            Assert.True(Until(() => Spoke("コインと交換"), 300), string.Join("\n", errors));
            // Both balances are read before the gift and the purchase. For example, starting from
            // 0 diamonds and 0 coins, the checks expect 10 diamonds and then 2500 coins.
            int diamonds = Island.Model.User.Instance.Diamond.Value, coins = Island.Model.User.Instance.Coin.Value;
            Assert.Equal(Selifs.Koya1.coinkounyuu.Length - 1, TapThrough());                         // the last waits on the gift
            Assert.True(Until(() => Island.Model.User.Instance.Diamond.Value == diamonds + 10, 300), string.Join("\n", errors));
            // The cheapest offer, confirmed: the coins come when the player closes the notice.
            var cheapest = CoinListBlock.Instance.GetLeastPricedButton();
            Assert.True(Until(() => cheapest.GetComponentInChildren<Yajirushi2d>() != null, 300));
            UICamera.SimulateClick(cheapest.gameObject);
            // Confirming the diamond popup brings up a notice.
            var ask = Shown<DiamondPopup>();
            UICamera.SimulateClick(ask.popup.positiveButton.gameObject);
            var notice = Shown<Island.UI.TextPopup>();
            // At this point the coins have not been credited yet. Only after the notice's OK does
            // Coin reach coins + 2500.
            Assert.Equal(coins, Island.Model.User.Instance.Coin.Value);
            UICamera.SimulateClick(notice.popup.positiveButton.gameObject);
            Assert.True(Until(() => Island.Model.User.Instance.Coin.Value == coins + 2500, 300), string.Join("\n", errors));
            // The purchase must have gone through the server as a ShopCoin/purchase request.
            Assert.Contains(server.Received, r => r.Path == "ShopCoin/purchase");
            // The build list opens again on the mat.
            Assert.True(Until(() => koya.GetComponentInChildren<Yajirushi2d>() != null, 300), string.Join("\n", errors));
            // The mat is placed: its build button, the guide's tips on moving it, then Yes.
            UICamera.SimulateClick(koya.gameObject);
            // This is the build button on the detail plate for the new facility. It is clicked
            // only after the guide's arrow shows on it.
            var build = ui.Find("FacilityBuildDetailBlock/Frame/List/ScrollView/Grid/FacilityBuildDetailNewPlate/Container/Button").gameObject;
            Assert.True(Until(() => build.GetComponentInChildren<Yajirushi2d>() != null, 300), string.Join("\n", errors));
            // Twenty frames are given to the detail block, just as Shown does for popups.
            EngineLoop.Run(20);
            UICamera.SimulateClick(build);
            Island.UI.Base.GridContentBuildingMenu menu = null;
            // menu is assigned inside the condition, so its Yes button can be clicked once the
            // guide's tips are tapped through.
            Assert.True(Until(() => (menu = UnityEngine.Object.FindObjectOfType<Island.UI.Base.GridContentBuildingMenu>()) != null, 120), string.Join("\n", errors));
            // The number of tip lines is not asserted; the step only needs them tapped away before
            // Yes.
            Assert.True(Until(() => NaviCharaL.Instance.CurrentState == NaviCharaBase.State.WaitClick, 600), string.Join("\n", errors));
            TapThrough();
            UICamera.SimulateClick(menu.transform.Find("Yes/Button").gameObject);
            Assert.True(Until(() => Spoke("必ず時間がかかる"), 300), string.Join("\n", errors));
            // The mat is under way and its time held until the guide has shown the crystals.
            var grid = UnityEngine.Object.FindObjectOfType<Island.Base.Grid>();
            // The mat is the grid content whose obj_id is 1010001. Single then requires that
            // exactly one exists.
            Assert.True(Until(() => grid.Contents.Values.Any(c => c.Model.obj_id == 1010001), 300), string.Join("\n", errors));
            var mat = grid.Contents.Values.Single(c => c.Model.obj_id == 1010001);
            Assert.Equal(Island.Model.Content.FacilityState.Building, mat.Model.State);
            // Both the model and the shared remaining-time display must be stopped.
            Assert.True(mat.Model.IsStop && Island.UI.Base.RemainingTime.Instance.IsStop);
            // The guide gives diamonds and points at the crystals: spent, the mat is done at once.
            TapThrough();
            var crystal = Island.UI.Base.RemainingTime.Instance.transform.Find("CrystalButton").gameObject;
            Assert.True(Until(() => crystal.GetComponentInChildren<Yajirushi2d>() != null, 600), string.Join("\n", errors));
            // Diamonds are read again here because the guide's gift in the preceding lines changed
            // the balance. The spend is then checked as exactly one.
            diamonds = Island.Model.User.Instance.Diamond.Value;
            UICamera.SimulateClick(crystal);
            UICamera.SimulateClick(Shown<DiamondPopup>().popup.positiveButton.gameObject);
            // The mat's state is prefixed to the failure text, so a stall shows how far the
            // building got.
            Assert.True(Until(() => Spoke("できた"), 600), mat.Model.State + string.Join("\n", errors));
            Assert.Equal(diamonds - 1, Island.Model.User.Instance.Diamond.Value);
            TapThrough();
            // Tapped, the mat gives its experience: level 2; closed, the guide shows level and experience, then reports.
            EngineLoop.Run(30);
            // TapAt converts the mat's world position through the camp camera and waits until no
            // character stands in the way.
            TapAt(Island.Base.BaseCamera.Instance.Camera, mat.Transform.position);
            Assert.True(Until(() => Island.Model.User.Instance.user_info.lv == 2, 300), mat.Model.State + string.Join("\n", errors));
            var levelup = GameObject.Find("UI Root/Camera/BaseUI/UserLevelUp");
            Assert.True(Until(() => levelup.activeInHierarchy, 300), string.Join("\n", errors));
            UICamera.SimulateClick(levelup.transform.Find("Close/Button").gameObject);
            // The model is kept so its x_1 and id can be compared with the report and the server's
            // camp once the step has ended.
            var model = mat.Model;
            TapThrough();
            Assert.True(Until(() => GameManager.TutorialStateNo == TutorialState.Yashinomi, 600), string.Join("\n", errors));
            var sent = server.Received.Last(r => r.Path == "Tutorial/index");
            // The scene-4 report carries the mat's x_1 as its x field.
            Assert.Equal(new[] { "4", model.x_1.ToString() }, new[] { sent.Form["scene"], sent.Form["x"] });
            // The server's camp must hold exactly one 1010001 row, with the same id as the
            // client's model.
            Assert.Equal(server.State.Camp.Single(c => c.obj_id == 1010001).id, model.id);
            // The mat reached the server without any Camp/build request.
            Assert.DoesNotContain(server.Received, r => r.Path.StartsWith("Camp/build"));
            // Any tutorial error logged during the step fails it, even if every wait passed.
            Assert.Empty(errors);
        }
        finally { EngineLoop.Logged -= log; }
    }

    // Koya3: the mat upgraded, starter clothes given and put on, the gift box shown.
    static void Koya3(GameServer.Server server)
    {
        var errors = new System.Collections.Generic.List<string>();
        Action<string, LogType> log = (m, t) => { if ((t == LogType.Error || t == LogType.Exception) && m.Contains("Tutorial")) errors.Add(m); };
        EngineLoop.Logged += log;
        try
        {
            // The step is kept because its private AvatarIds list is read by reflection further
            // down.
            var step = Step<TutorialKoya3State>();
            // The camera circles the mat, then the guide asks for a long press on it.
            Assert.True(Until(() => Spoke("お疲れ様"), 900), string.Join("\n", errors));
            Assert.Equal(Selifs.Koya3.hajimari.Length, TapThrough());
            var koya = UnityEngine.Object.FindObjectOfType<TutorialGridContentHome>();
            var screen = Island.Base.BaseCamera.Instance.Camera.WorldToScreenPoint(koya.Transform.position);
            // Holding the mouse down until the moving menu appears is a long press, bounded at 90
            // frames. It is released only after the menu is found.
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
            // The server's camp row for the mat must reach status 4 within 60 frames of
            // confirming.
            Assert.True(Until(() => server.State.Camp.Single(c => c.obj_id == 1010001).status == 4, 60), string.Join("\n", errors));
            // With each fixed step counted as one second, 400 frames cover 400 s, which is more
            // than the 300 s of work. The step length goes back to 1/30 straight after, and again
            // in finally in case the wait fails.
            EngineLoop.FixedDeltaTime = 1f;                                                       // the five minutes' work
            Assert.True(Until(() => koya.Model.State == Island.Model.Content.FacilityState.UpgradeCompletion, 400), koya.Model.State + string.Join("\n", errors));
            EngineLoop.FixedDeltaTime = 1 / 30f;
            // A tap takes the finished hut; the level-up shows and, closed, the guide hands out clothes.
            TapAt(Island.Base.BaseCamera.Instance.Camera, koya.Transform.position);
            var levelup = GameObject.Find("UI Root/Camera/BaseUI/UserLevelUp");
            Assert.True(Until(() => levelup.activeInHierarchy, 300), string.Join("\n", errors));
            UICamera.SimulateClick(levelup.transform.Find("Close/Button").gameObject);
            Assert.True(Until(() => Spoke("すごいや"), 300), string.Join("\n", errors));
            Assert.Equal(Selifs.Koya3.afterupgrade.Length, TapThrough());
            // Five starter clothes, one of each kind, unroll on the scroll; a tap puts it away.
            Assert.True(Until(() => UnityEngine.Object.FindObjectOfType<AvatarGetFx>() != null, 300), string.Join("\n", errors));
            var scroll = UnityEngine.Object.FindObjectOfType<AvatarGetFx>().transform;
            // Slots img_avatar0 to img_avatar4 must each hold a ResourceIcon; inactive icons count
            // too.
            Assert.All(Enumerable.Range(0, 5), i => Assert.NotNull(scroll.Find("makimono/img_avatar" + i).GetComponentsInChildren<Island.UI.ResourceIcon>(true).FirstOrDefault()));
            // Reads the step's private instance field by name. If the field were renamed, GetField
            // would return null and the call would throw.
            var ids = (System.Collections.Generic.List<int>)typeof(TutorialKoya3State).GetField("AvatarIds", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(step);
            // Each id is mapped from item to avatar to avatar type, then sorted by enum value. The
            // expected list must therefore be in the enum's order, and it matches only if there is
            // exactly one of each of the five kinds.
            var kinds = ids.Select(id => Island.Master.Avatar.Get(Island.Master.Item.Get(id).avatar_id).avatar_type).OrderBy(k => k);
            Assert.Equal(new[] { Island.Master.AvatarType.Hat, Island.Master.AvatarType.Accessory, Island.Master.AvatarType.Tops,
                Island.Master.AvatarType.Bottoms, Island.Master.AvatarType.Shoes }, kinds);
            // Three hundred frames pass before the tap that puts the scroll away.
            EngineLoop.Run(300);
            // A press and a release at the same point, one frame each.
            Input.SetMouse(new Vector3(320, 568), true); EngineLoop.Step();
            Input.SetMouse(new Vector3(320, 568), false); EngineLoop.Step();
            Assert.True(Until(() => Spoke("服を着替えたい"), 300), string.Join("\n", errors));
            TapThrough();
            // The hut's menu opens by itself with only its avatar button usable: it opens the dressing screen.
            Assert.True(Until(() => Island.UI.Quest.FanMenu.Instance.IsShow, 60), string.Join("\n", errors));
            EngineLoop.Run(20);
            // The same filter as Icons(): the icon must be active in the hierarchy and have a
            // model.
            var icons = UnityEngine.Object.FindObjectsOfType<Island.UI.Quest.FanIcon>().Where(i => i.gameObject.activeInHierarchy && i.Model != null).ToArray();
            // Exactly one icon may be enabled, and that icon is the one clicked.
            Assert.Single(icons, i => i.IsEnabled);
            UICamera.SimulateClick(icons.Single(i => i.IsEnabled).transform.Find("Container").gameObject);
            Assert.True(Until(() => Spoke("服やアクセサリー"), 300), string.Join("\n", errors));
            TapThrough();
            // The back button is found once and reused later to leave the information block.
            var back = UnityEngine.Object.FindObjectOfType<TitlePlate>().transform.Find("Container/BackButton").gameObject;
            EngineLoop.Run(5);
            UICamera.SimulateClick(back);                                                         // 決定: the outfit is kept for the report
            Assert.True(Until(() => Spoke("着替えはバッチリ"), 300), string.Join("\n", errors));
            TapThrough();
            // The gift box: the information button, its gift tab, then back to the camp and the dream note.
            UICamera.SimulateClick(GameObject.Find("UI Root/Camera/BaseUI/Info/Button"));
            var gift = GameObject.Find("UI Root/Camera").transform.Find("InformationBlock/Frame/Buttons/Gift").gameObject;
            Assert.True(Until(() => gift.GetComponentInChildren<Yajirushi2d>() != null, 120), string.Join("\n", errors));
            // The Friend tab's collider is off, so only the gift tab can be clicked.
            Assert.False(gift.transform.parent.Find("Friend").GetComponent<Collider>().enabled);
            UICamera.SimulateClick(gift);
            var box = gift.transform.parent.parent.Find("List");                                 // the gifts, one a row: a tap receives it
            Assert.True(Until(() => box.Find("おわびのダイヤ") != null, 60), string.Join("\n", errors));
            // The gift's icon must show its DiamondCoin sub-part.
            Assert.True(box.Find("おわびのダイヤ").GetComponentInChildren<Island.UI.ResourceIcon>().transform.Find("Container/SubComponents/DiamondCoin").gameObject.activeSelf);
            int diamonds = Island.Model.User.Instance.Diamond.Value;
            UICamera.SimulateClick(box.Find("おわびのダイヤ").gameObject);
            // Receiving the gift must add exactly 5 diamonds and empty the server's gift list in
            // the same wait.
            Assert.True(Until(() => Island.Model.User.Instance.Diamond.Value == diamonds + 5 && server.State.Gifts.Count == 0, 60), string.Join("\n", errors));
            UICamera.SimulateClick(back);
            Assert.True(Until(() => Spoke("プレゼントは"), 300), string.Join("\n", errors));
            TapThrough();
            // The tutorial is over when the step number returns to None.
            Assert.True(Until(() => GameManager.TutorialStateNo == TutorialState.None, 600), string.Join("\n", errors));
            // Single fails if scene 8 was reported more than once.
            var report = server.Received.Single(r => r.Path == "Tutorial/index" && r.Form["scene"] == "8");
            // avatar_id_1 to avatar_id_5 must carry the step's AvatarIds in their original order.
            Assert.Equal(ids.Select(i => i.ToString()), Enumerable.Range(1, 5).Select(i => report.Form["avatar_id_" + i]));
            // The outfit travels inside the report as ava_tops, with no separate Avatar/change
            // request.
            Assert.Equal(Island.Model.User.Instance.user_info.avatar.Tops.ToString(), report.Form["ava_tops"]);
            Assert.DoesNotContain(server.Received, r => r.Path == "Avatar/change");
            Assert.Empty(errors);
        }
        finally { EngineLoop.Logged -= log; EngineLoop.FixedDeltaTime = 1 / 30f; }
    }

    // Register: name, sex and looks; the guide answers each once and the wizard waits on it; confirmed, the first quest.
    static void Register(GameServer.Server server)
    {
        var ui = GameObject.Find("UI Root/Camera").transform;
        EngineLoop.Step();                                                                      // the wizard starts
        // Setting the input's value directly takes the place of typing.
        ui.Find("NameInput/Input").GetComponent<UIInput>().value = "タロウ";
        UICamera.SimulateClick(ui.Find("NameInput/OK").gameObject);
        Assert.True(Until(() => Spoke("タロウ！")));
        // The sex prompt stays hidden until the guide has answered the name.
        Assert.False(ui.Find("SexNotice").gameObject.activeInHierarchy);
        TapThrough();
        Assert.True(Until(() => Spoke("男の子？"), 300));
        TapThrough();
        Assert.True(Until(() => ui.Find("SexNotice").gameObject.activeInHierarchy, 300));
        // The tap lands slightly left of and above the model's origin, converted through the main
        // camera.
        TapAt(Camera.main, GameObject.Find("Man").transform.position + new Vector3(-0.1f, 0.5f, 0));
        Assert.True(Until(() => ui.Find("SexConfirm").gameObject.activeInHierarchy, 120));
        UICamera.SimulateClick(ui.Find("SexConfirm/Yes").gameObject);
        Assert.True(Until(() => Spoke("どんな目や"), 300));
        TapThrough();
        Assert.True(Until(() => ui.Find("Next").gameObject.activeInHierarchy, 300));
        UICamera.SimulateClick(ui.Find("Next").gameObject);
        // Next asks for confirmation in a text popup, and its OK finishes registration.
        UICamera.SimulateClick(Shown<Island.UI.TextPopup>().popup.positiveButton.gameObject);
        Assert.True(Until(() => GameManager.TutorialStateNo == TutorialState.Quest1, 300));
        // The name typed earlier must have reached the server's user.
        Assert.Equal("タロウ", server.State.Me.name);
    }

    static void TapAt(Camera camera, Vector3 world)
    {
        // World-to-screen conversion through whichever camera the caller passes in.
        var screen = camera.WorldToScreenPoint(world);
        // In the camp, a tap on the player walking in front would select him instead.
        Assert.True(Until(() => Island.Base.BaseCamera.Instance == null || !Island.Base.BaseCamera.Instance.RaycastThrough("Character", screen, out RaycastHit _), 300));
        // The press lasts one frame, and the release is followed by two frames so the tap is
        // handled.
        Input.SetMouse(screen, true); EngineLoop.Step();
        Input.SetMouse(screen, false); EngineLoop.Run(2);
    }

    // The register step's reactions show once per run of the app: as at a fresh start.
    static void FirstRun()
    {
        // Each named private static field is set to true. A missing name would make GetField
        // return null and SetValue throw.
        foreach (var f in new[] { "isFirsttime", "isFirsttime2", "isFirsttime3" })
            typeof(TutorialRegisterState).GetField(f, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, true);
    }

    [Fact]
    public void T8_Feature_explanation_shows_its_tips_once()
    {
        // A bare scene with master data gives the explanation a guide to speak through.
        Scene();
        CTips.Instance.ClearCache();
        // The done flags live in player prefs and would otherwise carry over from earlier runs.
        Kinou.ResetPlayerPrefs();
        // Explain is static but relies on a Kinou component in the scene.
        new GameObject("Kinou").AddComponent<Kinou>();
        var lines = new System.Collections.Generic.List<int>();
        bool done = false;
        // Item1 of each value is recorded, and completion sets done.
        Kinou.Explain(Setsumei.kari).Subscribe(t => lines.Add(t.Item1), () => done = true);
        // The explanation counts as done as soon as it is requested, before any tip shows. The
        // flag is the bit at kari's enum value in the int stored under DONEDONEKEY.
        Assert.True(Kinou.IsDone(Setsumei.kari));
        Assert.NotEqual(0, PlayerPrefs.GetInt(Kinou.DONEDONEKEY) & (1 << (int)Setsumei.kari));

        // Each tip stays 5 s before the guide takes a tap.
        Assert.True(Until(() => lines.Count == 1));
        // The first tip prefab's clone must be active while the first value is the latest one.
        var tip = GameObject.Find("Tutorial_animalGet(Clone)");
        Assert.True(tip != null && tip.activeSelf);
        TapNavi();
        Assert.True(Until(() => lines.Count == 2));
        // Tapping hides the first tip before the second one shows.
        Assert.False(tip.activeSelf);
        var kari = GameObject.Find("Tutorial_kari(Clone)");
        Assert.True(kari.activeSelf);
        TapNavi();
        Assert.True(Until(() => Spoke("動物に襲われると")));
        Assert.False(kari.activeSelf);
        // Two lines after the tips, which completes the explanation.
        Assert.Equal(2, TapThrough());
        Assert.True(done);
        // Four values in order, 0 to 3.
        Assert.Equal(new[] { 0, 1, 2, 3 }, lines);

        bool again = false;
        // A second request for an explanation already done emits nothing within 200 frames.
        Kinou.Explain(Setsumei.kari).Subscribe(_ => again = true, () => { });
        EngineLoop.Run(200);
        Assert.False(again);
    }

    [Fact]
    public void T10_Avatar_capture_shoots_the_icons_not_yet_written()
    {
        var server = WithMaster();
        // Guid "N" formatting gives a unique folder name without hyphens for each run.
        var root = Path.Combine(Path.GetTempPath(), "island-avatarcapture-" + Guid.NewGuid().ToString("N"));
        var cwd = Directory.GetCurrentDirectory();
        // The capture tool writes under relative Assets paths, so these land in the temporary
        // folder. The previous directory is restored in finally.
        Directory.SetCurrentDirectory(Directory.CreateDirectory(root).FullName);
        var said = new System.Collections.Generic.List<string>();
        // Every log message is kept, so the tool's end message can be waited on.
        Action<string, LogType> log = (m, _) => said.Add(m);
        EngineLoop.Logged += log;
        try
        {
            Application.LoadLevel("AvatarCapture");
            var cam = GameObject.Find("Camera");
            // The scene is ready once it has asked the server for Top/index.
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
            // Only the missing icon is written with content.
            Assert.True(new FileInfo("Assets/BundleResources/Images/Item/item_1071844.png").Length > 0);
            // An icon that already existed is left at zero length, which shows it was not shot
            // again.
            Assert.Equal(0, new FileInfo("Assets/BundleResources/Images/Item/item_1071001.png").Length);
            // The one-piece is shot from above on a hand-set pose, two of the model's parts hidden.
            var chara = UnityEngine.Object.FindObjectOfType<Character>();
            var mesh = chara.transform.Find("MeshParent/Mesh");
            // Mesh children 4 and 5 are the two hidden parts.
            Assert.False(mesh.GetChild(4).gameObject.activeSelf || mesh.GetChild(5).gameObject.activeSelf);
            // The camera's pitch must be 76.67 degrees to one decimal place.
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
        var root = Path.Combine(Path.GetTempPath(), "island-baseinit-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(root);
        var cwd = Directory.GetCurrentDirectory();
        Directory.SetCurrentDirectory(root);
        try
        {
            Application.LoadLevel("BaseInit");
            Assert.True(Until(() => server.Received.Any(r => r.Path == "Top/index")));
            EngineLoop.Run(10);

            // Every facility the tool offers comes up to be built; the last one is built, the others taken back.
            for (int id = 4010001; id <= 4010009; id++)
            {
                UICamera.SimulateClick(GameObject.Find("Facility" + id));
                var content = UnityEngine.Object.FindObjectOfType<Island.Base.GridContent>();
                Assert.Equal(id, content.Model.obj_id);
                // A single child under Model means that facility's model has loaded.
                Assert.True(Until(() => content.transform.Find("Model").childCount == 1, 30));   // its model loaded
                var building = UnityEngine.Object.FindObjectOfType<Island.UI.Base.GridContentBuildingMenu>();
                // No for the first eight and Yes for the last, so only 4010009 stays on the grid.
                UICamera.SimulateClick(building.transform.Find(id < 4010009 ? "No/Button" : "Yes/Button").gameObject);
                EngineLoop.Run(5);
            }
            // A drag on the ground moves the camera on: the next facility comes up at the screen's new centre.
            var centre = new Vector3(Screen.width / 2, Screen.height / 2, 0);
            // Eleven frames with the button held, moving 30 px each, from the centre to 300 px
            // right. The release at +300 ends the drag.
            for (int i = 0; i <= 10; i++) { Input.SetMouse(centre + new Vector3(30 * i, 0, 0), true); EngineLoop.Step(); }
            Input.SetMouse(centre + new Vector3(300, 0, 0), false); EngineLoop.Run(2);
            UICamera.SimulateClick(GameObject.Find("Facility4010005"));
            var menu = UnityEngine.Object.FindObjectOfType<Island.UI.Base.GridContentBuildingMenu>();
            UICamera.SimulateClick(menu.transform.Find("Yes/Button").gameObject);
            EngineLoop.Run(5);
            var placed = UnityEngine.Object.FindObjectOfType<Island.Base.Grid>().Contents.Values.Select(c => c.Model).ToList();
            // Contents are listed in placement order: the last facility of the loop, then the one
            // placed after the drag.
            Assert.Equal(new[] { 4010009, 4010005 }, placed.Select(m => m.obj_id));

            UICamera.SimulateClick(GameObject.Find("OutputButton"));
            var lines = File.ReadAllLines(Path.Combine(root, "Capture/output.txt"));
            // One line per placed facility: x_1, y_1, obj_id and 1, separated by tabs, written to
            // Capture/output.txt under the temporary folder.
            Assert.Equal(placed.Select(m => m.x_1 + "\t" + m.y_1 + "\t" + m.obj_id + "\t1"), lines);
        }
        finally { Directory.SetCurrentDirectory(cwd); }
    }

    [Fact]
    public void T12_Map_capture_shows_each_tile_in_turn_and_shoots_it()
    {
        World.Reset();
        var shots = new System.Collections.Generic.List<string>();
        // "CaptureScreenshot: " is 19 characters long, so Substring(19) keeps only the shot's
        // path.
        Action<string, LogType> log = (m, _) => { if (m.StartsWith("CaptureScreenshot: ")) shots.Add(m.Substring(19)); };
        var cwd = Directory.GetCurrentDirectory();
        var project = Path.GetDirectoryName(Application.dataPath);
        Directory.SetCurrentDirectory(project);                     // the tool runs in the project folder, as in the editor
        EngineLoop.Logged += log;
        try
        {
            Application.LoadLevel("MapCapture");
            // The first shot must come within 40 frames of loading.
            Assert.True(Until(() => shots.Count == 1, 40));
            var tile = Assert.Single(UnityEngine.Object.FindObjectsOfType<nk_Island_MapTile>());
            // The first tile is turned 90 degrees about y.
            Assert.Equal(90f, tile.transform.eulerAngles.y, 2);
            Assert.True(Until(() => shots.Count == 2, 40));
            // Unity's overloaded equality treats a destroyed object as null, so this checks that
            // the first tile was removed before the second shot.
            Assert.True(tile == null);
            // Exactly one tile is shown at a time.
            Assert.Single(UnityEngine.Object.FindObjectsOfType<nk_Island_MapTile>());
            // One shot a tile prefab that the project holds, then no more.
            var prefabs = Directory.GetFiles(Path.Combine(Application.dataPath, "BundleResources/Prefabs/Quest/Maps"), "*.prefab", SearchOption.AllDirectories);
            // Budget of 40 frames per prefab, matching the first two shots.
            Assert.True(Until(() => shots.Count == prefabs.Length, 40 * prefabs.Length));
            // Sixty more frames must add no extra shot.
            EngineLoop.Run(60);
            // Both sides are sorted, so the order in which the tiles were shot does not matter.
            Assert.Equal(prefabs.Select(f => "Capture/" + Path.GetFileNameWithoutExtension(f) + ".png").OrderBy(x => x), shots.OrderBy(x => x));
            Assert.True(Directory.Exists(Path.Combine(project, "Capture")));
        }
        finally
        {
            EngineLoop.Logged -= log;
            Directory.SetCurrentDirectory(cwd);
        }
    }

    [Fact]
    public void T13_Debug_popup_saves_a_status_and_applies_the_servers_value()
    {
        World.Reset();
        var server = World.Server();
        Application.LoadLevel("DebugObserver");
        var sky = GameObject.Find("CameraAndSky");
        var popup = ((GameObject)UnityEngine.Object.Instantiate(Resources.Load("Prefabs/Debug/DebugPopup"))).GetComponent<DebugPopup>();
        EngineLoop.Step();
        // One frame after the popup appears, the DebugObserver object is gone.
        Assert.True(GameObject.Find("DebugObserver") == null);
        BackStack.Push(popup);
        // Pushing the popup onto the back stack hides the sky object.
        Assert.False(sky.activeSelf);

        Island.Model.User.Instance.Stamina.Value = 100;
        UICamera.SimulateClick(popup.transform.Find("Frame/MenuContents/StatusButton").gameObject);
        var stamina = popup.transform.Find("Frame/StatusContents/ListPanel/Grid/StaminaPanel/Value").GetComponent<UIInput>();
        Assert.True(popup.transform.Find("Frame/StatusContents").gameObject.activeSelf);
        // The status panel shows the current stamina, 100.
        Assert.Equal("100", stamina.value);

        stamina.value = "9999";
        UICamera.SimulateClick(popup.transform.Find("Frame/StatusContents/ListPanel/Grid/StaminaPanel/SaveButton").gameObject);
        // The typed 9999 is sent to the server, but the user ends up at 500, the value the debug
        // call applied. The input is refreshed to match.
        Assert.True(Until(() => Island.Model.User.Instance.Stamina.Value == 500, 300));
        Assert.Equal("500", stamina.value);
        Assert.Contains(server.Received, r => r.Path == "DebugUnity/updateUserStatus" && r.Form["target"] == "stamina" && r.Form["value"] == "9999");
    }

    // A click on the IMGUI button showing text, answered in the next frame's OnGUI.
    static void Press(string text)
    {
        // The click is queued by button text, and the next frame's OnGUI answers it.
        GUILayout.SimulateClick(text);
        EngineLoop.Step();
    }

    [Fact]
    public void T14_Developer_test_scenes_answer_their_buttons()
    {
        WithMaster();
        var said = new System.Collections.Generic.List<string>();
        Action<string, LogType> log = (m, _) => said.Add(m);
        EngineLoop.Logged += log;
        try
        {
            Application.LoadLevel("TestZennelin");
            EngineLoop.Step();
            Press("Show");
            Press("Show");                                          // each press adds one more handler
            // One "aaaa" after the first press and two more after the second: 1 + 2 = 3.
            Assert.Equal(3, said.Count(m => m == "aaaa"));
            Press("remove");
            Press("Show");
            // After remove, the next Show raises the count by one only, to 4.
            Assert.Equal(4, said.Count(m => m == "aaaa"));
            Application.LoadLevel("TestZennelin2");
            EngineLoop.Step();

            Application.LoadLevel("IxsarioTest");
            EngineLoop.Step();
            // The names of all descendants, inactive ones included.
            var made = GameObject.Find("UI Root/Camera/TutorialObjs").GetComponentsInChildren<Transform>(true).Select(t => t.name).ToList();
            Assert.Contains("NaviCharaL", made);
            Assert.Contains("AvatarGetFx", made);
            Assert.Contains("TutorialGetDiaOrCoin", made);
            Assert.False(AvatarGetFx.Instance.gameObject.activeSelf);
            Press("test");
            // The scroll is inactive until the test button opens it.
            Assert.True(AvatarGetFx.Instance.gameObject.activeSelf);              // the scroll opens, with no avatar
            Press("brushfx");
            var label = GameObject.Find("UI Root/Camera/BrushFx/Label").GetComponent<UILabel>();
            Assert.Equal("サンプルスタジオ", label.text);
            // The label's first text changes, within 300 frames, to the same title text that
            // Question checks.
            Assert.True(Until(() => label.text == "トゥモローアイランド", 300));

            Application.LoadLevel("kinoutest");
            EngineLoop.Step();
            Press("bassai");
            // The button marks kari done and makes the guide speak.
            Assert.True(Setsumei.kari.IsDone());
            Assert.True(Until(() => NaviCharaL.Instance.CurrentState == NaviCharaBase.State.WaitClick, 300));
            Assert.True(PlayerPrefs.HasKey(Kinou.DONEDONEKEY));
            Press("reset");
            // Reset removes the stored done flags.
            Assert.False(PlayerPrefs.HasKey(Kinou.DONEDONEKEY));
        }
        finally { EngineLoop.Logged -= log; }
    }

    [Fact]
    public void Rules_a_halting_line_waits_for_release_and_seen_explanations_outlive_a_restart()
    {
        Scene();
        var navi = NaviCharaL.Instance;
        int clicks = 0;
        // Counts the clicks that the guide reports after a line is done.
        navi.WhenClickedAfterSpeakDone.Subscribe(_ => clicks++);
        bool spoken = false;
        navi.ShowAndSpeak(new Navi(Bird.Anime.SameAsBefore).Selif, Bird.Anime.SameAsBefore).Subscribe(() => spoken = true);
        // The speak call completes during the call itself, so spoken is already true when checked.
        Assert.True(spoken);
        Assert.Equal(NaviCharaBase.State.Halt, navi.CurrentState);
        // A tap during Halt reports no click.
        TapNavi();
        Assert.Equal(0, clicks);
        navi.ReleaseHaltState();
        // Releasing the halt reports exactly one click. A second release adds none.
        Assert.Equal(1, clicks);
        navi.ReleaseHaltState();
        Assert.Equal(1, clicks);

        // Without a controller nobody hears a step's message.
        Assert.False(TutorialController.BroadcastMessage("msgRegisterDone"));

        Kinou.ResetPlayerPrefs();
        new GameObject("Kinou").AddComponent<Kinou>();
        // The done flag is stored before the engine reset.
        Kinou.DoneDone(Setsumei.gomi);
        EngineLoop.Reset(true);
        // Clearing the in-memory flags simulates a restart: gomi reads as not done until a new
        // Kinou loads the stored prefs.
        Kinou.donedone = 0;
        Assert.False(Setsumei.gomi.IsDone());
        new GameObject("Kinou").AddComponent<Kinou>();
        Assert.True(Setsumei.gomi.IsDone());
        // Only the explanation that was stored comes back; kari stays not done.
        Assert.False(Setsumei.kari.IsDone());
    }

    [Fact]
    public void T15_Kiosk_display_rows_imported_are_found_by_item()
    {
        // Two rows are imported from a JSON array.
        Island.Master.KioskDisplay.import(JsonMapper.ToObject(
            "[{\"id\":1,\"item_id\":1001,\"amount\":3,\"price\":120},{\"id\":2,\"item_id\":1002,\"amount\":1,\"price\":80}]"));
        Assert.Equal(2, Island.Master.KioskDisplay.Items.Count);
        // Get looks a row up by item_id, not by id: item 1002 is row 2, priced 80.
        var row = Island.Master.KioskDisplay.Get(1002);
        Assert.Equal(2, row.id);
        Assert.Equal(80, row.price);
    }
}
