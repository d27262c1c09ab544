/*
 * Drives the game's account screens end to end through the engine loop. Each test resets the
 * world, starts the local game server from World.Server and gives the client the downloaded master
 * data. It then clicks, taps and steps frames until the UI or the server state reaches the
 * expected point. Every asynchronous step, such as requests that finish a frame later or blocks
 * that slide in, is awaited through Until with a frame cap rather than a fixed wait. The
 * assertions check both sides: what the client shows or holds in User.Instance, and what the
 * server received (s.Received) or stored (s.State).
 */
using System;
using System.Linq;
using Island;
using Island.Model;
using Island.Tests;
using Island.UI;
using LitJson;
using SydaBex;
using UniRx;
using UnityEngine;
using Xunit;

public class AccountTests
{
    /// <summary>
    /// Returns what EngineLoop.RunUntil reports for cond within the frame cap, which is 600 frames
    /// by default; callers wrap it in Assert.True, so a condition that is never met fails the test
    /// instead of stalling it.
    /// </summary>
    static bool Until(Func<bool> cond, int frames = 600) => EngineLoop.RunUntil(cond, frames);
    static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();
    static void Click(GameObject go) => UICamera.SimulateClick(go);

    // A shown popup of type T (that which picks), once its buttons are wired.
    static T Shown<T>(Func<T, bool> which = null) where T : MonoBehaviour, IFragment
    {
        T p = null;
        // The popup is assigned inside the predicate, so p holds the match exactly when the wait
        // succeeds; which narrows the search when several popups of type T can be shown at once.
        Assert.True(Until(() => (p = UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault(x => x.IsShow && (which == null || which(x)))) != null));
        // These 20 frames are the wait for the wiring named above, and callers click a button of
        // the returned popup right after it.
        EngineLoop.Run(20);
        return p;
    }

    /// <summary>
    /// Returns the server after the client is logged in: the world and server are fresh, the
    /// tutorial is off, the static fragment, block, popup and back stacks left by earlier tests are
    /// empty, and Util.UpdateTopData has emitted once within 120 frames.
    /// </summary>
    static GameServer.Server LogIn()
    {
        World.Reset();
        var s = World.Server();
        World.Download();                                                // what the download scene got
        GameManager.TutorialStateNo = TutorialState.None;
        Fragments.ClearStack();
        AbstractBlock.Clear();
        AbstractPopup.Clear();
        BackStack.Clear();
        bool done = false;
        Util.UpdateTopData().Subscribe(_ => done = true);
        Assert.True(Until(() => done, 120));
        return s;
    }

    /// <summary>
    /// Reads the child label named Label, which tests use both to assert a popup's message and to
    /// pick a popup by its text.
    /// </summary>
    static string Text(TextPopup p) => p.transform.Find("Label").GetComponent<UILabel>().text;

    [Fact]
    public void A3_Diamonds_by_age_group_stay_unpaid_unless_the_store_pays()
    {
        var s = LogIn();
        // AccountMenus builds the camera that holds every account block, and one frame is stepped
        // before any block is pushed.
        var camera = Island.Player.Host.AccountMenus();
        EngineLoop.Step();
        int before = User.Instance.Diamond.Value;
        Pushed<SelectAgeBlock>(camera, "SelectAgeBlock");
        Click(camera.Find("SelectAgeBlock/Frame/Container/Ages/Age3/Button").gameObject);
        var grid = camera.Find("DiamondListBlock/Frame/Container/ScrollView/Grid");
        // The grid must hold four rows for age group 3, and the list block must be shown, before
        // its first item is read.
        Assert.True(Until(() => grid.childCount == 4 && Find<DiamondListBlock>() != null && Find<DiamondListBlock>().IsShow));
        EngineLoop.Run(30);
        // Choosing Age3 both stores 3 under the PlayerPrefs key Age and sends age_type "3" with
        // the Billing/index request.
        Assert.Equal(3, PlayerPrefs.GetInt("Age"));
        Assert.Equal("3", s.Received.Last(r => r.Path == "Billing/index").Form["age_type"]);
        var first = grid.GetComponentsInChildren<DiamondListBlockItem>()[0].transform;
        Assert.Equal("120円", first.Find("Price").GetComponent<UILabel>().text);

        Click(first.Find("Button").gameObject);       // the store answers unpaid
        // No purchase result has been set yet, so the billing plugin answers unpaid: a cancel
        // popup appears, Billing/purchaseAndroid is never requested, and the diamond count stays
        // at its earlier value.
        var cancelled = Shown<TextPopup>();
        Assert.Equal("ダイヤの購入をキャンセルしました", Text(cancelled));
        Assert.DoesNotContain(s.Received, r => r.Path == "Billing/purchaseAndroid");
        Assert.Equal(before, User.Instance.Diamond.Value);
        Click(cancelled.popup.positiveButton.gameObject);
        // This waits on the popup object's truth value, which turns false once the popup has been
        // destroyed.
        Assert.True(Until(() => !cancelled));

        // The next purchase returns purchaseState 0 for island.diamond.55; the second row is
        // clicked, and the client and server totals both rise by exactly 55.
        BillingPlugin.SetNextPurchaseResult("{\"orderId\":\"o1\",\"productId\":\"island.diamond.55\",\"purchaseTime\":\"1\",\"purchaseState\":0}", "sig");
        Click(grid.GetComponentsInChildren<DiamondListBlockItem>()[1].transform.Find("Button").gameObject);
        // The popup is picked by its message, so a different TextPopup that is shown at the same
        // time cannot match.
        var bought = Shown<TextPopup>(p => Text(p).Contains("購入しました"));
        Assert.Equal("ダイヤを55個購入しました", Text(bought));
        Assert.Equal(before + 55, User.Instance.Diamond.Value);
        Assert.Equal(before + 55, s.State.Me.diamond_total);
    }

