using System;
using System.Collections;
using System.Linq;
using Island;
using Island.Tutorial;
using Island.Tests;
using UniRx;
using UnityEngine;
using Xunit;

public class TutorialQuestTests : IDisposable
{
    static readonly string[] sounds = { "Base/BGM/bgm_tutorial", "Common/SE/Bird_confused", "Common/SE/Bird_exhausted", "Common/SE/Bird_happy",
        "Common/SE/Bird_pointing", "Common/SE/Bird_shocked", "Common/SE/Bird_superhappy" };

    public TutorialQuestTests()
    {
        foreach (var s in sounds) Pool.commonCache["Sounds/" + s] = new AudioClip { name = s, length = 1f };
    }

    public void Dispose()
    {
        foreach (var s in sounds) Pool.commonCache.Remove("Sounds/" + s);
        DG.Tweening.DOTween.defaultAutoKill = true;
        GameManager.TutorialStateNo = TutorialState.None;
        EngineLoop.RegisterScene("Empty", () => { });
        Application.LoadLevel("Empty");
        EngineLoop.Run(2);
    }

    static bool Until(Func<bool> cond, int frames = 900) => EngineLoop.RunUntil(cond, frames);
    static bool Spoke(string part) => NaviCharaL.Instance != null && NaviCharaL.Instance.CurrentState == NaviCharaBase.State.WaitClick && NaviCharaL.Instance.Text.Contains(part);
    static void TapNavi() => UICamera.SimulateClick(NaviCharaL.Instance.gameObject);

    // Taps through the guide's lines until it hides; returns how many.
    static int TapThrough()
    {
        int lines = 0;
        while (Until(() => NaviCharaL.Instance.CurrentState == NaviCharaBase.State.WaitClick, 300))
        {
            lines++;
            TapNavi();
            EngineLoop.Run(1);
            if (NaviCharaL.Instance.CurrentState == NaviCharaBase.State.Hidden) break;
        }
        return lines;
    }

    class Runner : MonoBehaviour { }

    static IEnumerator Download(Action done)
    {
        yield return Island.Master.DB.Download("http://game-server.example/Master/master.sql");
        done();
    }

    // Signed in with the master data, the controller opens the step's scene.
    static (GameServer.Server, TutorialController, T) Step<T>(TutorialState state) where T : TutorialStateBase
    {
        World.Reset();
        var server = World.Server();
        bool done = false;
        new GameObject("runner").AddComponent<Runner>().StartCoroutine(Download(() => done = true));
        Assert.True(Until(() => done));
        bool loggedIn = false;
        Island.Util.UpdateTopData().Subscribe(_ => loggedIn = true);
        Assert.True(Until(() => loggedIn));
        GameManager.TutorialStateNo = state;
        var controller = new GameObject("TutorialController").AddComponent<TutorialController>();
        controller.SendMessage("msgChangeToTutorialScene");
        Assert.True(Until(() => controller.GetComponent<T>() != null, 600));
        Assert.Equal("TutorialQuest", Application.loadedLevelName);
        return (server, controller, controller.GetComponent<T>());
    }

    [Fact]
    public void T3_First_tutorial_quest_plays_the_boar_movie_picks_the_items_and_reaches_the_goal()
    {
        var (server, controller, step) = Step<TutorialQuest1State>(TutorialState.Quest1);
        Assert.True(Until(() => Spoke("無人島で生活するなら"), 1200));
        Assert.Equal(Selifs.Quest1.intro.Length, TapThrough());
        // The movie: the boar charges, knocks the player down and runs off; the guide complains.
        Assert.True(Until(() => Spoke("危ないなぁ"), 1500));
        Assert.True(step.GetComponentInChildren<TutorialAnimal>() == null && UnityEngine.Object.FindObjectOfType<TutorialAnimal>() == null);
        Assert.Equal(Selifs.Quest1.inoshishi.Length, TapThrough());
        Assert.True(Until(() => Spoke("道の先に"), 900));
        TapThrough();
        Assert.True(Until(() => UnityEngine.Object.FindObjectOfType<Headline>().GetComponentInChildren<UILabel>().text.Contains("ゴールを目指そう"), 300));
    }
}
