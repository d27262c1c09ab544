/*
 * Wraps one quest network event sent through NetworkManager.Request and exposes its replies as an
 * observable. The constructor sends at once: a receive code of 0 sends once and waits for nothing,
 * and any other code goes through SendResponsibleRequest. That path forwards each reply to a
 * per-send Subject, to Response and to the static OnResponse stream. Subscribing goes through a
 * deferred wrapper that sends again if the last attempt failed, so resubscribing after an error
 * resends. Once QuestManager reports the quest cleared, nothing is sent.
 */
using System;
using UnityEngine;
using UniRx;
using LitJson;
using Island.Model;
using System.Linq;

namespace Island.Quest
{
    using Hashtable = ExitGames.Client.Photon.Hashtable;

    /// <summary>
    /// クエストAPI
    /// </summary>
    public class QuestRequestObject : IDisposable, IObservable<ReceiveRaiseEventParam>
    {
        // RequestObject

        static readonly Subject<ReceiveRaiseEventParam> onResponse = new Subject<ReceiveRaiseEventParam>();

        public static IObservable<ReceiveRaiseEventParam> OnResponse { get { return onResponse.AsObservable(); } }


        // send
        byte sendEventCode;
        byte receiveEventCode;
        Hashtable content;
        IDisposable disposable = null;
        /// <summary>
        /// Holds the most recent reply and stays null until one arrives.
        /// </summary>
        public ReceiveRaiseEventParam Response { get; private set; }

        // receive
        Func<IObservable<ReceiveRaiseEventParam>, IObservable<ReceiveRaiseEventParam>> filter;
        RaiseEventOptions options;
        IObservable<ReceiveRaiseEventParam> request;
        IObservable<ReceiveRaiseEventParam> observable;

        /// <summary>
        /// 任意イベント用: デフォルトのサーバに送信、デシリアライズされたデータを受け取る(リトライ機能付き)
        /// 接続タイムアウトのみリトライ
        /// </summary>
        /// <param name="sendEventCode"> 送信イベントコード</param>
        /// <param name="receiveEventCode"> 受信イベントコード</param>
        /// <param name="content"> 送信データ </param>
        /// <param name="filter"></param> 

        public QuestRequestObject(byte sendEventCode, byte receiveEventCode, Hashtable content, Func<IObservable<ReceiveRaiseEventParam>, IObservable<ReceiveRaiseEventParam>> filter, RaiseEventOptions options = null)
        {
            this.sendEventCode = sendEventCode;
            this.receiveEventCode = receiveEventCode;
            this.content = content;
            this.filter = filter;
            this.options = options;

            // クリア済みならリクエストを送らない
            if (receiveEventCode == 0)
            {
                SendRequest();
            }
            else
            {
                // Returning here leaves observable null, so Subscribe hands out an empty sequence
                // that completes at once.
                if (QuestManager.Instance.Cleared)
                {
                    return;
                }
                observable = Observable.Create<ReceiveRaiseEventParam>(observer =>
                {
                    // request is reset to null only by a failed send, so a subscription after an
                    // error sends again; otherwise the subscriber attaches to the Subject of the
                    // send already in flight.
                    if (request == null)
                    {
                        SendResponsibleRequest();
                    }
                    return request.Subscribe(observer);
                });

                // Sent eagerly at construction, so the request goes out even if nobody subscribes.
                // A plain Subject does not replay, so a subscriber arriving after the reply sees
                // only the completion.
                SendResponsibleRequest();
            }
        }

        public QuestRequestObject(byte sendEventCode, byte receiveEventCode, Hashtable content) : this(sendEventCode, receiveEventCode, content, null, null)
        {

        }

        void SendRequest()
        {
            if (QuestManager.Instance.Cleared)
            {
                return;
            }

            NetworkManager.Request(sendEventCode, receiveEventCode, content, filter, options);
        }

        void SendResponsibleRequest()
        {
            if (QuestManager.Instance.Cleared)
            {
                return;
            }

            // 答えるリクエスト
            var subject = new Subject<ReceiveRaiseEventParam>();
            request = subject;

            disposable = NetworkManager.Request(sendEventCode, receiveEventCode, content, filter, options)
                .Subscribe(r =>
                {
                    this.Response = r;

                    subject.OnNext(r);
                    onResponse.OnNext(r);

                }, e =>
                {
                    Debug.LogError(e);
                    // Cleared before the error is passed on, so that a resubscription made from an
                    // error handler such as OnErrorRetry finds it null and resends.
                    this.request = null;
                    subject.OnError(e);

                }, subject.OnCompleted);
        }

        public IDisposable Subscribe(IObserver<ReceiveRaiseEventParam> observer)
        {
            if (observable == null)
            {
                return Observable.Empty<ReceiveRaiseEventParam>().Subscribe(observer);
            }
            return observable.Subscribe(observer);
        }

        /// <summary>
        /// Only the network subscription of the latest send is disposed; the static stream is left
        /// as it is.
        /// </summary>
        public void Dispose()
        {
            if (disposable != null) disposable.Dispose();
        }
    }
}