    [Fact]
    public void A4_A_paid_purchase_left_unreported_is_restored_at_log_in()
    {
        var s = LogIn();
        int before = s.State.Me.diamond_total;
        JsonData confirm = null;
        // The server first confirms the product and gives out the receipt_id that Buy needs.
        API.BillingConfirm("island.diamond.10").Subscribe(r => confirm = r.GetJson());
        Assert.True(Until(() => confirm != null, 120));
        BillingPlugin.SetNextPurchaseResult("{\"orderId\":\"o2\",\"productId\":\"island.diamond.10\",\"purchaseTime\":\"1\",\"purchaseState\":0}", "sig");
        Purchase paid = null;   // the app stops before telling the server
        // The paid callback only records the Purchase, and nothing in the test reports it to the
        // server.
        GameManager.Instance.GetComponent<BillingManager>().Buy("island.diamond.10", confirm["receipt_id"].ToString(), 120, p => paid = p, null, null);
        Assert.True(Until(() => paid != null, 10));

        // Loading Top must find the unreported purchase and send it: up to 300 frames are allowed
        // for Billing/purchaseAndroid, then 120 more for the 10 diamonds to show on the client.
        Application.LoadLevel("Top");
        Assert.True(Until(() => s.Received.Any(r => r.Path == "Billing/purchaseAndroid"), 300));
        Assert.True(Until(() => User.Instance.Diamond.Value == before + 10, 120));
        Assert.Equal(before + 10, s.State.Me.diamond_total);
        bool again = false;   // restored once: nothing is left to send
        // Asserting again right after Subscribe needs Restore to finish at once when nothing is
        // left, and Assert.Single then shows that the first report was the only one sent.
        BillingManager.Instance.Restore().Subscribe(_ => again = true);
        Assert.True(again);
        Assert.Single(s.Received, r => r.Path == "Billing/purchaseAndroid");
    }

    [Fact]
    public void A5_Diamonds_are_exchanged_for_coins()
    {
        var s = LogIn();
        var camera = Island.Player.Host.AccountMenus();
        EngineLoop.Step();
        int coin = User.Instance.Coin.Value, dia = User.Instance.Diamond.Value;
        Pushed<CoinListBlock>(camera, "CoinListBlock");
        var grid = camera.Find("CoinListBlock/Frame/Container/ScrollView/Grid");
        // The coin shop has three offers.
        Assert.True(Until(() => grid.childCount == 3));
        var item = grid.GetComponentsInChildren<CoinListBlockItem>()[0];
        // The first offer costs 5 diamonds. After the DiamondPopup is confirmed, client and server
        // both gain 2500 coins, and the diamonds fall by 5.
        Assert.Equal(5, item.selectResource.diamond);
        Click(item.transform.Find("Button").gameObject);
        var ask = Shown<DiamondPopup>();
        Click(ask.popup.positiveButton.gameObject);
        var done = Shown<TextPopup>();
        Assert.Equal("コインを2500個交換しました", Text(done));
        Assert.Equal(coin + 2500, User.Instance.Coin.Value);
        Assert.Equal(dia - 5, User.Instance.Diamond.Value);
        Assert.Equal(coin + 2500, s.State.Me.coin);
    }

