/*
 * End-to-end scenarios that drive the game's scenes through a stepped engine loop and a fake game
 * server, then check what the player would see and what the server received. Each test starts from
 * Fresh, loads a scene and polls with Until, which steps frames until a condition holds or a frame
 * budget runs out. Shown waits for a popup to appear and settle before anything clicks it.
 * Relaunch simulates a restart that keeps saved preferences. ToTitle, Join and Leave bundle the
 * longer sequences that later tests reuse.
 */
using System;
using System.Collections;
using System.Linq;
using Island;
using Island.Model;
using Island.Tests;
using Island.UI;
using LitJson;
using UniRx;
using UnityEngine;
using Xunit;

public class SessionTests
{
    /// <summary>
    /// Returns whether cond became true within the frame budget; callers wrap it in Assert.True so
    /// a timeout fails the test instead of hanging. Tests pass small budgets where a step should be
    /// quick, so a slow step fails too.
    /// </summary>
    static bool Until(Func<bool> cond, int frames = 900) => EngineLoop.RunUntil(cond, frames);
    static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();
    static string Scene => Application.loadedLevelName;

    // A popup that has shown and whose buttons are wired (the show tween has finished).
    static T Shown<T>() where T : MonoBehaviour, IFragment
    {
        T p = null;
        // The assignment inside the lambda captures the popup on the frame it is both found and
        // showing, so the returned p is the instance the condition checked.
        Assert.True(Until(() => (p = Find<T>()) != null && p.IsShow));
        // Twenty more frames let the show tween finish so the buttons respond to simulated clicks.
        EngineLoop.Run(20);
        return p;
    }

    /// <summary>
    /// Builds a new fake server, optionally seeded with state, and clears the tutorial state and
    /// fragment stack, which would otherwise carry over from an earlier test.
    /// </summary>
    static GameServer.Server Fresh(GameServer.State state = null)
    {
        World.Reset();
        var server = World.Server(state);
        GameManager.TutorialStateNo = TutorialState.None;
        Fragments.ClearStack();
        return server;
    }

    /// <summary>
    /// Preferences are saved first so values written before the restart are still there after the
    /// engine loop and room server are reset and the player host registrations are redone.
    /// </summary>
    static void Relaunch()
    {
        PlayerPrefs.Save();
        EngineLoop.Reset(true);
        RoomServer.Reset();
        Island.Player.Host.RegisterAll();
    }

    [Fact]
    public void S1_First_launch_shows_notices_terms_and_graphics_then_the_download_scene()
    {
        Fresh();
        Application.LoadLevel("Starting");
        var m = Find<StartingManager>();
        EngineLoop.Run(3);
        // The guide with the notices is visible during the first frames.
        Assert.True(m.m_objGuide.activeSelf);
        Assert.Contains("無料", m.m_lblBody.text);
        // The body text must move on from the first notice to the second within 200 frames.
        Assert.True(Until(() => m.m_lblBody.text.Contains("ダウンロード"), 200));
        var terms = Shown<UseGuidePopup>();
        Assert.False(m.m_objGuide.activeSelf);
        Assert.InRange(Time.time, 8f, 9.5f);            // two notices of about four seconds each
        UICamera.SimulateClick(terms.transform.Find("Positive").gameObject);
        var graphics = Shown<TextPopup>();
        Assert.Equal("Starting", Scene);                 // the download waits for the choice
        UICamera.SimulateClick(graphics.popup.positiveButton.gameObject);
        Assert.True(Until(() => Scene == "StartingDownload", 30));
        // Pressing the positive button of the graphics choice stores 1 in HighQualityGraphic.
        Assert.Equal(1, OptionManager.Instance.HighQualityGraphic.Value);

        // A later launch (the install flag saved by a finished download) goes straight on.
        PlayerPrefs.SetInt(GameManager.InstalledKey, 1);
        Relaunch();
        Application.LoadLevel("Starting");
        // With the install flag set, Starting moves to the download scene within 5 frames and
        // never creates the terms popup.
        Assert.True(Until(() => Scene == "StartingDownload", 5));
        Assert.Null(Find<UseGuidePopup>());
    }

