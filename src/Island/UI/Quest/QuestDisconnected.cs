/*
 * Disconnect panel offering reconnect or return to camp. It hides itself in Start and shows again
 * when NetworkManager.DisconnectStream emits, which happens only after StartObserveDisconnect has
 * subscribed. A reconnect first asks API.IsClear about the current room and only calls
 * QuestManager.ReConnect when neither clear_flag nor close_flag is 1, showing popups on each
 * failure path. Every subscription goes into disposables, released by Dispose or OnDestroy.
 */
using UnityEngine;
using System;
using UniRx;

namespace Island.UI.Quest {
	public class QuestDisconnected : MyMonoBehaviour, IDisposable {
		protected UIButton reconnect;
		protected UIButton goCamp;
		protected TweenScale scale;
		protected CompositeDisposable disposables = new CompositeDisposable();
		protected override void Awake () {
			base.Awake();
			reconnect = cachedTransform.Find("Reconnect").GetComponent<UIButton> ();
			goCamp = cachedTransform.Find("GoCamp").GetComponent<UIButton>();
			scale = cachedTransform.Find ("Bg").GetComponent<TweenScale>();
			// Button subscriptions share disposables with the disconnect subscription, so Dispose
			// also stops the button handlers.
			reconnect.AsClickObservable().Subscribe(_ => OnClickReConnect()).AddTo(disposables);
			goCamp.AsClickObservable().Subscribe(_ => OnClickGoCamp()).AddTo(disposables);
		}

		protected void Start() {
			Hide();
		}

		/// <summary>
		/// 切断を検知するスクリプトから呼ぶ
		/// </summary>
		public void StartObserveDisconnect() {
			NetworkManager.DisconnectStream.Subscribe(_ => {
				Show();
			}).AddTo(disposables);
		}

		public void Dispose() {
			disposables.Dispose();
		}

		protected void OnClickReConnect() {
			Loading.Instance.Show();
			API.IsClear(GlobalObject.Instance.CurrentRoomData.room_name)
			.Subscribe(
				r => {
					Loading.Instance.Hide();
					var data = r.GetJson();
					//ボスクリアして再接続しようとしている場合
					if ((int)data["clear_flag"] == 1) {
						var popup = TextPopup.Create().SetTitle("再接続できませんでした").SetText("既に探索がクリアされているか、ルームが存在していません。\nキャンプへ戻ります").SetPositive("キャンプへ", () => SceneManager.Instance.ChangeToBaseScene()).HideClose().SetDepth(1004);
						popup.PushTo();
						Hide();
					//ボスのHPが減った場合
					} else if (Util.JsonDataContainsKey(data, "close_flag") && (int)data["close_flag"] == 1) {
						var popup = TextPopup.Create().SetTitle("再接続できませんでした").SetText("再接続の待機時間を超えました\nキャンプへ戻ります").SetPositive("キャンプへ", () => SceneManager.Instance.ChangeToBaseScene()).HideClose().SetDepth(1004);
						// Unlike the clear_flag branch, this one leaves the panel shown behind the
						// popup.
						popup.PushTo();
					//無事に再接続できた場合
					} else {
						Loading.Instance.Show();
						Island.Quest.QuestManager.Instance.ReConnect()
						.Finally(Loading.Instance.Hide)
						.Subscribe(
							e => {
								Hide();
							},
							e => {
								var popup = TextPopup.Create().SetTitle("再接続できませんでした").SetText("通信状態のよいところで再度お試しください").SetPositive("確認", () => Fragments.Pop(1)).HideClose().SetDepth(1004);
								popup.PushTo();
							}
						);
					}
				},
				e => {
					Loading.Instance.Hide();
					var popup = TextPopup.Create().SetTitle("再接続できませんでした").SetText("通信の確立、または情報の取得に失敗しました").SetPositive("確認", () => Fragments.Pop(1)).HideClose().SetDepth(1004);
					popup.PushTo();
				}
			);
		}

		protected void OnClickGoCamp() {
			SceneManager.Instance.ChangeToBaseScene();
		}

		protected void Show() {
			// The background scale tween is started each time the panel is shown.
			scale.PlayForward();
			myGameObject.SetActive(true);
		}

		protected void Hide() {
			myGameObject.SetActive(false);
		}

		protected void OnDestroy() {
			disposables.Dispose();
		}
	}
}
