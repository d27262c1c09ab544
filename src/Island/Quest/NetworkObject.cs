/*
 * Runs per-object remote method calls over Photon events on top of the base object's managed
 * update loop, and syncs position and rotation through the PhotonView stream. On Awake the object
 * subscribes to request events addressed to its own owner and view IDs, and it disposes that
 * subscription on destroy. Request and RemoteInvoke raise a request event to chosen players. On
 * the receiving side, ReceiveRequest invokes the named method by reflection, and only methods
 * marked PunRPC run. When a response is wanted, the result or error goes back as a response event
 * tagged with the same owner, view and request IDs, so the caller's filter can match it.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using UniRx;
using System;
using System.Reflection;


namespace Island.Quest
{
    /// <summary>
    /// クエスト内で扱われるオブジェクトベースのクラス
    /// </summary>
    public abstract class NetworkObject : ObjectBase
    {
        /// <summary>
        /// Taken from the GameObject in Awake, or added there if absent; every ID used to route
        /// requests and responses comes from this view.
        /// </summary>
        protected PhotonView photonView;

        /// <summary>
        /// Refreshed on each stream read in Receive; nothing in this class reads these values back.
        /// </summary>
        protected Vector3 receivedPosition;
        protected Vector3 startPosition;
        protected Quaternion receivedRotation;

        /// <summary>
        /// Holds the request-event subscription made in Awake, so disposing it in OnDestroy stops
        /// this object from answering requests.
        /// </summary>
        protected CompositeDisposable disposables = new CompositeDisposable();

        public PhotonPlayer Owner { get { return owner; } }

        /// <summary>
        /// Stays false until the local player exists; after that it compares the local player's
        /// tile with this object's tile.
        /// </summary>
        protected virtual bool isSameTile
        {
            get
            {
                //Player.LocalPlayerが出来ていないければfalseを返す
                if (Player.LocalPlayer == null) return false;

                return Player.LocalPlayer.CurrentTile == this.CurrentTile;
            }
        }

        /// <summary>
        /// 自分のキャラであるかどうか
        /// </summary>
        protected virtual bool isMine
        {
            get
            {
                return photonView.isMine;
            }
        }

        protected virtual PhotonPlayer owner
        {
            get
            {
                // Looks up the player whose ID equals the view's owner ID; yields null when no
                // player matches.
                return System.Linq.Enumerable.SingleOrDefault(PhotonNetwork.playerList, p => p.ID == this.photonView.ownerId);
            }
        }

        /// <summary>
        /// The request subscription filters by event code, then owner ID, then view ID, so two
        /// objects answer the same event only if both IDs match.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            photonView = GetComponent<PhotonView>();
            //PhotonViewコンポーネントがなければ追加
            if (this.photonView == null)
            {
                this.photonView = this.myGameObject.AddComponent<PhotonView>();
            }
            // Makes this component the one whose OnPhotonSerializeView the view drives.
            photonView.observed = this;

            //同じユニークIDのPhotonViewならばイベハンを登録しておく
            NetworkManager.OnEventCall
                .Where(e => e.eventCode == CustomEventCode.NetworkObjectRequest)
                .Where(e => (int)e.GetHash()["owner_id"] == photonView.ownerId)
                .Where(e => (int)e.GetHash()["view_id"] == photonView.viewID)
                .Subscribe(ReceiveRequest)
                .AddTo(disposables);
        }

        /// <summary>
        /// 更新
        /// </summary>
        public override void ManagedUpdate()
        {
            // Runs in a fixed order each frame: base update, OnPreUpdate, then OnMineUpdate or
            // OnOtherUpdate depending on ownership, then OnUpdate.
            base.ManagedUpdate();
            OnPreUpdate();
            if (isMine)
            {
                OnMineUpdate();
            }
            else
            {
                OnOtherUpdate();
            }
            OnUpdate();
        }

        public override void ManagedLateUpdate()
        {
            base.ManagedLateUpdate();
            OnLateUpdate();
        }

        protected virtual void OnPreUpdate() { }

        protected virtual void OnMineUpdate() { }

        protected virtual void OnOtherUpdate() { }

        protected virtual void OnUpdate() { }

        protected virtual void OnLateUpdate() { }

        /// <summary>
        /// Overrides must write values in the same order that Receive reads them, here position
        /// then rotation.
        /// </summary>
        protected virtual void Send(PhotonStream stream, PhotonMessageInfo info)
        {
            stream.SendNext(myTransform.position);
            stream.SendNext(myTransform.rotation);
        }

        /// <summary>
        /// Records the current position before overwriting the received values, so the start and
        /// received positions differ by one network step.
        /// </summary>
        protected virtual void Receive(PhotonStream stream, PhotonMessageInfo info)
        {
            //現在の場所をスタート地点にする
            startPosition = myTransform.position;
            receivedPosition = (Vector3)stream.ReceiveNext();
            receivedRotation = (Quaternion)stream.ReceiveNext();
        }

        /// <summary>
        /// The stream direction decides the path; the owner writes and the other clients read.
        /// </summary>
        protected virtual void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            if (stream.isWriting)
            {
                Send(stream, info);
            }
            else
            {
                Receive(stream, info);
            }
        }

        /// <summary>
        /// 相手のプレイヤーにメソッドの実行要請を送ります
        /// </summary>
        /// <param name="method"></param>
        /// <param name="target"></param>
        /// <param name="param"></param>
        protected void RemoteInvoke(string method, PhotonPlayer target, params object[] param)
        {
            // Passes needResponse as false, so the request carries no reply expectation and the
            // null return is discarded.
            Request(method, target, false, param);
        }

        /// <summary>
        /// 相手のプレイヤーにメソッドの実行要請を送ります
        /// </summary>
        /// <param name="method"></param>
        /// <param name="targets"></param>
        /// <param name="param"></param>
        protected void RemoteInvoke(string method, PhotonPlayer[] targets, params object[] param)
        {
            // Sends one separate event per player, and each event gets its own request ID.
            foreach (var target in targets)
            {
                RemoteInvoke(method, target, param);
            }
        }


        /// <summary>
        /// 相手のプレイヤーにメソッドの実行要請を送り、戻り値を取ります
        /// </summary>
        /// <param name="method"></param>
        /// <param name="target"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        protected IObservable<object> Request(string method, PhotonPlayer target, params object[] param)
        {
            return Request(method, target, true, param);
        }

        /// <summary>
        /// 相手のプレイヤーにメソッドの実行要請を送ります
        /// </summary>
        /// <param name="method"></param>
        /// <param name="target"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        private IObservable<object> Request(string method, PhotonPlayer target, bool needResponse, params object[] param)
        {
            // The counter is incremented before use, so the first request carries ID 2 and the
            // next carries 3.
            request_id++;
            var currentRequestId = request_id;

            var hash = new ExitGames.Client.Photon.Hashtable()
            {
                { "need_response", needResponse},
                { "owner_id", photonView.ownerId},
                { "view_id", photonView.viewID },
                { "request_id", request_id },
                { "method", method },
                { "param", param }
            };

            //raiseEvent(需要)を実行
            NetworkManager.RaiseEvent(CustomEventCode.NetworkObjectRequest, hash, true, new RaiseEventOptions() { TargetActors = new[] { target.ID } });

            // The response stream keeps only events sent by the target that echo this view's owner
            // ID, view ID and the captured request ID, so replies to other requests are ignored.
            if (needResponse)
            {
                return NetworkManager.OnEventCall
                    .Where(e => e.eventCode == CustomEventCode.NetworkObjectResponse)
                    //受け取るプレイヤーは指定してあるIDのプレイヤー
                    .Where(e => e.senderId == target.ID)
                    .Select(e => e.GetHash())
                    .Where(e => (int)e["owner_id"] == this.photonView.ownerId)
                    .Where(e => (int)e["view_id"] == this.photonView.viewID)
                    .Where(e => (int)e["request_id"] == currentRequestId)
                    .SelectMany(r =>
                    {
                        // The responder adds an "error" key instead of "response" on failure, so
                        // the caller receives it as an exception rather than as a value.
                        if (r.ContainsKey("error"))
                        {
                            return Observable.Throw<object>(new Exception((string)r["error"]));
                        }
                        else
                        {
                            // Timeout raises an error if no matching reply arrives within 10
                            // seconds, and Take(1) completes the stream after the first reply.
                            return Observable.Return<object>(r["response"]);
                        }
                    }).Timeout(TimeSpan.FromSeconds(10.0)).Take(1);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// This counter is per instance, so request IDs are only unique within one object.
        /// </summary>
        int request_id = 1;

        /// <summary>
        /// リクエストを受け取ったときの処理
        /// </summary>
        /// <param name="e"></param>
        void ReceiveRequest(ReceiveRaiseEventParam e)
        {
            // Unpacks the fields that Request wrote: the method name, the argument array and the
            // reply flag.
            var hash = e.GetHash();
            string method = (string)hash["method"];
            object[] param = (object[])hash["param"];
            bool needResponse = (bool)hash["need_response"];

            //invokeして戻ってきた値を取得
            MethodInfo methodInfo;

            // Only a method marked PunRPC may be called by another client.
            if (NetworkingPeer.GetMethod(this, method, out methodInfo) && methodInfo.IsDefined(typeof(PunRPC), true))
            {
                // When a reply is wanted, the invoked method must return an IObservable<object>;
                // its first value or its error is sent back to the sender.
                if (needResponse)
                {
                    //メソッドを実行
                    var invokeObservable = (IObservable<object>)methodInfo.Invoke(this, param);

                    //オブザーバブルを取得
                    invokeObservable.Subscribe(response =>
                    {
                        //成功した時はrequest_idとともに成功したことを返す
                        ResponseSuccess(e.GetHash(), e.senderId, response);
                    }, error =>
                    {
                        //エラー時はrequest_idとともにエラーを返す
                        ResponseError(e.GetHash(), e.senderId, error.ToString());
                    });
                }
                else
                {
                    // No reply is wanted here, so any return value is ignored.
                    methodInfo.Invoke(this, param);
                }
            }
            else if (needResponse)
            {
                // A missing or unmarked method gets an error reply only when a reply was
                // requested; otherwise the request is dropped without notice.
                Debug.Log(method);
                ResponseError(e.GetHash(), e.senderId, "No method was found.");
            }
        }

        /// <summary>
        /// リクエストに対しエラーを返します
        /// </summary>
        /// <param name="requestParams"></param>
        /// <param name="toActorID"></param>
        /// <param name="error"></param>
        void ResponseError(ExitGames.Client.Photon.Hashtable requestParams, int toActorID, string error)
        {
            // Echoes the request's owner, view and request IDs so that the requester's response
            // filter accepts this reply.
            var ownerId = (int)requestParams["owner_id"];
            var viewId = (int)requestParams["view_id"];
            var requestId = (int)requestParams["request_id"];

            var hash = new ExitGames.Client.Photon.Hashtable()
            {
                { "owner_id", ownerId},
                { "view_id", viewId },
                { "request_id", requestId },
                { "error", error}
            };

            //raiseEvent(返却)を実行
            NetworkManager.RaiseEvent(CustomEventCode.NetworkObjectResponse, hash, true, new RaiseEventOptions() { TargetActors = new[] { toActorID } });
        }

        /// <summary>
        /// リクエストに対し、結果を送付します
        /// </summary>
        /// <param name="requestParams"></param>
        /// <param name="toActorID"></param>
        /// <param name="response"></param>
        void ResponseSuccess(ExitGames.Client.Photon.Hashtable requestParams, int toActorID, object response)
        {
            var ownerId = (int)requestParams["owner_id"];
            var viewId = (int)requestParams["view_id"];
            var requestId = (int)requestParams["request_id"];

            // Has the same shape as the error reply, but carries the result under "response",
            // which the requester returns as its value.
            var hash = new ExitGames.Client.Photon.Hashtable()
            {
                { "owner_id", ownerId},
                { "view_id", viewId },
                { "request_id", requestId },
                { "response", response}
            };

            //raiseEvent(返却)を実行
            NetworkManager.RaiseEvent(CustomEventCode.NetworkObjectResponse, hash, true, new RaiseEventOptions() { TargetActors = new[] { toActorID } });
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Ends the request subscription together with anything else added to the disposables.
            disposables.Dispose();
        }
    }
}