    [Fact]
    public void A9_Local_push_is_scheduled_on_pause_and_cancelled_on_resume()
    {
        LogIn();
        LocalPushController.reservations.Clear();      // static: the camp's reservations of earlier runs
        var push = GameManager.Instance.LocalPush;
        var now = Timer.NowDateTime();
        var lpc = LocalPushController.Instance;
        // There are four reservations: 20 minutes at second priority, 10 minutes at first
        // priority, 5 minutes disposed at once, and 2 hours. A pause schedules only two
        // notifications: the first-priority 10-minute one, then the after24hours entry. So the
        // lower-priority, disposed and two-hour ones do not appear.
        lpc.Register(now.AddMinutes(20), LocalPushController.Timing.After30Minutes, LocalPushController.Priority.Second, "畑", "実ったよ");
        lpc.Register(now.AddMinutes(10), LocalPushController.Timing.After30Minutes, LocalPushController.Priority.First, "合成", "できたよ");
        lpc.Register(now.AddMinutes(5), LocalPushController.Timing.After30Minutes, LocalPushController.Priority.First, "消した", "x").Dispose();
        lpc.Register(now.AddHours(2), LocalPushController.Timing.After30Minutes, LocalPushController.Priority.First, "遠い", "x");
        EngineLoop.Pause(true);
        Assert.Equal(2, push.Scheduled.Count);
        // Field 1 of an entry holds the title and body joined by a vertical tab, and field 3 of
        // this one is "1800".
        Assert.Equal("合成\vできたよ", push.Scheduled[0][1]);
        Assert.Equal("1800", push.Scheduled[0][3]);
        Assert.Equal("after24hours", push.Scheduled[1][0]);   // no 24-hour reservation: the invitation
        // Resuming cancels everything the pause scheduled.
        EngineLoop.Pause(false);
        Assert.Empty(push.Scheduled);

        // With PushNotification at 0 a pause schedules nothing; finally sets it back to 1 and
        // empties the static reservations, so later tests start without them.
        OptionManager.Instance.PushNotification.Value = 0;
        try
        {
            EngineLoop.Pause(true);
            Assert.Empty(push.Scheduled);
        }
        finally { OptionManager.Instance.PushNotification.Value = 1; LocalPushController.reservations.Clear(); }
    }

    [Fact]
    public void A10_The_remote_push_token_reaches_the_title_request()
    {
        var s = LogIn();
        RemotePushNotificationPlugin.SetDeviceToken("device-token-1");   // as the push service answers
        var remote = GameManager.Instance.RemotePush;
        EngineLoop.Run(3);
        // Within three frames the push manager reaches plugInStatus 2 and keeps the token the
        // plugin gave.
        Assert.Equal(2, remote.plugInStatus);
        Assert.Equal("device-token-1", remote.deviceToken);
        Application.LoadLevel("Top");
        Assert.True(Until(() => s.Received.Any(r => r.Path == "Top/index"), 120));
        // Top/index carries the token only as OSInfo.getHashedStr of it, in the hashed_reg_id
        // field.
        Assert.Equal(OSInfo.getHashedStr("device-token-1"), s.Received.Last(r => r.Path == "Top/index").Form["hashed_reg_id"]);
    }

    /// <summary>
    /// Finds the named block under camera, pushes it onto Fragments and fails the test unless it
    /// opens. Open requires localPosition.x to equal 0 exactly, so the slide has to end precisely
    /// in place.
    /// </summary>
    static T Pushed<T>(Transform camera, string name) where T : AbstractBlock
    {
        var block = camera.Find(name).GetComponent<T>();
        Fragments.Push(block);
        Assert.True(Open(block));
        return block;
    }

    // The block has shown and slid into place.
    static bool Open(AbstractBlock block) => Until(() => block.IsShow && block.gameObject.activeInHierarchy && block.transform.localPosition.x == 0);

