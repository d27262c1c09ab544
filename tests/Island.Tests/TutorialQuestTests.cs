using System;
using System.Collections;
using System.Linq;
using Island;
using Island.Tutorial;
using Island.Tests;
using UniRx;
using Island.UI.Quest;
using UnityEngine;
using Xunit;

// The tutorial's quest steps, walked by T1.
public partial class TutorialTests
{
    static void Tap(Component target) => QuestTests.Tap(target);

    static FanIcon[] Icons() => UnityEngine.Object.FindObjectsOfType<FanIcon>().Where(i => i.gameObject.activeInHierarchy && i.Model != null).ToArray();
    static FanIcon Icon(int item_id) => Icons().Single(i => i.Model.Item != null && i.Model.Item.item_id == item_id);
    static FanIcon Entry(string adapterName, string under = null) =>
        Icons().Single(i => i.Model.Children != null && i.Model.Children.AdapterName == adapterName && i.Model.Parent.AdapterName == under);
    static void Click(FanIcon icon) => UICamera.SimulateClick(icon.transform.Find("Container").gameObject);

    // The first quest: the boar movie, the items picked, the goal reached.
    static void Quest1(GameServer.Server server)
    {
        var step = Step<TutorialQuest1State>();
        Assert.True(Until(() => Spoke("無人島で生活するなら"), 1200));
        Assert.Equal(Selifs.Quest1.intro.Length, TapThrough());
        // The movie: the boar charges, knocks the player down and runs off; the guide complains.
        Assert.True(Until(() => Spoke("危ないなぁ"), 1500));
        Assert.True(step.GetComponentInChildren<TutorialAnimal>() == null && UnityEngine.Object.FindObjectOfType<TutorialAnimal>() == null);
        Assert.Equal(Selifs.Quest1.inoshishi.Length, TapThrough());
        Assert.True(Until(() => Spoke("道の先に"), 900));
        TapThrough();
        Assert.True(Until(() => UnityEngine.Object.FindObjectOfType<Headline>().GetComponentInChildren<UILabel>().text.Contains("ゴールを目指そう"), 300));

        // Near the branch the guide points at what lies around; then each item, tapped, is walked to and picked up.
        var me = Island.Quest.Player.LocalPlayer;
        var items = UnityEngine.Object.FindObjectsOfType<QuestFixedItem>().OrderBy(i => i.itempair.item_id != 1030299).ToArray();
        Assert.Equal(3, items.Length);
        me.MoveToImmediate(items[0].Transform.position + new Vector3(0, 0, 3));
        Assert.True(Until(() => Spoke("何か落ちている"), 600));
        Assert.Equal(Selifs.Quest1.preitempickup.Length, TapThrough());
        Assert.True(Until(() => items.All(i => i.isPickupReady), 300));
        foreach (var item in items)
        {
            var id = item.itempair.item_id;
            me.MoveToImmediate(item.Transform.position + new Vector3(0, 0, 3));
            EngineLoop.Run(10);
            Tap(item);
            Assert.True(Until(() => GlobalObject.Instance.UserRucksack.GetItemAmount(id) == 1, 300));
            Assert.True(Until(() => NaviCharaL.Instance.CurrentState == NaviCharaBase.State.WaitClick, 300));
            TapThrough();
        }

        // At the goal gate the tutorial ends: the scene is reported and the controller moves on to the camp.
        var gate = UnityEngine.Object.FindObjectOfType<Island.Quest.MapManager>().GetQuestMap(me.CurrentTile).Gateways[3];
        gate.SendMessage("OnTriggerEnter", me.GetComponent<Collider>());
        Assert.True(Until(() => Spoke("ゴール") || NaviCharaL.Instance.CurrentState == NaviCharaBase.State.WaitClick, 300));
        TapThrough();
        Assert.True(Until(() => GameManager.TutorialStateNo == TutorialState.BaseCampKoya1, 900));
        var sent = server.Received.Last(r => r.Path == "Tutorial/index");
        Assert.Equal("3", sent.Form["scene"]);
        Assert.True(Until(() => Application.loadedLevelName == "Base", 300));
    }