    [Fact]
    public void S2_Download_then_a_tap_skips_the_intro_movie_to_the_title()
    {
        var s = Fresh();
        // A 60-second intro movie gives the tap something to skip; the finally block restores 0 so
        // the setting does not carry into other tests, even when an assertion fails.
        VideoPlayerPlugin.Length = 60;
        try
        {
            Application.LoadLevel("StartingDownload");
            // The download counts as finished once it writes the install flag, within 300 frames.
            Assert.True(Until(() => PlayerPrefs.GetInt(GameManager.InstalledKey) == 1, 300));
            Assert.Contains(s.Received, r => r.Path == "Master/master.sql");
            Assert.Equal(4, Island.Master.Mission.Get(11).max_player);   // the master data is in
            EngineLoop.Run(30);
            Assert.Equal("StartingDownload", Scene);         // the movie holds the title back
            // A tap is a Began touch on one frame and an Ended touch on the next. The title must
            // then appear within 10 frames and before 30 seconds of game time, well short of the
            // 60-second movie.
            Input.SetTouches(new Touch(0, new Vector2(300, 300), TouchPhase.Began));
            EngineLoop.Step();
            Input.SetTouches(new Touch(0, new Vector2(300, 300), TouchPhase.Ended));
            Assert.True(Until(() => Scene == "Top", 10));
            Assert.True(Time.time < 30f);
            // The title's music, from a bundle the download listed.
            Assert.True(Until(() => UnityEngine.Object.FindObjectsOfType<AudioSource>().Any(a => a.clip != null && a.clip.name == "Common/BGM/bgm_title"), 30));
        }
        finally { VideoPlayerPlugin.Length = 0; }

        // The saved flag makes the next launch an installed one.
        Relaunch();
        // Installed is true after the restart because Relaunch saved the flag the download wrote.
        Assert.True(GameManager.Installed);
    }

    /// <summary>
    /// Reaches the title as an installed player. It sets the install flag, runs an optional hook to
    /// seed more preferences before launch, waits for Top and its Top/index request, then lets 30
    /// frames settle the screen.
    /// </summary>
    static void ToTitle(GameServer.State state = null, Action before = null)
    {
        var s = Fresh(state);
        PlayerPrefs.SetInt(GameManager.InstalledKey, 1);
        if (before != null) before();
        Application.LoadLevel("Starting");
        Assert.True(Until(() => Scene == "Top", 600));
        Assert.True(Until(() => s.Received.Any(r => r.Path == "Top/index"), 30));
        EngineLoop.Run(30);
    }

    /// <summary>
    /// A click on the title's container is the player's touch-to-start.
    /// </summary>
    static void TapTitle() => UICamera.SimulateClick(GameObject.Find("UI Root/Camera/Container"));

    [Fact]
    public void S3_Title_sends_a_new_user_to_the_tutorial_and_a_returning_one_to_camp()
    {
        // s supplies the master data for the new-install state and is later read for the requests
        // received and the returning player's id.
        var s = World.Server();
        ToTitle(GameServer.State.NewInstall(s.Master));
        Assert.Contains(s.Received, r => r.Path == "Top/index" && r.Form.ContainsKey("hashed_reg_id"));
        TapTitle();
        // A new user's tap sets the tutorial state to Question at once, before the scene change
        // completes.
        Assert.Equal(TutorialState.Question, GameManager.TutorialStateNo);
        Assert.True(Until(() => Scene == "TutorialQuestion", 10));

        ToTitle();
        Assert.Equal(s.State.Me.user_id, User.Instance.user_info.user_id);
        TapTitle();
        Assert.True(Until(() => Scene == "Base", 10));
    }