    [Fact]
    public void A6_Options_switch_sound_and_push_and_open_the_help_page()
    {
        var s = LogIn();
        var camera = Island.Player.Host.AccountMenus();
        EngineLoop.Step();
        var menu = Pushed<OptionMenu>(camera, "OptionMenu");
        // Pushing the option menu sends Top/checkIosOnRequest.
        Assert.Contains(s.Received, r => r.Path == "Top/checkIosOnRequest");
        var grid = camera.Find("OptionMenu/Frame/Container/ScrollView/Grid");
        Assert.True(grid.Find("PresentCode").gameObject.activeSelf);

        Click(grid.Find("AdvancedSettings").gameObject);
        var settings = camera.Find("AdvancedSettingsBlock/Frame/Container");
        Assert.True(Open(settings.parent.parent.GetComponent<AdvancedSettingsBlock>()));
        Assert.True(settings.Find("BGM/On").gameObject.activeSelf);
        // Each click toggles a setting: this pair takes BGM and push from 1 to 0, and the next
        // pair turns them back to 1. The BGM icon changes at once, while push_flag reaches the
        // server only within 60 frames.
        Click(settings.Find("BGM").gameObject);
        Click(settings.Find("Push").gameObject);
        Assert.Equal(0, OptionManager.Instance.BGM.Value);
        Assert.Equal(0, OptionManager.Instance.PushNotification.Value);
        Assert.True(settings.Find("BGM/Off").gameObject.activeSelf);
        Assert.True(Until(() => s.State.Me.push_flag == 0, 60));
        Click(settings.Find("BGM").gameObject);
        Click(settings.Find("Push").gameObject);
        Assert.Equal(1, OptionManager.Instance.BGM.Value);
        Assert.True(Until(() => s.State.Me.push_flag == 1, 60));

        // Popping the settings block must bring the option menu back into place before Help is
        // clicked.
        Fragments.Pop();
        Assert.True(Open(menu));
        Click(grid.Find("Help").gameObject);
        Assert.True(Open(camera.Find("WebViewBlock").GetComponent<WebViewBlock>()));
        // The help block opens a WebViewObject on the server's help page, and that object must be
        // visible.
        var page = WebView.Instance.GetComponent<WebViewObject>();
        Assert.Equal("http://support.example/Support/help", page.Url);
        Assert.True(page.Visible);
        // The page's "pop" message closes the web view block and returns to the option menu.
        page.CallFromJS("pop");                        // the page's own back link
        Assert.True(Open(menu));
    }

    [Fact]
    public void A7_Notices_page_shows_and_hides_itself()
    {
        LogIn();
        // The GameObject is created with a WebViewObject before OshiraseManager is added, and one
        // Step is enough for the manager to point the view at the notices page.
        var notices = new GameObject("Oshirase", typeof(WebViewObject)).AddComponent<OshiraseManager>();
        EngineLoop.Step();
        var page = notices.GetComponent<WebViewObject>();
        Assert.Equal("http://info.example/Information/index", page.Url);
        bool hidden = false;
        notices.OnHide = () => hidden = true;
        notices.Show();
        Assert.True(page.Visible);
        // The page's "hide" message both hides the view and runs OnHide.
        page.CallFromJS("hide");
        Assert.False(page.Visible);
        Assert.True(hidden);
    }

    [Fact]
    public void A11_Camp_menu_opens_closes_and_reports_its_buttons()
    {
        // No LogIn here: the menu hierarchy is built by hand, with a Trigger and four buttons
        // under Buttons, and a 0.3-second TweenScale from zero to one on Buttons/Option, before
        // the menu component is added.
        World.Reset();
        World.Server();
        World.Download();
        var menu = new GameObject("PinterestMenu");
        Island.Player.Host.Child(menu, "Trigger", typeof(Island.UIButton));
        foreach (var b in new[] { "WorldMap", "Friend", "Home", "Option" })
            Island.Player.Host.Child(menu, "Buttons/" + b + "/Button", typeof(Island.UIButton));
        var tween = Island.Player.Host.Child(menu, "Buttons/Option", typeof(TweenScale)).GetComponent<TweenScale>();
        tween.from = Vector3.zero; tween.to = Vector3.one; tween.duration = 0.3f;
        var pin = menu.AddComponent<PinterestMenu>();
        string pressed = null;
        bool shown = false;
        pin.onShown = () => shown = true;
        pin.OnOption.Subscribe(_ => pressed = "option");
        pin.OnFriend.Subscribe(_ => pressed = "friend");
        var buttons = menu.transform.Find("Buttons");

        Click(menu.transform.Find("Trigger").gameObject);
        // The Buttons scale is one right after the trigger click, while onShown fires only later,
        // within 60 frames.
        Assert.Equal(Vector3.one, buttons.localScale);
        Assert.True(Until(() => shown, 60));
        Click(buttons.Find("Friend/Button").gameObject);
        Assert.Equal("friend", pressed);
        // After the Friend click has sent its event, 15 frames bring the Buttons scale back to
        // zero.
        EngineLoop.Run(15);
        Assert.Equal(Vector3.zero, buttons.localScale);    // any button closes the menu

        // Reopening the menu and clicking Option sends the option event.
        Click(menu.transform.Find("Trigger").gameObject);
        Click(buttons.Find("Option/Button").gameObject);
        Assert.Equal("option", pressed);
    }

