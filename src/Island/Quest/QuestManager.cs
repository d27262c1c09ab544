/*
 * Runs the quest scene. Awake gathers the scene's managers, builds reactive state about players
 * and contribution, then starts one asynchronous load chain: connect, join or rejoin a room,
 * preload assets and maps, set weather and music, spawn the local player and show the first tile.
 * Photon's message queue stays paused from the join until the player and tile exist. Most
 * subscriptions go into one CompositeDisposable that OnDestroy disposes. Popups for start gate,
 * goal gate, death, continue and retire lead to scene changes after a network disconnect, and
 * stamina is cached each frame and written to PlayerPrefs on destroy, pause and quit.
 */
namespace Island.Quest
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using ExitGames.Client.Photon;
	using Island;
	using Island.Base;
	using Island.Model;
	using Island.Model.Quest;
	using Island.UI;
	using Island.UI.Quest;
	using UniRx;
	using UnityEngine;

	/// <summary>
	/// Scene-scoped singleton: Awake sets the static instance and OnDestroy clears it, so Instance
	/// is null whenever no quest scene is loaded.
	/// </summary>
	public class QuestManager : MonoBehaviour
	{
		private static QuestManager instance;
		public static QuestManager Instance { get { return instance; } }
		/// <summary>
		/// Starts at 0 so late subscribers get the latest value. It rises through 0.2, 0.4, 0.6 and
		/// 0.9 to 1 and then completes, or it errors once the player picks retry or camp after a
		/// failed load. The solo path is the only one that reports 0.4, and the reconnect path
		/// reports neither 0.2 nor 0.4.
		/// </summary>
		private BehaviorSubject<Tuple<float>> loadProgress = new BehaviorSubject<Tuple<float>>(new Tuple<float>(0));
		public IObservable<Tuple<float>> LoadProgress { get { return this.loadProgress.AsObservable(); } }
		/// <summary>
		/// Set when StageClear arrives. After that, OnStart and OnGoal do nothing.
		/// </summary>
		public bool Cleared { get; private set; }
		public MapManager MapManager { get; private set; }
		public InputManager InputManager { get; private set; }
		public PresentManager PresentManager { get; private set; }
		public TrackingCamera TrackingCamera { get; private set; }
		public StageEffectManager StageEffectManager { get; private set; }
		public WeatherManager WeatherManager { get; private set; }
		/// <summary>
		/// True while some player on the local player's tile, the local player included, has
		/// Tension equal to Constants.TensionMax.
		/// </summary>
		public ReactiveProperty<bool> SameTileWithTensionMax { get; private set; }
		/// <summary>
		/// Sum over users of the latest contribution count each one reported.
		/// </summary>
		public ReactiveProperty<int> TotalContributionCount { get; private set; }
		public List<long> RewardReceivedObjects = new List<long>();

		private ContributionRateList contributionRateList;
		private Timeline timeline;
		private QuestDisconnected questDisconnected;
		private Camera mainCamera;
		private QuestUIManager uiManager;
		/// <summary>
		/// Copied from stamina every frame so OnDestroy, pause and quit can persist it.
		/// </summary>
		private int lastStamina;
		private IDisposable notifyDeadDisposable;
		/// <summary>
		/// Static, so it survives the scene reload that the retry action triggers. Awake reads it
		/// once and resets it.
		/// </summary>
		private static bool IsRetry = false;

		public Island.Model.Quest.InQuestInventory Inventory { get; private set; }

		private CompositeDisposable disposables = new CompositeDisposable();

		void Awake()
		{
			instance = this;
			QualitySettings.shadowDistance = 25f;
			// Wraps the user's rucksack for the duration of the quest.
			Inventory = new InQuestInventory(GlobalObject.Instance.UserRucksack);
			MapManager = FindObjectOfType<MapManager>();
			InputManager = FindObjectOfType<InputManager>();
			PresentManager = FindObjectOfType<PresentManager>();
			TrackingCamera = FindObjectOfType<TrackingCamera>();
			StageEffectManager = FindObjectOfType<StageEffectManager>();
			WeatherManager = FindObjectOfType<WeatherManager>();
			questDisconnected = FindObjectOfType<QuestDisconnected>();
			contributionRateList = FindObjectOfType<ContributionRateList>();
			timeline = FindObjectOfType<Timeline>();
			uiManager = FindObjectOfType<QuestUIManager>();
			// The roster is rebuilt whenever a player is created or destroyed, and DelayUntil is
			// keyed on a creation seen while LocalPlayer is set, because later steps read
			// Player.LocalPlayer. For each roster, every player's tile changes are merged behind a
			// leading null so the check runs once at once; Switch drops the previous roster's
			// streams. Each tile change recomputes who shares the local tile, CombineLatest joins
			// their Tension streams, and the result is true if any value equals TensionMax.
			// Example: tensions [3, TensionMax] give true.
			SameTileWithTensionMax = Player.OnPlayerCreate
				.Merge(Player.OnPlayerDestroy)
				.DelayUntil(Player.OnPlayerCreate.Where((Player _) => Player.LocalPlayer != null))
				.Select((Player _) => Player.Players.Values)
				.Select((System.Collections.Generic.Dictionary<int, Player>.ValueCollection players) => Observable.Merge(
						Observable.Return<QuestMapTile>(null),
						Observable.Merge(
							players.Select((p) => p.CurrentTileChanges)
						)
					)
				)
				.Switch()
				.Select((QuestMapTile tiles) => Player.Players.Values.Where(p => p.CurrentTile == Player.LocalPlayer.CurrentTile))
				.Select((IEnumerable<Player> sameTilePlayers) => sameTilePlayers.Select((Player p) => p.Tension))
				.Select((System.Collections.Generic.IEnumerable<IObservable<int>> tensions) => Observable.CombineLatest(tensions))
				.Switch()
				.Select((IList<int> tensionValues) => tensionValues.Contains(Constants.TensionMax))
				.ToReactiveProperty(false)
				.AddTo(disposables);

			// One dictionary lives across all events and holds the last count per user_id, so a
			// repeat overwrites rather than adds. Example: user 5 sends 3, user 7 sends 2, then
			// user 5 sends 4, giving {5:4, 7:2} and a total of 6.
			TotalContributionCount = NetworkManager.OnEventCall.Where((ReceiveRaiseEventParam e) => e.eventCode == CustomEventCode.SetContributionCount)
				.Scan(new Dictionary<int, int>(), (Dictionary<int, int> dic, ReceiveRaiseEventParam r) =>
				{
					int key = (int)r.GetHash()["user_id"];
					if (!dic.ContainsKey(key))
						dic.Add(key, 0);
					dic[key] = (int)r.GetHash()["count"];
					return dic;
				})
				.Select(dic => dic.Values.Sum())
				.ToReactiveProperty(0)
				.AddTo(disposables);


			// Consumed here so the retry flag affects only this one load.
			bool isRetry = IsRetry;
			IsRetry = false;
			Debug.Log("isRetry: " + isRetry);
			var connectionInfo = ReConnectionInfo.Get();
			bool isReConnecting = false;
			// Connect is merged with a stream that turns any disconnect into an error. A drop
			// during loading therefore fails the whole chain into the error handler below.
			IObservable<Unit> onJoinStart =
				Observable.Merge(
					NetworkManager.Connect(),
					NetworkManager.DisconnectStream.SelectMany(_ => Observable.Throw<PeerState>(new System.Exception("Disconnected")))
				).Select(_ => Unit.Default);
			// No selected mission and no room data: the quest is resumed from the saved
			// ReConnectionInfo.
			if (GlobalObject.Instance.SelectQuestMissionId == 0 && GlobalObject.Instance.CurrentRoomData == null)
			{
				// With nothing saved there is nothing to resume. The dialog sends the player to
				// camp, and the return skips every subscription set up later in Awake.
				if (connectionInfo == null)
				{
					DialogManager.Instance.SetLabel("キャンプへ", "キャンプへ", "キャンプへ");
					DialogManager.Instance.ShowSubmitDialog("情報取得エラー", "情報の読み込みに失敗しました", (bool result) => { ForcedToGoCamp(); });
					return;
				}
				Debug.Log(connectionInfo);
				isReConnecting = true;
				// Stamina and mission id are restored before JoinRoom, which reads
				// SelectQuestMissionId.
				User.Instance.Stamina.Value = connectionInfo.Stamina;
				GlobalObject.Instance.SelectQuestMissionId = connectionInfo.MissionId;
				// Rejoins the saved room, records it and clears the saved info. It then waits up
				// to 10 seconds for a PreloadStage event to rebuild NextQuestData, fetches full
				// reconnection data to refill the inventory, and imports the camp item list into
				// the warehouse. A timeout or failed call ends in the error handler.
				onJoinStart =
					onJoinStart
						.SelectMany(_ => NetworkManager.JoinRoom(GlobalObject.Instance.SelectQuestMissionId, connectionInfo.RoomName, false))
						.Do(_ =>
						{
							GlobalObject.Instance.CurrentRoomData = NetworkManager.Room.Value;

							if (GlobalObject.Instance.CurrentRoomData != null)
								Debug.Log(string.Format("RoomName: {0}", GlobalObject.Instance.CurrentRoomData.room_name));
							else
								Debug.Log("RoomNameNull");
						})
						.Do(_ => ReConnectionInfo.Clear())
						.SelectMany(_ => NetworkManager.OnEventCall.Where(r => r.eventCode == CustomEventCode.PreloadStage).Timeout(TimeSpan.FromSeconds(10.0)))
						.Do(_ => Debug.Log("PreloadStage受信2"))
						.Do(r => GlobalObject.Instance.NextQuestData = new StageStart(r.GetHash()))
						.SelectMany(_ => QuestAPI.GetFullReConnectionInfo())
						.Do(_ => Debug.Log("GetFullReConnection受信"))
						.Do((r) =>
						{
							// item_list may be absent, in which case the inventory is left as is.
							object[] itemList = (object[])r.GetHash()["item_list"];
							if (itemList != null)
							{
								var items = itemList.Select((object hash) => new ItemPair((ExitGames.Client.Photon.Hashtable)hash));
								Inventory.Add(items, null);
							}
						})
						.SelectMany(_ => API.GetCampItemList())
						.Do(r =>
						{
							GlobalObject.Instance.UserWarehouse.Import(r.GetJson()["camp_item_list"]);
						})
						.Select(_ => Unit.Default);
			}
			else if (GlobalObject.Instance.SelectMission.max_player == 1 || GlobalObject.Instance.CurrentRoomData.user_list.Count == 1 && isRetry)
			{
				// Joins with a null room name and true as the last argument. It asks the server to
				// preload the stage, waits up to 10 seconds for the PreloadStage reply, calls
				// StageStart on the joined room, and passes the reply hash through to build
				// NextQuestData.
				onJoinStart =
					onJoinStart
						.SelectMany(_ => NetworkManager.JoinRoom(GlobalObject.Instance.SelectQuestMissionId, null, true))
						.Do(_ => loadProgress.OnNext(new Tuple<float>(0.2F)))
						.SelectMany(_ =>
						{
							NetworkManager.PreloadStage();
							return NetworkManager.StatusErrorHandled
								.Where(r => r.eventCode == CustomEventCode.PreloadStage)
								.Select(e => e.GetHash())
								.Timeout(TimeSpan.FromSeconds(10.0));
						})
						.Do(_ => loadProgress.OnNext(new Tuple<float>(0.4F)))
						.SelectMany(hash =>
							NetworkManager.StageStart(GlobalObject.Instance.SelectQuestMissionId, NetworkManager.Room.Value.room_name).Select(_ => hash)
						)
						.SelectMany(hash =>
						{
							GlobalObject.Instance.NextQuestData = new StageStart(hash);
							GlobalObject.Instance.CurrentRoomData = NetworkManager.Room.Value;
							// Pausing the queue holds incoming Photon events until the player and
							// first tile exist; it is resumed in the tail chain.
							PhotonNetwork.isMessageQueueRunning = false;
							return Observable.Return(Unit.Default);
						});
			}
			else
			{
				// Joins the room chosen before this scene. This branch does not set NextQuestData,
				// so the steps below use whatever GlobalObject already holds.
				onJoinStart =
					onJoinStart
						.SelectMany(_ => NetworkManager.JoinRoom(GlobalObject.Instance.SelectQuestMissionId, GlobalObject.Instance.CurrentRoomData.room_name, false, null))
						.Do(_ => loadProgress.OnNext(new Tuple<float>(0.2F)))
						.Do(_ => PhotonNetwork.isMessageQueueRunning = false)
						.Select(_ => Unit.Default);
			}


			// Shared tail: the contribution property holds the saved value when reconnecting and 0
			// otherwise. Contribution list and timeline share the total counter, then assets and
			// maps load, weather and music are set, the player spawns and the first tile is shown.
			// Take(1) makes the success handler run at most once.
			onJoinStart
				.Do(_ =>
				{
					var hash = PhotonNetwork.player.customProperties;
					hash["contribution"] = isReConnecting ? connectionInfo.Contribution : 0;
					PhotonNetwork.player.SetCustomProperties(hash);
				})
				.Do(_ => contributionRateList.Init(GlobalObject.Instance.SelectMission, GlobalObject.Instance.NextQuestData, TotalContributionCount))
				.Do(_ => timeline.Init(GlobalObject.Instance.SelectMission, GlobalObject.Instance.NextQuestData, TotalContributionCount))
				.SelectMany(_ => PreloadUsedResources(GlobalObject.Instance.NextQuestData))
				.Do(_ => loadProgress.OnNext(new Tuple<float>(0.6F)))
				.SelectMany(_ => MapManager.LoadMaps(GlobalObject.Instance.NextQuestData))
				.Do(_ => loadProgress.OnNext(new Tuple<float>(0.9F)))
				.Do(_ =>
				{
					WeatherManager.ApplyTime(GlobalObject.Instance.NextQuestData.mission_time);
					// A mission_time_fixed of 1 freezes the clock at mission_time.
					WeatherManager.AutoProgress = GlobalObject.Instance.NextQuestData.mission_time_fixed != 1;
					WeatherManager.TimeRate = 10;
					if ((UnityEngine.Random.Range(0, 10)) > 9)
					{
						WeatherManager.Cloud(0.7f);
						WeatherManager.CloudSpeed(0.8f);

						//雨
						WeatherManager.Rain(0.5f);
					}
					else
					{
						WeatherManager.Cloud(0.4f);
						WeatherManager.CloudSpeed(0.4f);
					}

					// BGM取得＆変更
					SetBGM();
				})
				.Do(_ => CreatePlayer())
				.SelectMany(unit =>
				{
					// Resumes at the saved tile coordinates, otherwise at the tile with start_flag
					// 1. SingleOrDefault gives null when none match and throws when several do.
					if (isReConnecting)
						return MapManager.ShowTile(0, MapManager.Tiles.SingleOrDefault(t => t.X == connectionInfo.LastTileX && t.Y == connectionInfo.LastTileY), true);
					else
						return MapManager.ShowTile(0, MapManager.Tiles.SingleOrDefault(t => t.start_flag == 1), true);
				})
				.Do(_ =>
				{
					// Input stays unbound until the start animation completes.
					InputManager.UnDelegates();
				})
				.SelectMany(_ =>
				{
					// Resumed only once the player and tile exist, so held events now reach live
					// objects. The ten-frame wait delays the success handler.
					PhotonNetwork.isMessageQueueRunning = true;
					return Observable.EveryUpdate().Skip(10).Take(1); // 足りないのでちょっと待つ
				})
				.Take(1)
				.Subscribe(
					_ =>
					{
						loadProgress.OnNext(new Tuple<float>(1));
						loadProgress.OnCompleted();
						// A resumed quest already paid its entry stamina, so only a fresh entry is
						// charged.
						if (!isReConnecting)
							User.Instance.AddStamina(-GlobalObject.Instance.SelectMission.Stage.stamina_enter);


						// Writes resume data so an interrupted session can rejoin.
						ReConnectionInfo.Save();

						// Input and the back-button retire prompt are enabled only after the start
						// animation. Missions 12 and 16 also open a tutorial explanation.
						StageEffectManager.QuestStartAnimation().Subscribe(() =>
						{
							Debug.Log("OnCompleted");
							InputManager.Delegates();
							BackButton.Instance.PushOperation(() =>
							{
								AskRetire(true);
								return Observable.Return(false);
							}).AddTo(disposables);

							if (GlobalObject.Instance.SelectMission.mission_id == 12)
								Island.Tutorial.Kinou.Explain(Island.Tutorial.Setsumei.emotion, true);
							else if (GlobalObject.Instance.SelectMission.mission_id == 16)
								Island.Tutorial.Kinou.Explain(Island.Tutorial.Setsumei.ryouriageru, true);
						}).AddTo(disposables);

						// The Ready event goes to all receivers, this client included, and feeds
						// OpenRoomWhenInitializingCompleted on every client.
						SendInitializeCompleteEvent();
						BroadcastMessage("OnQuestInit", SendMessageOptions.DontRequireReceiver);
						questDisconnected.StartObserveDisconnect();
					},
					e =>
					{
						UI.UITouchGuard.EnableTouch();
						// A failed resume clears the saved info and forces a return to camp, with
						// no retry offered.
						if (isReConnecting)
						{
							ReConnectionInfo.Clear();
							DialogManager.Instance.SetLabel("キャンプへ", "キャンプへ", "キャンプへ");
							DialogManager.Instance.ShowSubmitDialog("再開できませんでした", "探索を再開できませんでした。\nキャンプへ戻ります", (bool result) => { ForcedToGoCamp(); });
							return;
						}

						Action goCamp = () => { ForcedToGoCamp(); loadProgress.OnError(e); };
						// Retry sets the static flag and resumes the queue before reloading this
						// scene. The next Awake then takes the solo branch if the room held one
						// user. Both choices put loadProgress into an error state.
						Action retry = () => { IsRetry = true; PhotonNetwork.isMessageQueueRunning = true; SceneManager.Instance.ChangeToQuestScene(); loadProgress.OnError(e); };
						DialogManager.Instance.SetLabel("リトライ", "キャンプへ", "閉じる");
						DialogManager.Instance.ShowSelectDialog("通信エラー", "読み込みに失敗しました", (bool result) =>
						{
							Debug.Log(result);
							// true is the retry button and false is camp.
							if (result)
								retry();
							else
								goCamp();
						});
					}

				).AddTo(disposables);

			// Set up synchronously while the load chain is still running.
			OpenRoomWhenInitializingCompleted();
			SubscribeSubMissionUpdate();
			SubscribeQuestClear();
			SubscribeTensionChanges();
			MapManager.OnStart.Subscribe(_ => OnStart()).AddTo(disposables);
			MapManager.OnGoal.Subscribe(_ => OnGoal()).AddTo(disposables);
			MapManager.OnMoved.Subscribe(_ => ReConnectionInfo.Save()).AddTo(disposables);

			// IsTensionMax replays its current value on subscribe. When it is already true,
			// Skip(1) drops that replay, so the rare NPC check runs only on a new rise to max.
			if (User.Instance.Tension.IsTensionMax.Value)
			{
				User.Instance.Tension.IsTensionMax.Where(b => b).Skip(1).Subscribe(_ =>
				{
					CampBaitenDeliveryNPC.CheckRareNPC(false);
				}).AddTo(disposables);
			}
			else
			{
				User.Instance.Tension.IsTensionMax.Where(b => b).Subscribe(_ =>
				{
					CampBaitenDeliveryNPC.CheckRareNPC(false);
				}).AddTo(disposables);
			}
		}

		/// <summary>
		/// The stage id picks a day and night track. An unknown stage leaves both empty and no
		/// per-frame check starts. Each frame, hours 8 to 17 count as day; 7:59 and 18:00 are
		/// night. The captured currentBGM makes a replacement happen only when the period changes,
		/// and the first replacement is from an empty name.
		/// </summary>
		protected void SetBGM()
		{
			string daytimeBGM = string.Empty;
			string nightBGM = string.Empty;
			string currentBGM = string.Empty;
			switch (Island.Master.Mission.Get(GlobalObject.Instance.SelectQuestMissionId).Stage.stage_id)
			{
				case 1:
					daytimeBGM = "Sounds/Quest/BGM/bgm_forest_daytime";
					nightBGM = "Sounds/Quest/BGM/bgm_forest_night";
					break;
				case 2:
					daytimeBGM = "Sounds/Quest/BGM/bgm_sands_daytime";
					nightBGM = "Sounds/Quest/BGM/bgm_sands_night";
					break;
				case 3:
					//火山には夜はない。
					daytimeBGM = "Sounds/Quest/BGM/bgm_volcano";
					nightBGM = "Sounds/Quest/BGM/bgm_volcano";
					break;
				case 4:
					daytimeBGM = "Sounds/Quest/BGM/bgm_jungle_daytime";
					nightBGM = "Sounds/Quest/BGM/bgm_jungle_night";
					break;
			}

			if (!string.IsNullOrEmpty(daytimeBGM) && !string.IsNullOrEmpty(nightBGM))
			{
				Observable.EveryUpdate().Subscribe(frame =>
				{
					if (7 < WeatherManager.CurrentTime.Hour && WeatherManager.CurrentTime.Hour < 18)
					{
						if (currentBGM != daytimeBGM)
						{
							SoundManager.Instance.ReplaceBGM(currentBGM, daytimeBGM);
							currentBGM = daytimeBGM;
						}
					}
					else
					{
						if (currentBGM != nightBGM)
						{
							SoundManager.Instance.ReplaceBGM(currentBGM, nightBGM);
							currentBGM = nightBGM;
						}
					}
				}).AddTo(disposables);
			}
		}

		/// <summary>
		/// Spawns through Photon at Player.LastPosition and reads Player.LocalPlayer right after,
		/// so it must be set by then. The previous death subscription is disposed so ReConnect does
		/// not stack them. Death is reported 2 seconds after IsDead turns true, and only if the
		/// player is still dead then.
		/// </summary>
		protected void CreatePlayer()
		{
			PhotonNetwork.Instantiate("Prefabs/Quest/Player", Player.LastPosition, Quaternion.identity, 0);
			if (notifyDeadDisposable != null)
				notifyDeadDisposable.Dispose();
			notifyDeadDisposable = Player.LocalPlayer.IsDead.DistinctUntilChanged().Where(isDead => isDead).Delay(TimeSpan.FromSeconds(2.0)).Where(_ => Player.LocalPlayer != null && Player.LocalPlayer.IsDead.Value).Subscribe(__ => NotifyDead());
			notifyDeadDisposable.AddTo(disposables);
		}

		/// <summary>
		/// Collects distinct non-null prefab paths of the stage's gather objects. For hunting
		/// targets it collects distinct animal ids, which give both animation paths and mod_ model
		/// paths. Prefabs and models are cached from PrefabsQuestObjects first, then animations
		/// from AnimationsQuest. The LINQ queries run only at ToArray, and Single throws if a
		/// bundle name is missing or repeated.
		/// </summary>
		public IObservable<Unit> PreloadUsedResources(StageStart stageStart)
		{
			var paths =
				stageStart.m_gather_object
				.Select((Island.Master.GatherObject master) => master.PrefabPath)
				.Where((string path) => path != null)
				.Distinct();
			var animal_ids =
				stageStart.m_gather_object
				.Where((Island.Master.GatherObject master) => master.gather_type == GatherType.Hunting)
				.Select((Island.Master.GatherObject master) => master.animal_id)
				.Distinct();
			var animations = animal_ids.SelectMany(animal_id => EnemyAnimation.GetAnimationPath(animal_id));
			// Enemy.Load3DModel reads each hunting target's model from the cache too.
			var models = animal_ids.Select(animal_id => "Prefabs/Quest/Objects/Animals/mod_" + animal_id);

			var assetBundle = Pool.AssetBundles.Single(m => m.name == "PrefabsQuestObjects");
			return
				Pool.CreateTempCacheFromBundle(assetBundle, paths.Concat(models).ToArray())
					.SelectMany(_ => Pool.CreateTempCacheFromBundle(Pool.AssetBundles.Single(m => m.name == "AnimationsQuest"), animations.ToArray()));
		}

		/// <summary>
		/// Carries this user's id so every client can count who has finished loading.
		/// </summary>
		protected void SendInitializeCompleteEvent()
		{
			byte eventCode = CustomEventCode.Ready;
			var param = new ExitGames.Client.Photon.Hashtable();
			param.Add("user_id", User.Instance.user_info.user_id);
			RaiseEventOptions option = new RaiseEventOptions();
			option.Receivers = ExitGames.Client.Photon.Lite.ReceiverGroup.All;
			NetworkManager.RaiseEvent(eventCode, param, true, option);
		}

		protected void OpenRoomWhenInitializingCompleted()
		{
			// Unique ids of players who have left, kept from this call onward.
			var disconnectUserIds = NetworkManager.PhotonPlayerDisconnected
				.Select((PhotonPlayer p) => (int)p.customProperties["user_id"])
				.Scan(new List<int>(),
					(list, user_id) =>
					{
						if (!list.Contains(user_id))
							list.Add(user_id);
						return list;
					})
				.Select((list) => list.ToArray())
				.ToReactiveProperty(new int[0]);

			// Ready ids are gathered once each and sorted, then compared with the room's users
			// minus the departed ones. Example: room [3,5,9], 9 left, ready {5,3} gives [3,5]
			// against [3,5], so the room opens. Any extra or missing id keeps it closed.
			var ready =
				NetworkManager.OnEventCall.Where(e => e.eventCode == CustomEventCode.Ready)
				.Select(e =>
				{
					var hash = e.GetHash();
					return (int)hash["user_id"];
				})
				.Scan(
					new List<int>(),
					(list, user_id) =>
					{
						if (!list.Contains(user_id))
							list.Add(user_id);
						return list;
					}
				)
				.Select(readyUserIds => readyUserIds.OrderBy(user_id => user_id))
				.Select(readyUserIds =>
				{
					if (GlobalObject.Instance.CurrentRoomData != null)
					{
						var user_ids =
							GlobalObject.Instance.CurrentRoomData.user_list.Select((Island.Model.RoomData.UserData user) => user.user_id)
							.Except(disconnectUserIds.Value)
							.OrderBy(user_id => user_id);
						return readyUserIds.SequenceEqual(user_ids);
					}
					else
						return false;
				})
				.Where(ready => ready);

			ready.Subscribe(ready =>
			{
				PhotonNetwork.room.open = true;
			}).AddTo(disposables);
		}

		/// <summary>
		/// Any event with a clear_sub_mission key is flattened into ids. A notice is shown for each
		/// id the mission has not yet cleared, checked at the time the event arrives. Single throws
		/// unless exactly one user mission matches.
		/// </summary>
		protected void SubscribeSubMissionUpdate()
		{
			var mission = GlobalObject.Instance.UserMissions.Single(m => m.mission_id == GlobalObject.Instance.SelectQuestMissionId);
			NetworkManager.OnEventCall.Where(e => e.GetHash().ContainsKey("clear_sub_mission"))
				.Select(e => (object[])e.GetHash()["clear_sub_mission"])
				.Select(
					objects =>
						objects.Select(id => (int)id).ToArray()
				)
				.SelectMany(list => list)
				.Where(sub_mission_id => !mission.IsSubMissionCleared(sub_mission_id))
				.Subscribe(sub_mission_id =>
				{
					MessageNotice.Instance.Show(Island.Master.SubMission.Get(sub_mission_id).name + "を達成！");
				}).AddTo(disposables);
		}

		protected void SubscribeQuestClear()
		{
			// On StageClear the room closes and the clear data is stored. The mission id is
			// recorded as newly cleared only on a first clear. Resume data is dropped and Cleared
			// is set; then the clear animation plays, loading shows during the disconnect, and the
			// result scene follows.
			NetworkManager.OnEventCall.Where(e => e.eventCode == CustomEventCode.StageClear)
				.Do(e =>
				{
					PhotonNetwork.room.open = false;

					GlobalObject.Instance.ClearedQuestData = new StageClear(e.GetHash());

					var mission = GlobalObject.Instance.UserMissions.Single(m => m.mission_id == GlobalObject.Instance.SelectQuestMissionId);
					if (!mission.Cleared)
						GlobalObject.Instance.ClearedQuestMissionId = GlobalObject.Instance.SelectQuestMissionId;

					if (!string.IsNullOrEmpty(GlobalObject.Instance.SelectMission.AchievementID))
					{
						GamecenterManager.Instance.UnlockAchievement(GlobalObject.Instance.SelectMission.AchievementID, 0);
					}
					ReConnectionInfo.Clear();
					questDisconnected.Dispose();
					uiManager.ShowQuestClearSet();
					Cleared = true;
				})
				.SelectMany(_ => StageEffectManager.QuestClearAnimation(GlobalObject.Instance.SelectMission))
				.SelectMany(_ =>
				{
					Island.UI.Loading.Instance.Show();
					return
						NetworkManager.Disconnect()
							.Finally(() => Island.UI.Loading.Instance.Hide());
				})
				.Subscribe(e => ChangeToQuestResult()).AddTo(disposables);
		}

		protected void SubscribeTensionChanges()
		{
			// Any QuestAPI response carrying tension_data updates the user's tension.
			QuestAPI.OnResponse.Where(r => r.GetHash().ContainsKey("tension_data"))
				.Select(r => new TensionData((Hashtable)r.GetHash()["tension_data"]))
				.Subscribe(t =>
					User.Instance.Tension.ImportTensionData(t)
				).AddTo(disposables);
		}

		protected void Update()
		{
			// Also drives ObjectBase updates from this one component.
			lastStamina = User.Instance.Stamina.Value;
			ObjectBase.InvokeUpdate();
		}
		protected void LateUpdate()
		{
			ObjectBase.InvokeLateUpdate();
		}

		/// <summary>
		/// Connects, rejoins the current room by name and spawns a new player. Needs
		/// CurrentRoomData and only runs once the caller subscribes.
		/// </summary>
		public IObservable<Unit> ReConnect()
		{
			return
				NetworkManager.Connect()
					.SelectMany(_ => NetworkManager.JoinRoom(GlobalObject.Instance.SelectQuestMissionId, GlobalObject.Instance.CurrentRoomData.room_name, false))
					.Do(_ =>
					{
						CreatePlayer();
					})
					.Select(_ => Unit.Default);
		}

		/// <summary>
		/// Offers a return to camp at the start tile. A dead player's confirm only closes the
		/// popup. Otherwise the ReturnStart reply becomes ClearedQuestData before the disconnect,
		/// and Finally hides loading on success or error.
		/// </summary>
		void OnStart()
		{
			if (Cleared)
				return;
			Island.UI.TextPopup.Create()
				.SetTitle("キャンプへ戻る")
				.SetText("アイテムをキャンプへ持ち帰りますか？")
				.SetPositive("キャンプへ", () =>
				{
					if (!Player.LocalPlayer.IsDead.Value)
					{
						Island.UI.Loading.Instance.Show();
						QuestAPI.ReturnStart()
						.SelectMany((r) =>
						{
							GlobalObject.Instance.ClearedQuestData = new StageClear(r.GetHash());
							questDisconnected.Dispose();
							return NetworkManager.Disconnect();
						})
						.Finally(Island.UI.Loading.Instance.Hide)
						.Subscribe(_ => ChangeToQuestResult()).AddTo(disposables);
					}
					Island.UI.Fragments.Pop(1);
				})
				.SetNegative("キャンセル", () => Island.UI.Fragments.Pop(1))
				.PushTo(true);
		}

		/// <summary>
		/// Confirming only records a goal-gate contribution; the clear itself is handled elsewhere.
		/// </summary>
		void OnGoal()
		{
			if (Cleared)
				return;
			UI.TextPopup.Create()
				.SetTitle("ゴールゲート到着！")
				.SetText("ゲートをくぐると夢を達成できます\n全員がクリアできますが、全員退場します")
				.SetPositive("ゴールする", () =>
				{
					Island.UI.Fragments.Pop(1);
					Player.LocalPlayer.Contribution.ContributeGoalGate();
				})
				.SetNegative("キャンセル", () => Island.UI.Fragments.Pop(1))
				.PushTo(true);
		}


		void ChangeToQuestResult()
		{
			// Keeps the current tile's map alive across the scene load and moves active pooled
			// objects under it, so they survive with it.
			TransitionManager.Instance.FadeOut(1, false)
				.Subscribe(_ =>
				{
					var questMap = MapManager.GetQuestMap(Player.LocalPlayer.CurrentTile);
					UnityEngine.GameObject.DontDestroyOnLoad(questMap.gameObject);
					var poolTransform = UnityEngine.GameObject.Find("ObjectPool").transform;
					// Reparenting inside the loop changes childCount, so the index steps back
					// after each moved child.
					for (int i = 0; i < poolTransform.childCount; i++)
					{
						var child = poolTransform.GetChild(i);
						if (child.gameObject.activeSelf)
						{
							// Example: children [A active, B inactive, C active]. i=0 moves A, so
							// B becomes index 0 and i goes back to 0. i=1 is C, which is moved,
							// and the one remaining child ends the loop.
							child.parent = questMap.transform;
							i--;
						}
					}
					SceneManager.Instance.ChangeToQuestResultScene();
				}
				);
		}

		/// <summary>
		/// Resume data is saved before the continue prompt so a crash leaves a dead-state save.
		/// </summary>
		void NotifyDead()
		{
			UI.Quest.FanMenu.Instance.Hide();
			QuestAPI.NoStamina();
			ReConnectionInfo.Save();
			AskContinue();
		}

		/// <summary>
		/// Solo players get no close button and must choose. Yes re-checks diamonds and continues
		/// or explains the shortfall; No leads to the retire prompt.
		/// </summary>
		public void AskContinue()
		{
			bool isSolo = GlobalObject.Instance.CurrentRoomData.user_list.Count == 1;
			var continuePopup = UI.TextPopup.Create()
				.SetTitle("コンティニュー")
				.SetText(string.Format("ダイヤ{0}個でスタミナが全回復します\n[0000ff]ダイヤを{1}個所持しています[-]\nコンティニューしますか？", Constants.QuestContinueDiamond, User.Instance.Diamond.Value))
				.SetPositive("はい", () =>
				{
					if (Island.Model.User.Instance.CanConsumeDiamond(Constants.QuestContinueDiamond))
					{
						Continue();
						Island.UI.Fragments.PopAll();
					}
					else
						NoDiamond();
				})
				.SetNegative("いいえ", () => AskRetire());
			if (isSolo)
				continuePopup.HideClose();
			Island.UI.Fragments.Push(continuePopup, true);
		}

		/// <summary>
		/// Solo players must retire; others may close the popup and wait for help.
		/// </summary>
		void NoDiamond()
		{
			bool isSolo = GlobalObject.Instance.CurrentRoomData.user_list.Count == 1;
			UI.TextPopup popup =
				UI.TextPopup.Create()
				.SetTitle("ダイヤが足りません")
				.SetText(string.Join("\n", isSolo ? new string[] { "ダイヤ不足のためコンティニューできません", "リタイヤします" } : new string[] { "ダイヤ不足のためコンティニューできません", "リタイヤしますか？", "[0000ff]※仲間からの助けを待つこともできます[-]" }))
				.SetPositive("はい", () =>
				{
					Island.UI.Fragments.PopAll();
					Retire();
				});
			if (isSolo)
				popup.HideClose();
			else
				popup.SetNegative("いいえ", () => Island.UI.Fragments.Pop(1));
			Island.UI.Fragments.Push(popup, true);
		}

		/// <summary>
		/// onPurpose comes from the back button and drops the wait-for-help line.
		/// </summary>
		public void AskRetire(bool onPurpose = false)
		{
			bool isSolo = GlobalObject.Instance.CurrentRoomData.user_list.Count == 1;
			UI.TextPopup popup = UI.TextPopup.Create()
				.SetTitle("リタイア")
				.SetText(string.Join("\n", (isSolo || onPurpose) ? new string[] { "獲得したアイテムは持ち帰れません", "リタイアしますか？" } : new string[] { "獲得したアイテムは持ち帰れません", "リタイアしますか？", "[0000ff]※仲間からの助けを待つこともできます[-]" }))
				.SetPositive("はい", () =>
				{
					Retire();
					Island.UI.Fragments.PopAll();
				})
				.SetNegative("いいえ", () => Island.UI.Fragments.Pop(1));
			if (isSolo)
				popup.HideClose();
			Island.UI.Fragments.Push(popup, true);
		}

		void Continue()
		{
			// Acts only if diamonds suffice and the local player is still dead. The server reply's
			// DiamondSub drives the deduction, and the sound plays only if it succeeds.
			if (Island.Model.User.Instance.CanConsumeDiamond(Constants.QuestContinueDiamond))
			{
				UI.Quest.FanMenu.Instance.Hide();
				if (Player.LocalPlayer != null && Player.LocalPlayer.IsDead.Value)
				{
					SoundManager.Instance.PlaySE("Sounds/Quest/Jingle/Continue");
					QuestAPI.Continue()
						.Subscribe((r) =>
						{
							var diamondSub = new DiamondSub(r.GetHash());
							User.Instance.AddStamina(Constants.QuestContinueStamina);
							var result = User.Instance.ConsumeDiamond(diamondSub);
							if (result)
								SoundManager.Instance.PlaySE("Sounds/Common/SE/25");
							ReConnectionInfo.Save();
						});
				}
			}
		}

		void Retire()
		{
			// Resume data is cleared first so a relaunch does not restore this quest. Zip waits
			// for both the retire animation and the disconnect before the scene change. On error,
			// input is rebound so the player can try again.
			ReConnectionInfo.Clear();
			SoundManager.Instance.PlaySE("Sounds/Quest/Jingle/QuestFail");
			questDisconnected.Dispose();
			InputManager.UnDelegates();
			Island.UI.Loading.Instance.Show();
			Observable.Zip(
				StageEffectManager.QuestRetireAnimation(GlobalObject.Instance.SelectMission),
				NetworkManager.Disconnect()
					.Finally(() => Island.UI.Loading.Instance.Hide())
			)
			.Subscribe(_ =>
			{
				SceneManager.Instance.ChangeToBaseScene();
			}, (System.Exception e)=> {
				InputManager.Delegates();
			});
		}

		/// <summary>
		/// 途中終了死亡時に、Disconnectしてキャンプに強制退場
		/// </summary>
		void ForcedToGoCamp()
		{
			// Resumes the message queue before leaving, since the load paths pause it.
			NetworkManager.Disconnect()
				.Subscribe(_ =>
				{
					PhotonNetwork.isMessageQueueRunning = true;
					SceneManager.Instance.ChangeToBaseScene();
				}).AddTo(disposables);
		}

		void OnDestroy()
		{
			// Disposing stops every subscription added to the shared disposable, including the
			// per-frame BGM check.
			instance = null;
			disposables.Dispose();

			UnityEngine.PlayerPrefs.SetInt("Island_UnsavedStamina", lastStamina);
			UnityEngine.PlayerPrefs.Save();
		}

		private void OnApplicationPause(bool paused)
		{
			if (paused)
			{
				// Pause also writes resume data so a killed app can rejoin.
				UnityEngine.PlayerPrefs.SetInt("Island_UnsavedStamina", lastStamina);

				ReConnectionInfo.Save();
			}
		}

		private void OnApplicationQuit()
		{
			UnityEngine.PlayerPrefs.SetInt("Island_UnsavedStamina", lastStamina);
			UnityEngine.PlayerPrefs.Save();
		}
	}
}
