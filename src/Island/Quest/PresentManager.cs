/*
 * Keeps the list of presents other players have sent to the local player, and lets the local
 * player send one. Awake listens for SendPresent events, skips the ones this player sent, and
 * turns each remaining payload into a Present that is added to Presents. When that Present's IsGot
 * turns true, it is removed again, and OnChange fires for both the add and the remove. Every
 * subscription, including sends still in flight, is kept in disposables until OnDestroy.
 */
using Island.Model.Quest;
using Island.UI;
using System.Collections.Generic;
using System.Linq;
using System;
using UniRx;
using UnityEngine;

namespace Island.Quest
{
    /// <summary>
    /// プレゼント管理クラス
    /// </summary>
    public class PresentManager : MyMonoBehaviour
    {
        /// <summary>
        /// Fires once when a present arrives and once when it is taken, with the same model and no
        /// flag saying which; a subscriber can check whether the model is still in Presents.
        /// </summary>
        protected ISubject<Present> onChange = new Subject<Present>();

        public IObservable<Present> OnChange { get { return onChange.AsObservable(); } }

        protected List<Present> models = new List<Present>();
        /// <summary>
        /// Modelのリスト
        /// </summary>
        public List<Present> Presents { get { return this.models; } }

        /// <summary>
        /// 購読管理クラス
        /// </summary>
        protected CompositeDisposable disposables = new CompositeDisposable();

        protected override void Awake()
        {
            base.Awake();

            // QuestAPI.SendPresent addresses the event to the sender as well as the recipient, so
            // the sender's own copy is dropped here by comparing from_user_id with the local
            // user_id.
            NetworkManager.StatusErrorIgnored
                .Where(e => e.eventCode == CustomEventCode.SendPresent)
                .Where(e => (int)e.GetHash()["from_user_id"] != (int)Player.LocalPlayer.PhotonPlayer.customProperties["user_id"])
                .Subscribe(OnReceivePresent)
                .AddTo(this.disposables);
        }

        protected void OnReceivePresent(ReceiveRaiseEventParam e)
        {
            var model = new Present(e.GetHash());

            // Got購読
            model.IsGot
                .Where(r => r)
                .Select(r => model)
                .Subscribe(OnGetPresent)
                .AddTo(this.disposables);

            // Modelのリストに追加
            models.Add(model);

            // 変更を通知
            onChange.OnNext(model);
        }

        /// <summary>
        /// プレゼントを取得したときの処理
        /// </summary>
        /// <param name="model"></param>
        protected void OnGetPresent(Present model)
        {
            // Modelのリストから削除
            models.Remove(model);

            // 変更を通知
            onChange.OnNext(model);
        }

        protected void OnDestroy()
        {
            // 購読解除
            disposables.Dispose();
        }

        /// <summary>
        /// プレゼントを送る
        /// </summary>
        /// <param name="to_user_id">送る先のユーザーのID</param>
        /// <param name="item">送るアイテム</param>
        /// <returns></returns>
        public IObservable<float> SendPresent(int to_user_id, ItemPair item)
        {
            // アイテムを持っていたら
            if (QuestManager.Instance.Inventory.ConsumeItem(item.ToArray()))
            {
                // Progress starts at 0.5 once the item has been consumed and the request made; it
                // never moves past that and only completes, from Finally, whether the send
                // succeeded or failed.
                var subject = new BehaviorSubject<float>(0.5f);
                var request = QuestAPI.SendPresent(to_user_id, item.item_id, item.amount);
                // A null request means the recipient is no longer in the room, so the item that
                // was consumed above is given back.
                if (request == null)
                {
                    QuestManager.Instance.Inventory.Add(item.ToArray(), null);
                    return Observable.Return(0.0f);
                }

                // OnErrorRetry typed on TimeoutException resubscribes on each timeout, which makes
                // QuestRequestObject send the request again; any other error reaches the LogError
                // handler.
                request.OnErrorRetry<ReceiveRaiseEventParam, System.TimeoutException>(e => { })
                    // 終了時
                    .Finally(() =>
                    {
                        subject.OnCompleted();
                    })
                    // 送信完了時
                    .Subscribe(e =>
                    {
                        MessageNotice.Instance.Show("アイテムをプレゼントしました");
                    }, e => Debug.LogError(e))
                    .AddTo(this.disposables);

                return subject.AsObservable();
            }

            // Reached when ConsumeItem reports the item could not be consumed; nothing is sent.
            return Observable.Return(0.0f);
        }
    }
}