    /// <summary>
    /// Only World.Download, which gives the client the master data the scenes read.
    /// </summary>
    static void LoadMaster()
    {
        World.Download();
    }

    /// <summary>
    /// Creates a Character, applies the outfit and looks with the given loader type, and waits up
    /// to 120 frames for SetAvatar to emit.
    /// </summary>
    static Character Dressed(EquippedAvatar avatar, EquippedLooks looks, AvatarLoader.ComponentType type)
    {
        var chara = Character.Create();
        bool loaded = false;
        chara.SetAvatar(avatar, looks, type).Subscribe(_ => loaded = true);
        Assert.True(Until(() => loaded, 120));
        return chara;
    }

    [Fact]
    public void A12_Avatars_are_built_from_the_looks_and_outfit_and_follow_changes()
    {
        LogIn();
        LoadMaster();
        // Default looks for sex 1, and the outfit derived from them.
        var looks = EquippedLooks.Default(1);
        var avatar = EquippedAvatar.Default(looks);
        var chara = Dressed(avatar, looks, AvatarLoader.ComponentType.Default);
        var combine = chara.Loader.Avatar.GetComponent<nk_Island_AvatarCombine>();
        Assert.Equal("MeshParent", chara.Loader.Avatar.transform.parent.name);
        // Seven part IDs of the default outfit, then the three face IDs, are read from the combine
        // component the loader attached.
        Assert.Equal(new[] { "105000001", "106000001", "308000001", "301000000", "302000000", "304000000", "109000001" },
            new[] { combine.topID, combine.bottomID, combine.shoesID, combine.headItemID, combine.faceItemID, combine.handsID, combine.hairID });
        Assert.Equal(new[] { "1030001", "2010003", "3030001" }, new[] { combine.faceEyebrowsID, combine.faceEyesID, combine.faceMouthID });
        Assert.Equal(21, combine.GetComponent<SkinnedMeshRenderer>().sharedMesh.vertices.Length);   // seven parts of three
        Assert.Equal(Island.Master.LooksColor.Get(34).color, combine.skinColor);
        // Equipping 1071001 moves headItemID from 301000000 to 301000001 within 60 frames, so the
        // loaded avatar follows the outfit.
        avatar.Equip(1071001);                                                                  // a straw hat
        Assert.True(Until(() => combine.headItemID == "301000001", 60));

        // The CharaMake type builds an nk_Island_AvatarMake instead, with the same face IDs. Its
        // face material takes the eye colour from LooksColor 17 and the eyes texture named
        // 2010003.
        var make = Dressed(avatar, looks, AvatarLoader.ComponentType.CharaMake).Loader.Avatar.GetComponent<nk_Island_AvatarMake>();
        Assert.Equal(new[] { "1030001", "2010003", "3030001" }, make.faceID);
        var face = make.transform.Find("joint/jt_pelvis/jt_spine/jt_head/loc_face/face").GetComponent<MeshRenderer>().material;
        Assert.Equal(Island.Master.LooksColor.Get(17).color, face.GetColor("_EyeColor"));
        Assert.Equal("2010003", face.GetTexture("_EyesTex").name);
        Assert.Equal("109000001", make.avatarObj[9].name);                                      // the hair part
        RenderTexture shot = null;                                                              // a thumbnail camera
        // A 300-high thumbnail comes out 173 by 300, and the character it films is on layer 17.
        var thumb = AvatarCamera.Create(looks, avatar, 300);
        thumb.Texture.Subscribe(t => shot = t);
        Assert.True(Until(() => shot != null, 120));
        Assert.Equal(new[] { 173, 300 }, new[] { shot.width, shot.height });
        Assert.Equal(17, thumb.Character.Loader.Avatar.layer);
        Texture icon = null, part = null;                                                       // the studios' thumbnails
        // Both studios answer asynchronously: the avatar icon is 64 by 64, and the part thumbnail
        // is 512 wide.
        AvatarStudio.Instance.GetTexture(looks, avatar, "avatar_1").Subscribe(t => icon = t);
        PartsStudio.Instance.GetTexture(301000001, t => part = t);
        Assert.True(Until(() => icon != null && part != null, 120));
        Assert.Equal(new[] { 64, 64, 512 }, new[] { icon.width, icon.height, part.width });
        Texture again = null;
        AvatarStudio.Instance.GetTexture(looks, avatar, "avatar_1").Subscribe(t => again = t);
        Assert.Same(icon, again);                                                                // cached by id
        // Changing the hair and eye colours on looks updates the make avatar's face material
        // within 60 frames.
        looks.HairColor = Island.Master.LooksColor.Get(2);
        looks.EyeColor = Island.Master.LooksColor.Get(18);
        Assert.True(Until(() => face.GetColor("_EyeColor").Equals(Island.Master.LooksColor.Get(18).color), 60));
        Assert.Equal(Island.Master.LooksColor.Get(2).color, face.GetColor("_HairColor"));
    }