    [Fact]
    public void Title_resumes_a_cut_off_quest_or_clears_the_cache()
    {
        // Reconnection info for mission 11 is saved before launch, so the title tap offers to
        // resume the quest instead of going to camp.
        ToTitle(null, () => PlayerPrefs.SetString("Island_ReConnectionInfo", JsonMapper.ToJson(new Island.Quest.ReConnectionInfo { MissionId = 11, RoomName = "r" })));
        TapTitle();
        var resume = Shown<TextPopup>();
        Assert.Equal("探索の再開", resume.popup.transform.Find("Frame/Title/Label").GetComponent<UILabel>().text);
        UICamera.SimulateClick(resume.popup.positiveButton.gameObject);
        Assert.True(Until(() => Scene == "Quest", 10));

        ToTitle();
        // The cache clear button asks for confirmation. Accepting sets ForceCacheClear and returns
        // to Starting, and the flag stays set until the download clears the caches.
        UICamera.SimulateClick(GameObject.Find("UI Root/Camera/CacheClear"));
        UICamera.SimulateClick(Shown<TextPopup>().popup.positiveButton.gameObject);
        Assert.True(GlobalObject.Instance.ForceCacheClear);
        Assert.True(Until(() => Scene == "Starting", 10));
        Assert.True(Until(() => !GlobalObject.Instance.ForceCacheClear, 120));   // the download clears the caches
    }

    [Fact]
    public void Res_status_branches_restart_refuse_update_and_maintenance()
    {
        Fresh();
        var json = JsonMapper.ToObject("{\"maintenance_start_date\":\"10:00\",\"maintenance_end_date\":\"12:00\"}");
        // Status 0 passes, and status 2 throws a RefusedException carrying that status. Status 1
        // returns false and opens a dialog whose yes answer reloads Starting.
        Assert.True(ResStatusHandler.CheckResStatus(json, 0));
        Assert.Equal(2, Assert.Throws<RefusedException>(() => ResStatusHandler.CheckResStatus(json, 2)).status);
        Assert.False(ResStatusHandler.CheckResStatus(json, 1));
        DialogManager.Instance.Answer(true);
        Assert.Equal("Starting", Scene);                    // restart
        // The list is held once and read again below; each later check expects exactly one open
        // dialog.
        var dialogs = DialogManager.Instance.OpenDialogs;
        // Status 201 returns false with a single dialog that quotes the maintenance start time
        // from the json.
        Assert.False(ResStatusHandler.CheckResStatus(json, 201));
        Assert.Contains("10:00", dialogs.Single().message);
        // Status 200 also returns false. Answering no quits the game, and the one remaining dialog
        // holds the update message.
        Assert.False(ResStatusHandler.CheckResStatus(json, 200));
        DialogManager.Instance.Answer(false);
        Assert.True(EngineLoop.HasQuit);                    // maintenance closes the game
        Assert.Contains("アップデート", dialogs.Single().message);
    }

    [Fact]
    public void S4_Requests_queue_sign_retry_and_fail_as_the_server_answers()
    {
        var s = Fresh();
        // A fixed clock and user id make the request signature below predictable.
        Timer.Init(1700000000);
        User.Instance.user_info.user_id = 7;
        var order = new System.Collections.Generic.List<string>();
        // The second request is sent only once the first has been answered.
        API.GetUserData().Subscribe(_ => order.Add("a" + s.Received.Count(r => r.Path == "Top/checkName")));
        API.CheckName("ab").Subscribe(_ => order.Add("b"));
        Assert.True(Until(() => order.Count == 2, 60));
        // a0 proves that no checkName request had reached the server when GetUserData was
        // answered.
        Assert.Equal(new[] { "a0", "b" }, order);
        var got = s.Received[0];
        // t must be the SHA-256 of the user id, the path with underscores, and the now and r
        // fields that were sent, e.g. 7_Top_getUserData_<now>_<r>.
        Assert.Equal(Util.sha256(string.Format("7_Top_getUserData_{0}_{1}", got.Form["now"], got.Form["r"])), got.Form["t"]);

        Exception refused = null;
        // The server refuses an empty name, and the refusal reaches the error callback as a
        // RefusedException.
        API.ChangeName("").Subscribe(_ => { }, e => refused = e);
        Assert.True(Until(() => refused != null, 60));
        Assert.IsType<RefusedException>(refused);

        // An unanswered path is tried three times a second apart, then the player is asked.
        API.RequestDebug("http://game-server.example/No/where", new Hashtable());
        // After 300 frames the three failed tries have produced one dialog. Accepting it sends a
        // fourth try, and ClearRequestQueue then drops whatever is still queued.
        Assert.True(Until(() => DialogManager.Instance.OpenDialogs.Count == 1, 300));
        Assert.Equal(3, s.Received.Count(r => r.Path == "No/where"));
        DialogManager.Instance.Answer(true);
        Assert.True(Until(() => s.Received.Count(r => r.Path == "No/where") == 4, 30));
        API.ClearRequestQueue();
    }

