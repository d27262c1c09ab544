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
    static bool Until(Func<bool> cond, int frames = 600) => EngineLoop.RunUntil(cond, frames);
    static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();
    static void Click(GameObject go) => UICamera.SimulateClick(go);

    // A popup of type T that has shown with the given text, once its buttons are wired.
    static T Shown<T>(Func<T, bool> which = null) where T : MonoBehaviour, IFragment
    {
        T p = null;
        Assert.True(Until(() => (p = UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault(x => x.IsShow && (which == null || which(x)))) != null));
        EngineLoop.Run(20);
        return p;
    }

    static GameServer.Server LogIn()
    {
        World.Reset();
        var s = World.Server();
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

    static string Text(TextPopup p) => p.transform.Find("Label").GetComponent<UILabel>().text;

    [Fact]
    public void A3_Diamonds_by_age_group_stay_unpaid_unless_the_store_pays()
    {
        var s = LogIn();
        var camera = Island.Player.Host.AccountMenus();
        EngineLoop.Step();
        int before = User.Instance.Diamond.Value;
        var age = camera.Find("SelectAgeBlock").GetComponent<SelectAgeBlock>();
        Fragments.Push(age);
        Assert.True(Until(() => age.IsShow));
        EngineLoop.Run(30);
        Click(camera.Find("SelectAgeBlock/Frame/Container/Ages/Age3/Button").gameObject);
        var grid = camera.Find("DiamondListBlock/Frame/Container/ScrollView/Grid");
        Assert.True(Until(() => grid.childCount == 4 && Find<DiamondListBlock>() != null && Find<DiamondListBlock>().IsShow));
        EngineLoop.Run(30);
        Assert.Equal(3, PlayerPrefs.GetInt("Age"));
        Assert.Equal("3", s.Received.Last(r => r.Path == "Billing/index").Form["age_type"]);
        var first = grid.GetComponentsInChildren<DiamondListBlockItem>()[0].transform;
        Assert.Equal("120円", first.Find("Price").GetComponent<UILabel>().text);

        Click(first.Find("Button").gameObject);       // the store answers unpaid
        var cancelled = Shown<TextPopup>();
        Assert.Equal("ダイヤの購入をキャンセルしました", Text(cancelled));
        Assert.DoesNotContain(s.Received, r => r.Path == "Billing/purchaseAndroid");
        Assert.Equal(before, User.Instance.Diamond.Value);
        Click(cancelled.popup.positiveButton.gameObject);
        Assert.True(Until(() => !cancelled));

        BillingPlugin.SetNextPurchaseResult("{\"orderId\":\"o1\",\"productId\":\"island.diamond.55\",\"purchaseTime\":\"1\",\"purchaseState\":0}", "sig");
        Click(grid.GetComponentsInChildren<DiamondListBlockItem>()[1].transform.Find("Button").gameObject);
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
        API.BillingConfirm("island.diamond.10").Subscribe(r => confirm = r.GetJson());
        Assert.True(Until(() => confirm != null, 120));
        BillingPlugin.SetNextPurchaseResult("{\"orderId\":\"o2\",\"productId\":\"island.diamond.10\",\"purchaseTime\":\"1\",\"purchaseState\":0}", "sig");
        Purchase paid = null;   // the app stops before telling the server
        GameManager.Instance.GetComponent<BillingManager>().Buy("island.diamond.10", confirm["receipt_id"].ToString(), 120, p => paid = p, null, null);
        Assert.True(Until(() => paid != null, 10));

        Application.LoadLevel("Top");
        Assert.True(Until(() => s.Received.Any(r => r.Path == "Billing/purchaseAndroid"), 300));
        Assert.True(Until(() => User.Instance.Diamond.Value == before + 10, 120));
        Assert.Equal(before + 10, s.State.Me.diamond_total);
        bool again = false;   // restored once: nothing is left to send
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
        var block = camera.Find("CoinListBlock").GetComponent<CoinListBlock>();
        Fragments.Push(block);
        var grid = camera.Find("CoinListBlock/Frame/Container/ScrollView/Grid");
        Assert.True(Until(() => grid.childCount == 3 && block.IsShow));
        EngineLoop.Run(30);
        var item = grid.GetComponentsInChildren<CoinListBlockItem>()[0];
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
        var push = GameManager.Instance.LocalPush;
        var now = Timer.NowDateTime();
        var lpc = LocalPushController.Instance;
        lpc.Register(now.AddMinutes(20), LocalPushController.Timing.After30Minutes, LocalPushController.Priority.Second, "畑", "実ったよ");
        lpc.Register(now.AddMinutes(10), LocalPushController.Timing.After30Minutes, LocalPushController.Priority.First, "合成", "できたよ");
        lpc.Register(now.AddMinutes(5), LocalPushController.Timing.After30Minutes, LocalPushController.Priority.First, "消した", "x").Dispose();
        lpc.Register(now.AddHours(2), LocalPushController.Timing.After30Minutes, LocalPushController.Priority.First, "遠い", "x");
        EngineLoop.Pause(true);
        Assert.Equal(2, push.Scheduled.Count);
        Assert.Equal("合成\vできたよ", push.Scheduled[0][1]);
        Assert.Equal("1800", push.Scheduled[0][3]);
        Assert.Equal("after24hours", push.Scheduled[1][0]);   // no 24-hour reservation: the invitation
        EngineLoop.Pause(false);
        Assert.Empty(push.Scheduled);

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
        Assert.Equal(2, remote.plugInStatus);
        Assert.Equal("device-token-1", remote.deviceToken);
        Application.LoadLevel("Top");
        Assert.True(Until(() => s.Received.Any(r => r.Path == "Top/index"), 120));
        Assert.Equal(OSInfo.getHashedStr("device-token-1"), s.Received.Last(r => r.Path == "Top/index").Form["hashed_reg_id"]);
    }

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
        Assert.Contains(s.Received, r => r.Path == "Top/checkIosOnRequest");
        var grid = camera.Find("OptionMenu/Frame/Container/ScrollView/Grid");
        Assert.True(grid.Find("PresentCode").gameObject.activeSelf);

        Click(grid.Find("AdvancedSettings").gameObject);
        var settings = camera.Find("AdvancedSettingsBlock/Frame/Container");
        Assert.True(Open(settings.parent.parent.GetComponent<AdvancedSettingsBlock>()));
        Assert.True(settings.Find("BGM/On").gameObject.activeSelf);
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

        Fragments.Pop();
        Assert.True(Open(menu));
        Click(grid.Find("Help").gameObject);
        Assert.True(Open(camera.Find("WebViewBlock").GetComponent<WebViewBlock>()));
        var page = WebView.Instance.GetComponent<WebViewObject>();
        Assert.Equal("http://support.example/Support/help", page.Url);
        Assert.True(page.Visible);
        page.CallFromJS("pop");                        // the page's own back link
        Assert.True(Open(menu));
    }

    [Fact]
    public void A7_Notices_page_and_news_list_with_read_marks()
    {
        var s = LogIn();
        var notices = new GameObject("Oshirase", typeof(WebViewObject)).AddComponent<OshiraseManager>();
        EngineLoop.Step();
        var page = notices.GetComponent<WebViewObject>();
        Assert.Equal("http://info.example/Information/index", page.Url);
        bool hidden = false;
        notices.OnHide = () => hidden = true;
        notices.Show();
        Assert.True(page.Visible);
        page.CallFromJS("hide");
        Assert.False(page.Visible);
        Assert.True(hidden);

        var infos = new Informations();
        infos.SetUnreadCount(2);
        infos.Fetch(1);
        Assert.True(Until(() => infos.Count() == 2, 120));
        Assert.Equal("6", s.Received.Last(r => r.Path == "Information/index").Form["count"]);
        Assert.Equal(2, infos.First().id);                // newest first
        var camera = Island.Player.Host.AccountMenus();
        var item = Island.UI.Base.InformationItem.Create(camera);
        item.Show(infos.First());
        Assert.True(item.transform.Find("Unread").gameObject.activeSelf);
        Click(item.gameObject);
        var popup = Shown<Island.UI.Base.InformationPopup>();
        Assert.Equal("メンテナンスのお知らせ", popup.transform.Find("Title").GetComponent<UILabel>().text);
        Assert.False(item.transform.Find("Unread").gameObject.activeSelf);
        Assert.Equal(1, infos.Unread.Value);
        Assert.True(Until(() => s.State.Infos.Single(i => i.id == 2).read_flag == 1, 60));
        infos.Fetch(1);                                   // the same page again adds nothing
        Assert.True(Until(() => s.Received.Count(r => r.Path == "Information/index") == 2, 60));
        EngineLoop.Run(10);
        Assert.Equal(2, infos.Count());
    }

    [Fact]
    public void A11_Camp_menu_opens_closes_and_reports_its_buttons()
    {
        World.Reset();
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
        Assert.Equal(Vector3.one, buttons.localScale);
        Assert.True(Until(() => shown, 60));
        Click(buttons.Find("Friend/Button").gameObject);
        Assert.Equal("friend", pressed);
        EngineLoop.Run(15);
        Assert.Equal(Vector3.zero, buttons.localScale);    // any button closes the menu

        Click(menu.transform.Find("Trigger").gameObject);
        Click(buttons.Find("Option/Button").gameObject);
        Assert.Equal("option", pressed);
    }

    [Fact]
    public void A8_Item_book_counts_the_finds_and_pays_a_reached_goal()
    {
        var s = LogIn();
        int v = Island.Master.DB.Version;
        SingletonMonobehaviour.Instance.StartCoroutine(Island.Master.DB.Download("http://game-server.example/Master/master.sql"));
        Assert.True(Until(() => Island.Master.DB.Version > v, 120));
        s.State.Add(1050195, 1);   // a second kind of food: the food goal is reached too
        bool stocked = false;   // the warehouse, as entering the camp reads it
        API.GetCampItemList().Subscribe(r => { GlobalObject.Instance.UserWarehouse.Import(r.GetJson()["camp_item_list"]); stocked = true; });
        Assert.True(Until(() => stocked, 120));
        var camera = Island.Player.Host.AccountMenus();
        EngineLoop.Step();
        var book = Pushed<ItemBook>(camera, "ItemBook");
        var genres = camera.Find("ItemBook/Frame/ScrollView/Grid").GetComponentsInChildren<ItemBookGenre>();
        Assert.True(Until(() => (genres = camera.Find("ItemBook/Frame/ScrollView/Grid").GetComponentsInChildren<ItemBookGenre>()).Length == 7));
        Assert.Equal("道具", genres[0].genreName.text);
        Assert.Equal("9/61", genres[0].genreNum.text);   // nine kinds of tools held
        var goals = camera.Find("ItemBook/Frame/Page/TabAchieve/Grid").GetComponentsInChildren<ItemBookAchieve>(true);
        Assert.Equal(3, goals.Length);
        string Label(ItemBookAchieve g, string path) => g.transform.Find("Frame/" + path).GetComponent<UILabel>().text;
        Assert.Equal(3, goals.Count(g => Label(g, "Label_btn") == "受け取る"));
        var reached = goals.Single(g => Label(g, "Label_title") == "動物アイテムを2コ集めよう！");
        Assert.Equal("達成報酬：肥料×3", Label(reached, "Label_reward"));
        int had = s.State.Amount(1040001);
        Click(camera.Find("ItemBook/Frame/Page/HideTabAchieve").gameObject);   // the goals tab
        Assert.Equal(1, camera.Find("ItemBook/Frame/Page").GetComponent<ItemBookPage>().CurrentTab.Value);
        Click(reached.transform.Find("Frame/Button").gameObject);
        var paid = Shown<IconPopup>();
        Assert.Equal("肥料を3コ受け取りました", paid.transform.Find("Frame/Label").GetComponent<UILabel>().text);
        Assert.Equal("達成済み", reached.transform.Find("Frame/Label_btn").GetComponent<UILabel>().text);
        Assert.Equal(had + 3, s.State.Amount(1040001));
    }
}