    /// <summary>
    /// Converts a world point to screen space and sends Began and then Ended on separate frames. It
    /// then clears the touches, so later frames see no finger down.
    /// </summary>
    static void Tap(Vector3 world)
    {
        var p = Camera.main.WorldToScreenPoint(world);
        Input.SetTouches(new Touch(0, new Vector2(p.x, p.y), TouchPhase.Began));
        EngineLoop.Step();
        Input.SetTouches(new Touch(0, new Vector2(p.x, p.y), TouchPhase.Ended));
        EngineLoop.Step();
        Input.SetTouches();
    }

    static bool Active(Transform ui, string path) => ui.Find(path).gameObject.activeInHierarchy;

    [Fact]
    public void A1_Register_a_new_player_with_name_sex_and_looks()
    {
        World.Reset();
        var s = World.Server();
        // NewInstall leaves the player unregistered, which the Register scene needs.
        s.State = GameServer.State.NewInstall(s.Master);
        GameManager.TutorialStateNo = TutorialState.None;
        Fragments.ClearStack(); AbstractBlock.Clear(); AbstractPopup.Clear(); BackStack.Clear();
        LoadMaster();
        Application.LoadLevel("Register");
        EngineLoop.Step();
        var ui = GameObject.Find("UI Root/Camera").transform;
        var input = ui.Find("NameInput/Input").GetComponent<UIInput>();
        Click(ui.Find("NameInput/OK").gameObject);                         // no name yet
        Assert.True(Active(ui, "NameInput/Error"));
        Assert.Equal("名前を入力してください", ui.Find("NameInput/Error").GetComponent<UILabel>().text);
        input.value = "しまこ";
        Click(ui.Find("NameInput/OK").gameObject);
        Assert.True(Until(() => Active(ui, "SexNotice"), 300));           // both figures walked in
        Assert.Contains(s.Received, r => r.Path == "Top/checkName" && r.Form["name"] == "しまこ");
        var woman = GameObject.Find("Woman").transform;
        // After the name is accepted, the Woman figure stands within 1e-3 of (0.3, 0, 3).
        Assert.True((new Vector3(0.3f, 0, 3) - woman.position).magnitude < 1e-3f);

        // The tap aims 0.5 above the figure's origin to land on its body.
        Tap(woman.position + new Vector3(0.1f, 0.5f, 0));
        Assert.True(Until(() => Active(ui, "SexConfirm"), 120));
        Assert.True((new Vector3(0.3f, 0, 2) - woman.position).magnitude < 1e-3f);   // the chosen one steps forward
        Click(ui.Find("SexConfirm/Yes").gameObject);
        Assert.True(Until(() => Active(ui, "Next"), 300));                 // the looks selector is open
        Assert.True(Active(ui, "LooksSelector"));
        Click(ui.Find("Next").gameObject);
        var confirm = Shown<TextPopup>();
        Assert.Contains("しまこ", Text(confirm));
        Click(confirm.popup.positiveButton.gameObject);
        // Confirming registers the player on the server and loads Base. The server stores the
        // name, sex 2 and hair 4030018, and the client holds the same name.
        Assert.True(Until(() => Application.loadedLevelName == "Base", 300));
        Assert.True(s.State.Registered);
        Assert.Equal("しまこ", s.State.Me.name);
        Assert.Equal(2, s.State.Me.looks.sex);
        Assert.Equal(4030018, s.State.Me.looks.hair);
        Assert.Equal("しまこ", User.Instance.user_info.name);
    }