    [Fact]
    public void S5_Room_session_creates_joins_leaves_and_starts_the_stage()
    {
        Fresh();
        LoadMaster();
        bool got = false;
        // The imported user info is copied further down into the remote players' properties.
        API.GetUserData().Subscribe(r => { User.Instance.Import(r.GetJson()["user_data"]); got = true; });
        Assert.True(Until(() => got, 60));
        // Running the static constructor first, and adding the component only if none exists,
        // leaves exactly one NetworkManager whatever an earlier test left behind.
        System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(NetworkManager).TypeHandle);
        if (Find<NetworkManager>() == null) new GameObject("NetworkManager").AddComponent<NetworkManager>();
        EngineLoop.Step();                                  // its connection state follows the client's each frame

        PeerState? state = null;
        NetworkManager.Connect().Subscribe(x => state = x);
        Assert.True(Until(() => state != null, 60));
        Assert.Equal(PeerState.JoinedLobby, state);

        // JoinRoom with no name creates a room whose name starts with the mission id and carries
        // the message. Mission 11's max_player of 4 becomes the room's player limit.
        RoomData room = Join(() => NetworkManager.JoinRoom(11, null, false, "hello"));
        Assert.StartsWith("11_", room.room_name);
        Assert.Equal("hello", room.message);
        Assert.Equal(4, (int)PhotonNetwork.room.maxPlayers);
        var friend = PhotonNetwork.AddRemotePlayer("friend");
        var info = User.Instance.user_info.ToHash();
        info["user_id"] = 8;
        friend.SetCustomProperties(new ExitGames.Client.Photon.Hashtable { { "user_id", 8 }, { "user_info", info } });
        // The friend's user_id and user_info properties make it count in the room's user list,
        // giving two entries.
        Assert.True(Until(() => NetworkManager.Room.Value.user_list.Count == 2, 30));

        Leave();
        // Rejoining by name, and again with only the third argument true, both reach the same
        // room, which the friend kept alive.
        Assert.Equal(room.room_name, Join(() => NetworkManager.JoinRoom(11, room.room_name)).room_name);
        Leave();
        Assert.Equal(room.room_name, Join(() => NetworkManager.JoinRoom(11, null, true)).room_name);

        Exception notMaster = null;                         // the friend kept the room, so it is its master
        NetworkManager.StageStart(11, room.room_name).Subscribe(_ => { }, e => notMaster = e);
        Assert.NotNull(notMaster);
        friend.LeaveRoom();
        // Once the friend leaves, this client becomes master and is allowed to start the stage.
        Assert.True(Until(() => PhotonNetwork.isMasterClient, 30));
        var late = PhotonNetwork.AddRemotePlayer("late");
        late.SetCustomProperties(new ExitGames.Client.Photon.Hashtable { { "user_id", 8 }, { "user_info", info } });

