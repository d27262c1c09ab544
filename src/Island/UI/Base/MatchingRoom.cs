/*
 * Runs the room panel for matching. It shows the room the player belongs to, or a create button
 * and a notice when NetworkManager.Room is RoomData.None. Start subscribes to NetworkManager.Room,
 * so each join or leave re-renders the panel and pushes a back-button handler that leaves the
 * room. A half-second tick runs only while the panel is visible and in a room; it updates the
 * countdown and, on the master client, raises ForceExit to all players once create_date plus
 * Constants.ForceExitLimitSeconds has passed. Every client that receives ForceExit leaves the
 * room. The create, exit and start buttons call NetworkManager behind a loading overlay that
 * Finally hides.
 */
using System;
using ExitGames.Client.Photon.Lite;
using Island.Model;
using UniRx;
using UnityEngine;

namespace Island.UI.Base
{
	/// <summary>
	/// マッチング機能、ルーム画面
	/// </summary>
	public class MatchingRoom : MyMonoBehaviour
	{
		/// <summary>
		/// Owns every subscription made here, including the pushed back-button operations.
		/// </summary>
		protected CompositeDisposable disposables = new CompositeDisposable();

		protected GameObject titleGo;
		protected UILabel titleLabel;

		protected MatchingRoomMembers members;

		protected UIButton exitHost;
		protected UIButton exitMember;
		protected UIButton start;
		protected UIButton create;

		protected UILabel remaining;

		protected GameObject exitHostGO;
		protected GameObject exitMemberGO;
		protected GameObject startGO;
		protected GameObject createGO;

		protected GameObject textNotSelectRoomGO;
		protected GameObject remainingGO;

		protected override void Awake()
		{
			base.Awake();

			titleGo = cachedTransform.Find("Title").gameObject;
			titleLabel = cachedTransform.Find("Title/Label").GetComponent<UILabel>();
			members = cachedTransform.Find("Members").GetComponent<MatchingRoomMembers>();

			exitHost = cachedTransform.Find("ExitHost").GetComponent<UIButton>();
			exitMember = cachedTransform.Find("ExitMember").GetComponent<UIButton>();
			start = cachedTransform.Find("Start").GetComponent<UIButton>();
			create = cachedTransform.Find("Create").GetComponent<UIButton>();

			remaining = cachedTransform.Find("RemainingTime/Value").GetComponent<UILabel>();

			// The GameObjects are cached so that Render can switch their visibility without a new
			// lookup each time.
			exitHostGO = exitHost.gameObject;
			exitMemberGO = exitMember.gameObject;
			startGO = start.gameObject;
			createGO = create.gameObject;
			textNotSelectRoomGO = cachedTransform.Find("TextNotSelectRoom").gameObject;
			remainingGO = cachedTransform.Find("RemainingTime").gameObject;

			// ボタン
			EventDelegate.Add(create.onClick, OnClickCreate);
			// Both exit buttons leave the room, and Render shows only the one that matches the
			// player's master status.
			EventDelegate.Add(exitHost.onClick, OnClickExit);
			EventDelegate.Add(exitMember.onClick, OnClickExit);
			EventDelegate.Add(start.onClick, OnClickStart);

			// Observable.Timer is cold, so each Subscribe below starts its own timer: first after
			// 0.1 s, then every 0.5 s. The filters are checked on every tick.
			var tick = Observable.Timer(TimeSpan.FromSeconds(0.1), TimeSpan.FromSeconds(0.5))
				.Where(_ => myGameObject.activeSelf)
				.Where(_ => NetworkManager.Room.Value != RoomData.None);
			
			// 残り時間レンダリング
			tick
				.Subscribe(_ =>
				{
					RenderRemaining(NetworkManager.Room.Value);
				})
				.AddTo(disposables);
			
			// 制限時間が経ってたらルームから退室
			// マスターのみ
			// マスターが返事をしなくても全員強制退室が走る問題があるが、その様子を見ているメンバーが数名は存在するので、そこから騒がれて発覚するので許容する
			tick
				.Where(_ => PhotonNetwork.isMasterClient)
				.Where(_ => NetworkManager.Room.Value.create_date + TimeSpan.FromSeconds(Constants.ForceExitLimitSeconds) < Timer.NowDateTime())
				.Subscribe(_ =>
				{
					byte code = CustomEventCode.ForceExit;
					var reliable = true;
					// ReceiverGroup.All includes the sender, so the master leaves through the same
					// handler as everyone else. The event is raised again on each tick for as long
					// as the master is still in the room.
					var opt = new RaiseEventOptions { Receivers = ReceiverGroup.All };

					NetworkManager.RaiseEvent(code, null, reliable, opt);
				})
				.AddTo(disposables);
			
			// Room is checked again on arrival, so a ForceExit that comes in after leaving is
			// ignored.
			NetworkManager.OnEventCall
				.Where(e => e.eventCode == CustomEventCode.ForceExit)
				.Where(_ => NetworkManager.Room.Value != RoomData.None)
				.Select(_ => NetworkManager.Room.Value)
				.Subscribe(OnReceiveForceExit)
				.AddTo(disposables);
		}