    [Fact]
    public void A2_Looks_change_is_priced_in_diamonds()
    {
        var s = LogIn();
        LoadMaster();
        Application.LoadLevel("Esthetic");
        EngineLoop.Step();
        var ui = GameObject.Find("UI Root/Camera").transform;
        // The Esthetic scene opens with the same sex choice as registration.
        Assert.True(Until(() => Active(ui, "SexNotice"), 300));
        Tap(GameObject.Find("Man").transform.position + new Vector3(-0.1f, 0.5f, 0));
        Assert.True(Until(() => Active(ui, "SexConfirm"), 120));
        Click(ui.Find("SexConfirm/Yes").gameObject);
        Assert.True(Until(() => Active(ui, "Next"), 300));
        var price = ui.Find("LooksSelector/TotalDiamond/Sprite/Label").GetComponent<UILabel>();
        // The total starts at ×0, and 30 diamonds are held.
        Assert.Equal("×0", price.text);
        Assert.Equal("30", ui.Find("LooksSelector/Diamond/Label").GetComponent<UILabel>().text);
        // Exactly one hair icon shows a Diamond child, and Single fails the test if none or
        // several do.
        var priced = ui.Find("LooksSelector/List/Container/ScrollView/Grid").GetComponentsInChildren<LooksSelectorIcon>()
            .Single(i => i.transform.Find("Diamond").gameObject.activeSelf);   // the one hair style not free
        Assert.Equal("×20", priced.transform.Find("Diamond/Label").GetComponent<UILabel>().text);
        Click(priced.gameObject);
        Assert.Equal("×20", price.text);
        Click(ui.Find("Next").gameObject);
        var ask = Shown<DiamondPopup>();
        Click(ask.popup.positiveButton.gameObject);
        Assert.True(Until(() => Application.loadedLevelName == "Base", 300));
        Assert.Equal(4030002, s.State.Me.looks.hair);
        // The 30 diamonds held minus the 20 for the hair leave 10, on the server and on the
        // client.
        Assert.Equal(10, s.State.Me.diamond_total);
        Assert.Equal(10, User.Instance.Diamond.Value);
    }

    [Fact]
    public void Account_rules_names_minors_monthly_limit_shortfall_and_looks_prices()
    {
        var s = LogIn();
        // Returns the refusal message, or null when the name is accepted, waiting up to 120 frames
        // for Validate to answer.
        string Refusal(string name)
        {
            string error = null, ok = null;
            Island.Register.StateRegisterName.Validate(name).Subscribe(n => ok = n, e => error = e.Message);
            Assert.True(Until(() => error != null || ok != null, 120));
            return error;
        }
        // The input's hint counts as an empty name.
        Assert.Equal("名前を入力してください", Refusal("名前を入れてね"));       // the input's own hint
        // Sixteen characters are refused and fifteen accepted, so the limit is 15.
        Assert.Equal("名前が長すぎます", Refusal(new string('あ', 16)));
        Assert.Null(Refusal(new string('あ', 15)));
        Assert.Equal("その名前はすでに使われています", Refusal("ともだちA"));   // the server's answer

        var camera = Island.Player.Host.AccountMenus();
        EngineLoop.Step();
        Pushed<SelectAgeBlock>(camera, "SelectAgeBlock");
        var minors = camera.Find("SelectAgeBlock/Frame/Container/Ages/Age1/Button").gameObject;
        Click(minors);                                                         // a minor is asked first
        var ask = Shown<TextPopup>();
        Assert.Equal("未成年の方へ", ask.popup.transform.Find("Frame/Title/Label").GetComponent<UILabel>().text);
        // Declining the minors' question sends no Billing/index request.
        Click(ask.popup.negativeButton.gameObject);
        EngineLoop.Run(30);
        Assert.DoesNotContain(s.Received, r => r.Path == "Billing/index");
        s.State.PaidThisMonth = 5000;                                          // this month's cap for the youngest
        Click(minors);
        // With 5000 paid this month, accepting the guardian question sends age_type 1, shows the
        // cap popup, and leaves the diamond list hidden.
        Click(Shown<TextPopup>(p => Text(p).Contains("保護者")).popup.positiveButton.gameObject);
        var capped = Shown<TextPopup>(p => Text(p).Contains("上限"));
        Assert.Equal("1", s.Received.Last(r => r.Path == "Billing/index").Form["age_type"]);
        Assert.False(camera.Find("DiamondListBlock").GetComponent<DiamondListBlock>().IsShow);
        Click(capped.popup.positiveButton.gameObject);
        EngineLoop.Run(30);

        // The stack is cleared so the age block is gone before the coin list is pushed.
        Fragments.ClearStack();
        var coins = Pushed<CoinListBlock>(camera, "CoinListBlock");
        var grid = camera.Find("CoinListBlock/Frame/Container/ScrollView/Grid");
        Assert.True(Until(() => grid.childCount == 3));
        var dear = grid.GetComponentsInChildren<CoinListBlockItem>().Single(c => c.selectResource.diamond == 50);
        Click(dear.transform.Find("Button").gameObject);                      // 50 diamonds with 30 held
        // The shortfall message gives 50 − 30 = 20, and no ShopCoin/purchase is sent.
        Assert.Equal("ダイヤが20個たりません", Text(Shown<TextPopup>(p => Text(p).Contains("たりません"))));
        Assert.DoesNotContain(s.Received, r => r.Path == "ShopCoin/purchase");

        var mine = User.Instance.user_info.looks;
        var other = mine.Copy();
        other.sex = 2;
        // Changing only the sex costs a flat 200 diamonds.
        Assert.Equal(200, mine.GetNeedDiamondToEsthetic(other));              // a new sex is a flat price
    }