        ReceiveRaiseEventParam started = null;
        // The stage is preloaded before StageStart; the start answers with the room name and
        // closes the room to newcomers.
        NetworkManager.PreloadStage();
        NetworkManager.StageStart(11, room.room_name).Subscribe(e => started = e);
        Assert.True(Until(() => started != null, 60));
        Assert.Equal(room.room_name, (string)started.GetHash()["room_name"]);
        Assert.False(PhotonNetwork.room.open);
        Assert.Contains(late.Received, e => e.code == 100);     // the stage data reaches the other side
    }

    /// <summary>
    /// Runs a join, waits up to 60 frames for its room data, and checks that Photon is in a room of
    /// that name.
    /// </summary>
    static RoomData Join(Func<IObservable<RoomData>> join)
    {
        RoomData r = null;
        join().Subscribe(x => r = x);
        Assert.True(Until(() => r != null, 60));
        Assert.Equal(r.room_name, PhotonNetwork.room.name);
        return r;
    }

    /// <summary>
    /// Leaving must report JoinedLobby, clear the room and leave the connection in the lobby before
    /// the next join is attempted.
    /// </summary>
    static void Leave()
    {
        PeerState? left = null;
        NetworkManager.LeaveRoom().Subscribe(x => left = x);
        Assert.True(Until(() => left != null, 60));
        Assert.Equal(PeerState.JoinedLobby, left);
        Assert.Null(PhotonNetwork.room);
        Assert.True(Until(() => PhotonNetwork.connectionStateDetailed == PeerState.JoinedLobby, 60));
        EngineLoop.Step();                                  // NetworkManager reads the state each frame
    }

    /// <summary>
    /// Downloads the master data so mission 11 can be looked up by id.
    /// </summary>
    static void LoadMaster()
    {
        World.Download();
    }

    [Fact]
    public void S6_Scene_changes_keep_the_managers_and_empty_the_screen_stacks()
    {
        Fresh();
        Assert.NotNull(GameManager.Instance);
        EngineLoop.Run(3);
        Application.LoadLevel("Top");
        var fade = TransitionManager.Instance;
        var black = fade.transform.Find("Black").GetComponent<SpriteRenderer>().material;
        bool done = false;
        // A one-second fade leaves the overlay's alpha between 0.3 and 0.7 after 15 frames and at
        // exactly 1 when it completes.
        fade.FadeOut(1f).Subscribe(_ => done = true);
        EngineLoop.Run(15);
        Assert.InRange(black.color.a, 0.3f, 0.7f);
        Assert.True(Until(() => done, 30));
        Assert.Equal(1f, black.color.a);

        // Back key: the last operation runs first; one answering true is taken off.
        var ran = new System.Collections.Generic.List<int>();
        BackButton.Instance.PushOperation(() => { ran.Add(1); return Observable.Return(true); });
        BackButton.Instance.PushOperation(() => { ran.Add(2); return Observable.Return(true); });
        // Each press is a key-down frame followed by a key-up frame, so the back key fires once
        // per loop.
        for (int i = 0; i < 2; i++) { Input.SetKey(KeyCode.Escape, true); EngineLoop.Step(); Input.SetKey(KeyCode.Escape, false); EngineLoop.Step(); }
        Assert.Equal(new[] { 2, 1 }, ran);

        // A popup pushed onto the fragment stack is popped by the back key.
        TextPopup.Create().SetTitle("t").SetText("x").PushTo();
        var popup = Shown<TextPopup>();
        Assert.Equal("x", popup.transform.Find("Label").GetComponent<UILabel>().text);
        // The key is released without another step; the frames run by Until carry the pop.
        Input.SetKey(KeyCode.Escape, true); EngineLoop.Step(); Input.SetKey(KeyCode.Escape, false);
        Assert.True(Until(() => popup == null, 30));

        // A popup is left open across the scene change to show that the change empties the stack.
        TextPopup.Create().SetText("y").PushTo();
        Shown<TextPopup>();
        SceneManager.Instance.ChangeToStartingScene();
        EngineLoop.Run(2);
        Assert.Equal("Starting", Scene);
        Assert.Same(fade, TransitionManager.Instance);      // kept across the scene change
        Assert.False(Fragments.Pop());                      // the old scene's stack was emptied
    }
}
