/*
 * Wraps Photon networking in static UniRx streams: Photon callbacks land on one hidden component
 * and are pushed into subjects, and connection state is polled every frame into a reactive
 * property. Connect, JoinRoom, LeaveRoom, GetRoomList and Request turn one-shot Photon calls into
 * observables that complete when a matching state or event arrives. Room data is rebuilt lazily
 * from the current Photon room and player list and cached until the room or its members change.
 * Most operations first check the polled state and return a failing stream when Photon is not in
 * the lobby or a room.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using UnityEngine;
using ExitGames.Client.Photon;
using System;
using ExitGames.Client.Photon.Lite;
using UniRx;

namespace Island
{
    using Model;

    public class NetworkManager : Photon.MonoBehaviour
    {

        /// <summary>
        /// Applied to both the general send rate and the serialize rate in the static constructor,
        /// so state is sent and serialized three times per second.
        /// </summary>
        public const int SendRate = 3;

        static NetworkManager()
        {
            // Photon exposes connection state only by polling, so it is sampled once per frame and
            // seeded with the current value; every state-gated method below reads this property.
            detailedState = Observable.EveryUpdate()
                .Select(_ => PhotonNetwork.connectionStateDetailed)
                .ToReactiveProperty(PhotonNetwork.connectionStateDetailed);

            // Both Disconnected and PeerCreated count as not connected; PeerCreated is the state
            // before any connection attempt.
            IsDisconnected = detailedState
                .Select(state => state == PeerState.Disconnected || state == PeerState.PeerCreated)
                .ToReactiveProperty(false);

            PhotonNetwork.sendRate = SendRate;
            PhotonNetwork.sendRateOnSerialize = SendRate;

            // The component must exist for Photon to deliver the On... callbacks below; Awake then
            // stores it and keeps it across scene loads.
            new GameObject { name = "NetworkManager" }.AddComponent<NetworkManager>();

            // Every raised event is funnelled into one subject so that any number of subscribers
            // can share it.
            PhotonNetwork.OnEventCall += (eventCode, content, senderId) => {
                onEventCall.OnNext(new ReceiveRaiseEventParam(eventCode, content, senderId));
            };
            OnEventCall = onEventCall.AsObservable();

            // Synchronizer events are excluded from the log, presumably because they arrive often.
            OnEventCall
                .Where(e => e.eventCode != CustomEventCode.PhotonSynchronizer)
                .Subscribe(e => Debug.Log("OnEventCall => " + e));

            // join/leave を統合する
            var joinLeaveMerged = Observable.Merge(
                JoinedRoom.Select(_ => Unit.Default),
                LeftRoom.Select(_ => Unit.Default)
            );

            // connect/disconnect を統合する
            var connectDisconnectMerged = Observable.Merge(
                PhotonPlayerConnected.Select(_ => Unit.Default),
                PhotonPlayerDisconnected.Select(_ => Unit.Default)
            );

            // CreateRoom/PlayerConnected/PlayerDisconnected でRoomを更新する
            reactiveRoom = Observable.Merge(
                joinLeaveMerged,
                connectDisconnectMerged)
                .Select(_ => room)
                .ToReactiveProperty(Island.Model.RoomData.None);

            // Static field initializers run before this constructor body, so the subjects read
            // through JoinedRoom and the other properties already exist here.
            reactiveRoom.Subscribe(a => Debug.Log("ReactiveRoom変化: " + a.room_name));

            roomList = new ReactiveProperty<List<RoomData>>(new List<RoomData>());
        }

        /// <summary>
        /// Together with roomCache, this lets the room getter reuse the last RoomData until the
        /// Photon room object or its player set changes.
        /// </summary>
        private static Room previousRoom = null;
        private static RoomData roomCache = null;

        /// <summary>
        /// Identity filter used by the three-argument Request overload.
        /// </summary>
        private static readonly Func<IObservable<ReceiveRaiseEventParam>, IObservable<ReceiveRaiseEventParam>> defaultFilter = observable => observable;
        private static Subject<ReceiveRaiseEventParam> onEventCall = new Subject<ReceiveRaiseEventParam>();
        private static NetworkManager instance;
        private static ReactiveProperty<PeerState> detailedState;
        private static Subject<Exception> connectionFail = new Subject<Exception>();
        private static Subject<Exception> failedToConnectToPhoton = new Subject<Exception>();
        private static Subject<Unit> disconnect = new Subject<Unit>();
        private static Subject<PhotonPlayer> photonPlayerConnected = new Subject<PhotonPlayer>();
        private static Subject<PhotonPlayer> photonPlayerDisconnected = new Subject<PhotonPlayer>();
        private static Subject<PhotonPlayer> photonPlayerPropertiesChanged = new Subject<PhotonPlayer>();
        private static Subject<RoomData> joinedRoom = new Subject<RoomData>();
        private static Subject<Unit> leftRoom = new Subject<Unit>();
        private static readonly ReactiveProperty<RoomData> reactiveRoom;
        private static readonly ReactiveProperty<List<RoomData>> roomList;

        /// <summary>
        /// Re-reads room before returning, so a caller gets a current value even when no join,
        /// leave or player event has fired since the last change.
        /// </summary>
        public static ReactiveProperty<RoomData> Room
        {
            get
            {
                reactiveRoom.Value = room;
                return reactiveRoom;
            }
        }
        public static ReactiveProperty<List<RoomData>> RoomList
        {
            get { return roomList; }
        }

        /// <summary>
        /// A rebuild happens when the room object differs from the last one, when nothing is
        /// cached, or when the sorted user ids differ. Example: cache holds users [3, 7], Photon
        /// now lists [7, 3, 9]; the sorted sequences differ, so RoomData is rebuilt from room and
        /// player custom properties.
        /// </summary>
        private static RoomData room
        {
            get
            {
                if (PhotonNetwork.room != null)
                {
                    var r = PhotonNetwork.room;

                    var update = false;
                    // Only compared when the same room is cached; the check below forces a rebuild
                    // otherwise.
                    if (previousRoom == r && roomCache != null)
                    {
                        var userIdList = roomCache.user_list.Select(u => u.user_id).OrderBy(user_id => user_id);
                        var playerUserIdList = PhotonNetwork.playerList.Select(p => (int) p.customProperties["user_id"]).OrderBy(user_id => user_id);

                        update = !userIdList.SequenceEqual(playerUserIdList);
                    }

                    if (previousRoom != r || roomCache == null)
                    {
                        update = true;
                    }

                    if (update)
                    {
                        // In offline mode nothing is ever cached, so roomCache stays null and
                        // every read returns RoomData.None.
                        if (!PhotonNetwork.offlineMode)
                            roomCache = new RoomData
                            {
                                room_name = r.name,
                                create_date = DateTime.Parse((string) r.customProperties["create_date"]),
                                message = (string) r.customProperties["message"],
                                user_list = PhotonNetwork.playerList.Select(p => new RoomData.UserData(
                                    p.ID,
                                    (int) p.customProperties["user_id"],
                                    (Hashtable) p.customProperties["user_info"]
                                )).ToList(),
                            };
                        else
                            return RoomData.None;
                    }

                    previousRoom = r;
                    return roomCache;
                }

                // Outside a room the cache is cleared, so rejoining the same room always rebuilds.
                previousRoom = null;
                roomCache = null;

                return RoomData.None;
            }
        }

        public static IObservable<Unit> DisconnectStream
        {
            get { return disconnect.AsObservable(); }
        }

        public static IObservable<PhotonPlayer> PhotonPlayerConnected
        {
            get { return photonPlayerConnected.AsObservable(); }
        }

        public static IObservable<PhotonPlayer> PhotonPlayerDisconnected
        {
            get { return photonPlayerDisconnected.AsObservable(); }
        }

        public static IObservable<RoomData> JoinedRoom
        {
            get { return joinedRoom.AsObservable(); }
        }

        public static IObservable<Unit> LeftRoom
        {
            get { return leftRoom.AsObservable(); }
        }
        
        public static ReactiveProperty<bool> IsDisconnected { get; private set; }
        public static IObservable<ReceiveRaiseEventParam> OnEventCall { get; private set; }

        public static IObservable<ReceiveRaiseEventParam> StatusErrorIgnored
        {
            get { return CustomEventStream(false); }
        }

        public static IObservable<ReceiveRaiseEventParam> StatusErrorHandled
        {
            get { return CustomEventStream(true); }
        }

        /// <summary>
        /// With handleException true, a common error (event code 100 or above whose hash has
        /// res_status 1) ends the stream with ContraryException; with false, such events are
        /// silently dropped. All other events pass through. Disposing the returned subscription
        /// unsubscribes from onEventCall.
        /// </summary>
        private static IObservable<ReceiveRaiseEventParam> CustomEventStream(bool handleException)
        {
            return Observable.Create<ReceiveRaiseEventParam>(subject => onEventCall.Subscribe(e =>
            {
                // res_status==1 は共通のエラー
                if (100 <= e.eventCode && e.GetHash().ContainsKey("res_status") && (int) e.GetHash()["res_status"] == 1)
                {
                    if (handleException)
                        subject.OnError(new ContraryException());
                }
                else
                    subject.OnNext(e);
            }));
        }

        private void Awake()
        {
            instance = this;
            DontDestroyOnLoad(this);
        }

        /// <summary>
        /// Any pause-state change while online triggers Disconnect.
        /// </summary>
        private void OnApplicationPause(bool pause)
        {
            if (!PhotonNetwork.offlineMode)
                Disconnect();
        }

        /// <summary>
        /// Player properties are pushed first so the player carries current user data.
        /// Authentication is only set up when no connection exists. If Photon is already in the
        /// lobby or a room, the state is returned at once; otherwise the returned subject emits the
        /// first lobby or joined state and completes, or errors if connecting to Photon fails.
        /// </summary>
        public static IObservable<PeerState> Connect()
        {
            UpdatePlayerCustomProperties();
            if (detailedState.Value == PeerState.Disconnected || detailedState.Value == PeerState.PeerCreated)
            {
                PhotonNetwork.AuthValues = new AuthenticationValues();

                var userId = "1";
                var epochString = "1231241241";

                try
                {
                    userId = Singleton<User>.Instance.user_info.user_id.ToString();
                    var epoch = Timer.NowDateTime();

                    epochString = epoch.ToString();
                }
                catch (Exception pEx)
                {
                }

                // The user id and a SHA-256 of "island_", id, "_" and the epoch string are sent as
                // auth parameters, with the epoch string also posted as body.
                PhotonNetwork.AuthValues.SetAuthParameters(userId, Util.sha256("island_" + userId + "_" + epochString));
                PhotonNetwork.AuthValues.SetAuthPostData(epochString);

                PhotonNetwork.ConnectUsingSettings("100");

            }
            if (detailedState.Value == PeerState.JoinedLobby || detailedState.Value == PeerState.Joined)
            {
                Debug.Log("A");
                return Observable.Return(detailedState.Value);
            }
            else
            {
                var subject = new Subject<PeerState>();

                failedToConnectToPhoton.Subscribe(e => subject.OnError(e)); // なんか実行されないので追加して様子を見ることにした

                detailedState
                    .Where(state => state == PeerState.JoinedLobby || state == PeerState.Joined)
                    .Take(1)
                    .Subscribe(a=>subject.OnNext(a),e=>subject.OnError(e), ()=>subject.OnCompleted());

                return subject;
            }
        }

        /// <summary>
        /// Resolves immediately when not connected; otherwise the returned stream ends on the next
        /// OnDisconnectedFromPhoton callback.
        /// </summary>
        public static IObservable<Unit> Disconnect()
        {
            Debug.Log("NetworkManager: Disconnect()");

            if (!PhotonNetwork.connected)
            {
                return Observable.Return(Unit.Default);
            }

            //まれにRPCが送信されるのは、PhotonNetwork.Disconnect()からこれが許可されれるまでが非常に軽い
            //RPC送信をやめるためにちょっと遅らしてDisconnectする
            Observable.Timer(TimeSpan.FromMilliseconds(1))
                .Select(a => { return new { a }; })
                .Subscribe((a) => { PhotonNetwork.Disconnect(); });

            return disconnect.Take(1);
        }

        private void OnConnectionFail()
        {
            Debug.Log("OnConnectionFail");
            connectionFail.OnNext(new Exception("OnConnectionFail"));
        }

        private void OnFailedToConnectToPhoton()
        {
            Debug.Log("OnFailedToConnectToPhoton");
            failedToConnectToPhoton.OnNext(new Exception("OnFailedToConnectToPhoton"));
        }

        private void OnDisconnectedFromPhoton()
        {
            // Completes the stream returned by Disconnect, then empties the room list so stale
            // rooms are not shown after reconnecting.
            disconnect.OnNext(Unit.Default);

            roomList.Value = new List<RoomData>();
        }

        private void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
        {
            Debug.Log("新しいプレイヤーが入室しました");
            photonPlayerConnected.OnNext(newPlayer);
        }

        private void OnPhotonPlayerDisconnected(PhotonPlayer otherPlayer)
        {
            Debug.Log("プレイヤーが退室しました");
            photonPlayerDisconnected.OnNext(otherPlayer);
        }

        /// <summary>
        /// room is read here, after Photon has entered the room, so the emitted RoomData reflects
        /// the joined room and its players.
        /// </summary>
        private void OnJoinedRoom()
        {
            Debug.Log("JoinedRoomOnNext");
            joinedRoom.OnNext(room);
        }

        private void OnLeftRoom()
        {
            leftRoom.OnNext(Unit.Default);
        }

        /// <summary>
        /// Only allowed in the lobby or a room, in which case Connect returns immediately. An empty
        /// roomName picks RandomJoin when random is true and Create otherwise; a name always joins
        /// that room. The request result is replaced with the freshly read Room.Value.
        /// </summary>
        public static IObservable<RoomData> JoinRoom(int mission_id, string roomName, bool random = false, string message = null)
        {
            Debug.Log(string.Format("NetworkManager: JoinRoom({0}, {1}, {2})", mission_id, roomName, random));

            if (detailedState.Value != PeerState.JoinedLobby && detailedState.Value != PeerState.Joined)
                return Observable.Throw<RoomData>(new Exception("今はできません"));

            var subject = Connect()
                .SelectMany(state =>
                {
                    if (string.IsNullOrEmpty(roomName))
                    {
                        if (random)
                            return RoomRequest.RandomJoin(mission_id);
                        else
                            return RoomRequest.Create(mission_id, message);
                    }

                    return RoomRequest.Join(mission_id, roomName);
                })
                .Select(list => Room.Value)
                .Publish();

            // Connecting the published stream starts the request now, whether or not the caller
            // subscribes.
            subject.Connect();

            return subject;
        }

        /// <summary>
        /// Already in the lobby or disconnected counts as done and returns the current state; any
        /// other non-room state is a transition and fails.
        /// </summary>
        public static IObservable<PeerState> LeaveRoom()
        {
            if (detailedState.Value == PeerState.JoinedLobby || detailedState.Value == PeerState.Disconnected)
                return Observable.Return(detailedState.Value);

            if (detailedState.Value != PeerState.JoinedLobby && detailedState.Value != PeerState.Joined)
                return Observable.Throw<PeerState>(new Exception("接続状態の更新中です"));

            return RoomRequest.Leave();
        }

        /// <summary>
        /// With fetch false the current list is copied and reassigned, so subscribers to RoomList
        /// are notified again without a server round trip. With fetch true and Photon not ready,
        /// the call waits for the first lobby or joined state and then retries itself.
        /// </summary>
        public static IObservable<List<RoomData>> GetRoomList(int mission_id, bool fetch = true)
        {
            Debug.Log(string.Format("GetRoomList({0}, {1})", mission_id, fetch));

            if (fetch)
            {
                if (detailedState.Value != PeerState.Joined && detailedState.Value != PeerState.JoinedLobby)
                {
                    return detailedState
                                .Where(state => state == PeerState.JoinedLobby || state == PeerState.Joined)
                                .Take(1)
                                .SelectMany(_ => GetRoomList(mission_id, fetch));
                }
                else
                {
                    Hashtable filter = new Hashtable();
                    filter.Add("mission_id", mission_id);

                    PhotonNetwork.GetRooms(filter);
                    // Skip(1) ignores the value the property replays on subscribe, so only the
                    // list assigned next by OnGetRooms is taken; it fails after six seconds.
                    return roomList.Skip(1).Timeout(TimeSpan.FromSeconds(6)).Take(1);
                }
            }
            else
            {
                roomList.Value = roomList.Value.ToList();
                return Observable.Return(roomList.Value);
            }
        }
        /// <summary>
        /// The parameter shadows the static field, hence the qualified assignment. Rooms without a
        /// user list and rooms already containing the current user are dropped.
        /// </summary>
        private void OnGetRooms(List<Dictionary<string, object>> roomList)
        {
            Debug.Log("OnGetRooms: roomList.Count => " + roomList.Count);

            NetworkManager.roomList.Value =
                roomList.Select(data => new RoomData(data))
                    .Where(r => r.user_list != null && !r.user_list.Any(u => u.user_id == Singleton<User>.Instance.user_info.user_id)).ToList();
        }
        /// <summary>
        /// The event is always sent reliably, with default options when none are given. A non-zero
        /// responseEventCode yields the first matching event through the error-handling stream,
        /// after the optional filter, failing after ten seconds. With zero, no response is awaited
        /// and null is returned.
        /// </summary>
        public static IObservable<ReceiveRaiseEventParam> Request(byte sendEventCode, byte responseEventCode, Hashtable param, Func<IObservable<ReceiveRaiseEventParam>, IObservable<ReceiveRaiseEventParam>> filter, RaiseEventOptions options = null)
        {
            bool sentProperly = PhotonNetwork.RaiseEvent(sendEventCode, param, true, options ?? RaiseEventOptions.Default);
            Debug.Log(string.Format("NetworkManager.Request({0}, {1})", sendEventCode, responseEventCode));
            if (param != null)
            {
                string paramLog = string.Empty;
                // Builds a "key: value, " line per entry for logging only.
                foreach (System.Collections.DictionaryEntry elem in param)
                {
                    paramLog = paramLog + string.Format("{0}: {1}", elem.Key, elem.Value) + ", ";
                }
                Debug.Log(paramLog);
            }
            if (responseEventCode != 0)
            {
                var responseStream = StatusErrorHandled.Where(e => e.eventCode == responseEventCode);
                if (filter != null)
                    responseStream = filter(responseStream);

                return responseStream.Timeout(TimeSpan.FromSeconds(10)).Take(1);
            }

            return null;
        }
        public static IObservable<ReceiveRaiseEventParam> Request(byte sendEventCode, byte responseEventCode, Hashtable param)
        {
            return Request(sendEventCode, responseEventCode, param, defaultFilter);
        }

        public static void RaiseEvent(byte eventCode, Hashtable param = null, bool sendReliable = true, RaiseEventOptions options = null)
        {
            PhotonNetwork.RaiseEvent(eventCode, param, sendReliable, options);
        }

        /// <summary>
        /// Writes user id and user info into the player's custom properties and sends them; if the
        /// user data cannot be read, the id falls back to the string "1" and user_info is left as
        /// it was.
        /// </summary>
        public static void UpdatePlayerCustomProperties()
        {
            var me = PhotonNetwork.player;
            var customProperties = PhotonNetwork.player.customProperties;
            try
            {
                me.name = Singleton<User>.Instance.user_info.user_id.ToString(); // setで自動的にTriggerを引いてくれる
                customProperties["user_id"] = Singleton<User>.Instance.user_info.user_id;
                customProperties["user_info"] = Singleton<User>.Instance.user_info.ToHash();
            }
            catch (Exception pEx)
            {
                customProperties["user_id"] = "1";
                me.name = "1";
            }

            me.SetCustomProperties(customProperties);
        }

        /// <summary>
        /// Master client only. The event is cached in the room so later joiners also receive it;
        /// with a response code of 0, Request returns null rather than a stream.
        /// </summary>
        public static IObservable<ReceiveRaiseEventParam> PreloadStage()
        {
            if (!PhotonNetwork.connected)
                return Observable.Throw<ReceiveRaiseEventParam>(new Exception("Photonに接続されていません"));

            if (PhotonNetwork.isMasterClient)
            {
                byte sendEventCode = CustomEventCode.PreloadStage;
                byte responseEventCode = 0;
                RaiseEventOptions option = new RaiseEventOptions()
                {
                    CachingOption = EventCaching.AddToRoomCacheGlobal,
                    Receivers = ReceiverGroup.All
                };

                return Request(sendEventCode, responseEventCode, null, null, option);
            }
            else
            {
                return Observable.Throw<ReceiveRaiseEventParam>(new Exception("MasterClientではありません"));
            }
        }
        public static IObservable<ReceiveRaiseEventParam> StageStart(int mission_id, string room_name)
        {
            Debug.Log(string.Format("NetworkManager.StageStart({0}, {1})", mission_id, room_name));

            if (!PhotonNetwork.connected)
                return Observable.Throw<ReceiveRaiseEventParam>(new Exception("Photonに接続されていません"));

            // The room is hidden and closed first so nobody joins once the stage starts.
            if (PhotonNetwork.isMasterClient)
            {
                Debug.Log("PhotonNetwork.isMasterClient: " + PhotonNetwork.isMasterClient);
                PhotonNetwork.room.visible = false;
                PhotonNetwork.room.open = false;

                byte sendEventCode = CustomEventCode.StageStart;
                byte responseEventCode = CustomEventCode.StageStart;

                var param = new ExitGames.Client.Photon.Hashtable()
                {
                    { "mission_id", mission_id },
                    { "room_name", room_name }
                };

                // ReceiverGroup.All includes the sender, so the master gets its own event back and
                // that copy satisfies the wait for the StageStart response.
                RaiseEventOptions option = new RaiseEventOptions()
                {
                    Receivers = ReceiverGroup.All,
                    CachingOption = EventCaching.AddToRoomCacheGlobal
                };

                return Request(sendEventCode, responseEventCode, param, null, option);
            }
            else
            {
                return Observable.Throw<ReceiveRaiseEventParam>(new Exception("MasterClientではありません"));
            }
        }

        void OnDestroy()
        {
            instance = null;
        }
    }

    /// <summary>
    /// Immutable record of one raised event as Photon delivered it.
    /// </summary>
    public class ReceiveRaiseEventParam
    {
        public readonly byte eventCode;
        public readonly object content;
        public readonly int senderId;

        public ReceiveRaiseEventParam(byte eventCode, object content, int senderId)
        {
            this.eventCode = eventCode;
            this.content = content;
            this.senderId = senderId;
        }

        /// <summary>
        /// content is cast directly, so content of any other type throws InvalidCastException, and
        /// null content yields null.
        /// </summary>
        public ExitGames.Client.Photon.Hashtable GetHash()
        {
            return (ExitGames.Client.Photon.Hashtable) content;
        }

        public override string ToString()
        {
            return string.Format("eventCode: {0}, content: {1}", eventCode, (GetHash() != null ? GetHash().ToString() : null));
        }
    }

}