    [Fact]
    public void Register_in_the_tutorial_goes_past_the_guide_and_hands_over_at_the_end()
    {
        World.Reset();
        var s = World.Server();
        s.State = GameServer.State.NewInstall(s.Master);
        Fragments.ClearStack(); AbstractBlock.Clear(); AbstractPopup.Clear(); BackStack.Clear();
        LoadMaster();
        GameManager.TutorialStateNo = TutorialState.Register;
        // The guide's once-a-run flags (static), given back afterwards for the tutorial's own tests.
        var flags = typeof(Island.Tutorial.TutorialRegisterState).GetFields(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
            .Where(f => f.FieldType == typeof(bool)).ToDictionary(f => f, f => f.GetValue(null));
        // Everything below runs in try, so the tutorial state and the guide's static flags are
        // restored even when an assertion fails.
        try
        {
            _ = GameManager.Instance;                                          // with its tutorial controller
            Application.LoadLevel("Register");
            EngineLoop.Step();
            var ui = GameObject.Find("UI Root/Camera").transform;
            ui.Find("NameInput/Input").GetComponent<UIInput>().value = "しまこ";
            Click(ui.Find("NameInput/OK").gameObject);
            // The guide answers each step once a run (its flags are static): a waiting line is tapped on.
            Func<Func<bool>, bool> past = done => Until(() => {
                var navi = Island.Tutorial.NaviCharaL.Instance;
                // Each polled frame clicks the guide if it waits for a click, then checks the
                // goal, so guide lines never block the wait.
                if (navi.CurrentState == Island.Tutorial.NaviCharaBase.State.WaitClick) Click(navi.gameObject);
                return done();
            }, 300);
            Assert.True(past(() => Active(ui, "SexNotice")));
            // The name input is hidden once the sex choice is shown.
            Assert.False(ui.Find("NameInput").gameObject.activeSelf);
            Tap(GameObject.Find("Man").transform.position + new Vector3(-0.1f, 0.5f, 0));
            Assert.True(past(() => Active(ui, "SexConfirm")));
            Click(ui.Find("SexConfirm/Yes").gameObject);
            Assert.True(past(() => Active(ui, "Next")));
            EngineLoop.Run(30);
            // This clears any last waiting line before Next; its result is not asserted.
            past(() => Island.Tutorial.NaviCharaL.Instance.CurrentState != Island.Tutorial.NaviCharaBase.State.WaitClick);
            Click(ui.Find("Next").gameObject);
            Click(Shown<TextPopup>().popup.positiveButton.gameObject);
            // Confirming ends registration here by moving the tutorial to Quest1. The server
            // receives Tutorial/index with scene 2 and the name, and the Man figure gives sex 1.
            Assert.True(Until(() => GameManager.TutorialStateNo == TutorialState.Quest1, 300));
            Assert.Contains(s.Received, r => r.Path == "Tutorial/index" && r.Form["scene"] == "2" && r.Form["name"] == "しまこ");
            Assert.True(s.State.Registered);
            Assert.Equal(1, s.State.Me.looks.sex);
        }
        finally
        {
            GameManager.TutorialStateNo = TutorialState.None;
            foreach (var f in flags) f.Key.SetValue(null, f.Value);
        }
    }
}