    // Yashinomi: stamina drains, then the coconut is picked and eating guided.
    static void Yashinomi(GameServer.Server server)
    {
        Step<TutorialYashinomiState>();
        Assert.True(Until(() => Spoke("探索中に"), 1200));
        TapThrough();
        var me = Island.Quest.Player.LocalPlayer;
        var user = Island.Model.User.Instance;
        Assert.Equal(500, user.Stamina.Value);                                          // the step tops stamina up

        // Near the sweet potatoes the guide speaks, and walking costs stamina from then on: the player walks until low.
        me.MoveToImmediate(new Vector3(-10, 0, 20));
        Assert.True(Until(() => NaviCharaL.Instance.CurrentState == NaviCharaBase.State.WaitClick, 300));
        TapThrough();
        EngineLoop.Run(1);                                                              // the pad takes a touch a frame after the guide
        Input.SetTouches(new Touch(0, new Vector2(Screen.width / 2, Screen.height / 4), TouchPhase.Began));
        EngineLoop.Run(1);
        Input.SetTouches(new Touch(0, new Vector2(Screen.width / 2, Screen.height * 5 / 8), TouchPhase.Moved));
        Assert.True(Until(() => user.Stamina.Value <= 1000 / 6, 1200));
        Input.SetTouches();

        // A coconut shows up near the player; the guide says to eat it. Tapped, it is walked to and picked up.
        Assert.True(Until(() => Spoke("スタミナが減ってきた"), 600));
        Assert.Equal(Selifs.Yashinomi.staminaone.Length, TapThrough());
        var coconut = UnityEngine.Object.FindObjectsOfType<QuestFixedItem>().Single(i => i.itempair.item_id == 1032151);
        Assert.True(coconut.isPickupReady);
        Tap(coconut);
        Assert.True(Until(() => GlobalObject.Instance.UserRucksack.GetItemAmount(1032151) == 1, 300));
        TapThrough();

        // Tapping oneself opens the own menu with only "つかう" live, the way to eat it.
        Tap(me);
        Assert.True(Until(() => Icons().Any(), 60));
        EngineLoop.Run(30);
        Assert.Equal(new[] { "つかう" }, Icons().Where(i => i.IsEnabled).Select(i => i.Model.Children.AdapterName));
        // つかう, then the rucksack, then the coconut: eaten, it fills stamina.
        Click(Entry("つかう"));
        EngineLoop.Run(30);
        Click(Entry("リュック", "つかう"));
        EngineLoop.Run(30);
        Click(Icon(1032151));
        Assert.True(Until(() => GlobalObject.Instance.UserRucksack.GetItemAmount(1032151) == 0, 300));
        Assert.Equal(500, user.Stamina.Value);
        // Full again, the guide explains resting.
        Assert.True(Until(() => Spoke("スタミナが減らないよ"), 600));
        TapThrough();

        // The sweet potatoes show up; picked, back at the start gate the rest is handed over, the step ends and reports.
        QuestFixedItem potato = null;
        Assert.True(Until(() => (potato = UnityEngine.Object.FindObjectsOfType<QuestFixedItem>().FirstOrDefault(i => i.itempair.item_id == 1050195 && i.isPickupReady)) != null, 300));
        me.MoveToImmediate(potato.Transform.position + new Vector3(3, 0, 0));
        EngineLoop.Run(10);
        Tap(potato);
        Assert.True(Until(() => GlobalObject.Instance.UserRucksack.GetItemAmount(1050195) == 5, 300));
        TapThrough();
        var gate = UnityEngine.Object.FindObjectOfType<Island.Quest.MapManager>().GetQuestMap(me.CurrentTile).Gateways[1];
        gate.SendMessage("OnTriggerEnter", me.GetComponent<Collider>());
        Assert.True(Until(() => NaviCharaL.Instance.CurrentState == NaviCharaBase.State.WaitClick, 300));
        TapThrough();
        Assert.True(Until(() => GameManager.TutorialStateNo == TutorialState.BaseCampKoya2, 1500));
        Assert.Equal("5", server.Received.Last(r => r.Path == "Tutorial/index").Form["scene"]);
    }
}