		protected void Start()
		{
			// Holds the current back-button operation. It is replaced on each Room change, so at
			// most one operation is pushed at a time.
			IDisposable backButtonDisposable = null;
			NetworkManager.Room
				.Subscribe(r =>
				{
					if (backButtonDisposable != null)
					{
						backButtonDisposable.Dispose();
					}

					if (r != RoomData.None)
					{
						backButtonDisposable = BackButton.Instance.PushOperation(() =>
						{
							OnClickExit();
							// The handler completes at once with true while LeaveRoom goes on
							// asynchronously.
							return Observable.Return(true);
						});
						
						backButtonDisposable.AddTo(disposables);
					}
					
					// Render runs for each Room value delivered, including RoomData.None after
					// leaving.
					Render(r);
				})
				.AddTo(disposables);
		}

		protected void OnClickCreate()
		{
			// 切断を受けたらポップアップを消す
			var disconnection = NetworkManager.DisconnectStream.Subscribe(_ =>
			{
				Fragments.Pop(1);
			});
			
			InputPopup.Create()
				.SetTitle("メッセージを入れてね")
				.SetValidation(input => Observable.Return(input))
				.SetMaxLines(1)
				.SetPlaceholder("集まってほしい人や君のやりたいこと")
				.SetSubMessage("※25文字以内で入力してください")
				.SetPositive("これにする", input =>
				{
					Loading.Instance.Show();

					// The call passes a null room name together with the typed message. On success
					// the input popup is popped; on error a text popup is pushed whose button pops
					// itself.
					NetworkManager.JoinRoom(GlobalObject.Instance.SelectQuestMissionId, null, message: input)
						.Finally(Loading.Instance.Hide)
						.Subscribe(room =>
						{
							Fragments.Pop(1);
						}, e => TextPopup.Create().SetTitle("しばらくお待ちください").SetText(e.Message).SetPositive("確認", () => Fragments.Pop(1)).PushTo(true));
				})
				.SetNegative("やっぱりやめる", () => { Fragments.Pop(1); })
				.SetOnHide(() => { disconnection.Dispose(); })
				.PushTo(true);
		}

		protected void OnClickExit()
		{
			Loading.Instance.Show();
			
			// Errors here are only logged, and Finally hides the loading overlay in both cases.
			NetworkManager.LeaveRoom()
				.Finally(Loading.Instance.Hide)
				.Subscribe(state =>
				{

				}, e =>
				{
					Debug.LogError(e);
				});
		}

		protected void OnClickStart()
		{
			Loading.Instance.Show();

			// The call uses the current room's name. The subscription goes into disposables, so
			// destroying the panel also cancels it.
			NetworkManager.StageStart(GlobalObject.Instance.SelectQuestMissionId, NetworkManager.Room.Value.room_name)
				.Finally(Loading.Instance.Hide)
				.Subscribe(r =>
				{
					Debug.Log("探索開始");
				}, e =>
				{
					TextPopup.Create()
						.SetTitle("探索開始")
						.SetText("探索を開始できませんでした\nしばらく時間をおいてから再度試してください")
						.SetPositive("確認", () =>
						{
							Fragments.Pop(1);
						})
						.PushTo(true);
				})
				.AddTo(disposables);
		}

		/// <summary>
		/// ルーム表示
		/// </summary>
		/// <param name="room">ルームデータ</param>
		public void Render(RoomData room)
		{
			if (room != RoomData.None)
			{
				titleGo.SetActive(true);
				titleLabel.text = room.message;

				members.Show();
				createGO.SetActive(false);
				textNotSelectRoomGO.SetActive(false);
				remainingGO.SetActive(true);

				// The master client gets the host exit and start buttons, and every other player
				// gets the member exit button.
				if (PhotonNetwork.isMasterClient)
				{
					exitHostGO.SetActive(true);
					exitMemberGO.SetActive(false);
					startGO.SetActive(true);
				}
				else
				{
					exitHostGO.SetActive(false);
					exitMemberGO.SetActive(true);
				}

				// The slot count comes from the selected mission's max_player.
				members.Render(room.user_list, GlobalObject.Instance.SelectMission.max_player);

				RenderRemaining(room);
			}
			else
			{
				titleGo.SetActive(false);

				members.Hide();
				exitHostGO.SetActive(false);
				exitMemberGO.SetActive(false);
				startGO.SetActive(false);
				remainingGO.SetActive(false);
				createGO.SetActive(true);

				textNotSelectRoomGO.SetActive(true);
			}
		}

		protected void RenderRemaining(RoomData room)
		{
			// rest is create_date plus the limit, minus now. Once the deadline has passed, rest
			// turns negative and so do its parts, so being 10 s overdue shows 0分-10秒.
			var rest = room.create_date + TimeSpan.FromSeconds(Constants.ForceExitLimitSeconds) - Timer.NowDateTime();

			remaining.text = string.Format("{0}分{1}秒", rest.Minutes, rest.Seconds);
		}

		protected void OnReceiveForceExit(RoomData room)
		{
			// The player leaves whichever room the event arrived for, and the notice appears only
			// after LeaveRoom succeeds.
			Loading.Instance.Show();
			
			// 強制退室
			NetworkManager.LeaveRoom()
				.Finally(Loading.Instance.Hide)
				.Subscribe(state =>
				{
					MessageNotice.Instance.Show("グループの制限時間に達したため退出しました");
				});
		}
		
		protected void OnDestroy()
		{
			// Releases the ticks, the event subscription and the back-button operations together.
			disposables.Dispose();
		}
	}
}
