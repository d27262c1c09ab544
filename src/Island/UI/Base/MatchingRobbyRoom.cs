/*
 * Renders one room card in the matching lobby list. Create instantiates the prefab under a parent.
 * Render stores a RoomData and fills in the title, member slots, remaining time and join button.
 * While the card is shown, a half-second timer refreshes the remaining-time label. Every change of
 * NetworkManager.Room re-evaluates the join button, so it turns off once the player belongs to any
 * room. Pressing join asks NetworkManager to join this room for the selected quest mission, and a
 * failure opens a popup with the error message; all subscriptions end in OnDestroy.
 */
using System;
using System.Linq;
using Island.Model;
using UniRx;
using UnityEngine;

namespace Island.UI.Base
{
	/// <summary>
	/// マッチング機能、ロビー画面のルーム表示(1つ)
	/// </summary>
	public class MatchingRobbyRoom : MyMonoBehaviour
	{
		/// <summary>
		/// Holds the Room subscription and each refresh timer, so one Dispose in OnDestroy ends
		/// them all.
		/// </summary>
		protected CompositeDisposable disposables = new CompositeDisposable();

		protected UILabel title;

		protected UIButton joinButton;

		protected UILabel remaining;

		protected RoomData roomData;

		protected MatchingRoomMembers members;
		
		/// <summary>
		/// The current refresh timer is also kept here, so Show and Hide can stop it without
		/// disposing the Room subscription.
		/// </summary>
		protected IDisposable remainingDisposable;

		public static MatchingRobbyRoom Create(Transform parent)
		{
			var obj = Util.Instantiate("Prefabs/NewUI/Base/MatchingRobbyRoom");
			// Assigning parent keeps the world scale, so the local scale is reset to one right
			// after to match the new parent.
			obj.transform.parent = parent;
			obj.transform.localScale = Vector3.one;
			
			return obj.GetComponent<MatchingRobbyRoom>();
		}

		public GameObject GameObject
		{
            get
            {
                return myGameObject;
            }
		}

		protected override void Awake()
		{
			base.Awake();

			// These child paths must exist in the prefab, because Find returns null and
			// GetComponent would then throw.
			title = cachedTransform.Find("Title/Label").GetComponent<UILabel>();
			joinButton = cachedTransform.Find("Join").GetComponent<UIButton>();
			remaining = cachedTransform.Find("RemainingTime/Value").GetComponent<UILabel>();
			members = cachedTransform.Find("Members").GetComponent<MatchingRoomMembers>();

			// 参加ボタン
            EventDelegate.Add(joinButton.onClick, OnClickJoin);
            
            // 入退室のたびにボタンの有効/無効をレンダリング
            NetworkManager.Room
                .Subscribe(_ => RenderJoinButton())
                .AddTo(disposables);
		}

        /// <summary>
        /// 表示
        /// </summary>
        public void Show()
        {
            myGameObject.SetActive(true);
            
            // 残り時間の定期更新
            if (remainingDisposable != null)
            {
                remainingDisposable.Dispose();
            }
            // The timer fires at once and then every 0.5 s, and ticks that arrive while the object
            // is inactive are skipped. Show disposes any previous timer first, so repeated calls
            // never run two timers.
            remainingDisposable = Observable.Timer(TimeSpan.FromSeconds(0), TimeSpan.FromSeconds(0.5))
                .Where(_ => myGameObject.activeSelf)
                .Subscribe(_ =>
                {
                    RenderRemaining();
                })
                .AddTo(disposables);
        }

        /// <summary>
        /// 非表示
        /// </summary>
        public void Hide()
        {
            myGameObject.SetActive(false);

            if (remainingDisposable != null)
            {
                remainingDisposable.Dispose();
            }
        }
        
		/// <summary>
		/// レンダリング
		/// </summary>
		/// <param name="room"></param>
		public void Render(RoomData room)
        {
            // A null room is stored but leaves the previous labels as they were, and later
            // refreshes then return early.
            roomData = room;
            
            if (roomData != null)
            {
                title.text = roomData.message;
                // The slot count comes from the globally selected mission's max_player, not from
                // the room itself.
                members.Render(room.user_list, GlobalObject.Instance.SelectMission.max_player);
                
                RenderRemaining();
                RenderJoinButton();
            }
        }

        protected void RenderRemaining()
        {
            if (roomData == null) return;
            
            var remainingTime = roomData.Remaining;
            // Only the Minutes and Seconds components are shown, so a remaining time of 1 h 2 min
            // 5 s reads 2分5秒.
            remaining.text = string.Format("{0}分{1}秒", remainingTime.Minutes, remainingTime.Seconds);
        }

        protected void RenderJoinButton()
        {
            // ルームデータがなければ何もしない
            if (roomData == null) return;
            
            var remainingTime = roomData.Remaining;

            // 残り時間0, 非表示, ロックされている場合は参加できない
            if (remainingTime == TimeSpan.Zero || !roomData.visible || !roomData.open)
            {
                joinButton.isEnabled = false;
            }
            else
            {
                // 所属ルームがなければ参加できる
                joinButton.isEnabled = NetworkManager.Room.Value == RoomData.None;
            }
        }
        
        protected void OnClickJoin()
        {
            Loading.Instance.Show();

            // The room name comes from the last Render, so a room must have been rendered before
            // the button is pressed. Finally hides the loading overlay on success and on error
            // alike.
            NetworkManager.JoinRoom(GlobalObject.Instance.SelectQuestMissionId, roomData.room_name)
                .Finally(Loading.Instance.Hide)
                .Subscribe(room =>
                {

                }, e =>
                {
                    TextPopup.Create()
                        .SetTitle("しばらくお待ちください")
                        .SetText(e.Message)
                        .PushTo(true);
                });
        }
        
		/// <summary>
		/// Ends the Room subscription and the timers, so no callback touches this card after it is
		/// destroyed.
		/// </summary>
		protected void OnDestroy()
		{
			disposables.Dispose();
		}
	}
}
