/*
 * Wraps one Photon room request (create, join by name, random join or leave) in a short-lived
 * GameObject that reports the outcome as an observable PeerState. A factory sets the fields and
 * Awake creates the subject. Start runs later and issues the request, so callers can Subscribe in
 * between. Photon callbacks push a state followed by completion, or an error, and either ending
 * destroys the holder. A failed random join falls back to creating a room.
 */
using UnityEngine;
using System;
using UniRx;
using ExitGames.Client.Photon;

namespace Island
{
		/// <summary>
		/// Room request.
		/// Photonサーバーに対して「部屋へのリクエスト」を行います
		/// PeerState返します
		/// - 部屋へ入室する
		/// - 部屋へ入室する(部屋指定)
		/// - 退室する
		/// </summary>
		public class RoomRequest : Photon.MonoBehaviour , IObservable<PeerState>
		{
				/// <summary>
				/// オブザーバーのために
				/// </summary>
				Subject<PeerState> subject;

		/// <summary>
		/// ミッションid
		/// </summary>
		int mission_id;

				/// <summary>
				/// 作成する部屋名（部屋指定入室のときは入室する部屋の名前）
				/// </summary>
		string roomName;

		/// <summary>
		/// 部屋作成時のメッセージ
		/// </summary>
		string message;

				/// <summary>
				/// 入室フラグ
				/// </summary>
		bool join;

				/// <summary>
				/// 退室フラグ
				/// </summary>
		bool leave;
		
		/// <summary>
		/// 情報自身
		/// </summary>
		System.IDisposable myDisposable;

				/// <summary>
				/// 部屋にリクエストを発行するクラスを生成する
				/// Observableのイベントを返す 
				/// </summary>
				/// <returns>The create.</returns>
				/// <param name="mission_id">ミッションID</param>
				/// <param name="message">部屋作成時のメッセージ</param>
		public static RoomRequest Create (int mission_id, string message = null)
		{
			var comp = CreateInstance ();

			comp.mission_id = mission_id;
			comp.roomName = CreateRoomName (mission_id);
			// A null or empty message gets the default text. A longer one keeps only its first 25
			// characters, so a 30-character message is cut to 25.
			comp.message = string.IsNullOrEmpty (message) ? "みんなで仲良く！" : message.Substring (0, Math.Min (message.Length, 25));

			comp.join = false;
			comp.leave = false;

			return comp;
		}
		
		/// <summary>
		/// 部屋を指定して入室するリクエストを発行するクラスを生成する
		/// Observableのイベントを返す 
		/// </summary>
		/// <returns>The join.</returns>
		/// <param name="mission_id">ミッションID</param>
		/// <param name="roomName">入室する部屋名</param>
		/// <exception cref="System.Exception">必要なパラメーターが渡されなかった場合</exception>
		public static RoomRequest Join (int mission_id, string roomName)
		{
			// mission_id 0 is rejected here, as Start also rejects it for requests other than
			// leave.
			if (string.IsNullOrEmpty (roomName) || mission_id == 0) {
				throw new System.Exception ("パラメーターが不正です"); 
			}

			var comp = CreateInstance ();

			comp.mission_id = mission_id;
			comp.roomName = roomName;

			comp.join = true;
			comp.leave = false;

			return comp;
		}

				/// <summary>
				/// ミッションIDを指定してランダムで入室するリクエストを発行するクラスを生成する
				/// </summary>
				/// <returns>The join.</returns>
				/// <param name="mission_id">ミッションID</param>
		public static RoomRequest RandomJoin (int mission_id)
		{
			var comp = CreateInstance ();

			comp.mission_id = mission_id;
						// A null roomName makes Start choose JoinRandomRoom.
						comp.roomName = null;
			comp.join = false;
			comp.leave = false;

			return comp;
		}
		
		/// <summary>
		/// 退室するリクエストを発行するクラスを生成する
		/// Observableのイベントを返す 
		/// </summary>
		/// <returns>The join.</returns>
		public static RoomRequest Leave ()
		{
			var comp = CreateInstance ();

			comp.leave = true;

			return comp;
		}

				/// <summary>
				/// リクエストクラスを生成する
				/// </summary>
				/// <returns>The instance.</returns>
				static RoomRequest CreateInstance(){
			// AddComponent runs Awake immediately, so the subject exists when the factory returns.
			// Unity defers Start until before the component's first Update.
			GameObject holder = new GameObject();
			return holder.AddComponent<RoomRequest>();
				}
		

		/// <summary>
		/// 部屋名を生成する
		/// </summary>
		/// <returns>The room name.</returns>
		/// <param name="mission_id">ミッション ID</param>
		static string CreateRoomName(int mission_id)
		{
			// Mission ID plus a millisecond local timestamp; mission 12 gives "12_" followed by 17
			// digits.
			return string.Format("{0}_{1}", mission_id, System.DateTime.Now.ToString("yyyyMMddHHmmssfff"));
		}

				/// <summary>
				/// Awake
				/// 初期化を行う
				/// </summary>
				void Awake(){
			subject = new Subject<PeerState> ();

			// Values are ignored here. An error or completion destroys the holder GameObject.
			myDisposable = subject.Subscribe (
				state => {
					
					
				},
				e => {
					Destroy (gameObject);
				},
				() => {
					Destroy (gameObject);
				}
			);
		}

				/// <summary>
				/// Start
				/// 実際にリクエストを発行する
				/// </summary>
				void Start(){
					// The checks run in this order: leave, already in a room, invalid mission ID,
					// then join by name, create with a name, or random join.
					if (leave) {
						LeaveRoom ();

					} else if (PhotonNetwork.room != null) {
							//既に部屋に入室している
						if(roomName != null && PhotonNetwork.room.name != roomName){
							var e = new PhotonAlreadyJoinedRoomException();
							subject.OnError(e);
							return;
						}
					Debug.Log ("既に指定の部屋に入っています");
					subject.OnNext (PeerState.Joined);
					subject.OnCompleted ();

				} else if (mission_id == 0) {
					subject.OnError (new System.Exception ("Mission IDが不正です"));
				} else {
					if (join) {
						JoinRoom();

					} else if(!string.IsNullOrEmpty(roomName)) {
						CreateAndJoinRoom();

					} else {
						JoinRandomRoom();
					}
				}
			}

		/// <summary>
		/// 部屋に入室する
		/// </summary>
		void JoinRoom ()
		{
			PhotonNetwork.JoinRoom (roomName);
		}

		/// <summary>
		/// 部屋を作成して入室する
		/// </summary>
		void CreateAndJoinRoom ()
		{
			Island.Master.Mission mission = Island.Master.Mission.Get (mission_id);

			string create_date;
			try {
				// If the game's Timer cannot supply the time, the local clock is used.
				create_date = Timer.NowDateTime ().ToString ();
			} catch (System.Exception) {
				create_date = System.DateTime.Now.ToString ();
			}


			Debug.Log (string.Format ("max_player: {0}", mission.max_player));
			// customRoomPropertiesForLobby lists the keys that the lobby exposes, which lets
			// JoinRandomRoom filter on mission_id.
			RoomOptions op = new RoomOptions () {
				isOpen = true,
				isVisible = true,
				maxPlayers = mission.max_player,
									
				customRoomProperties = new Hashtable () {
					{"create_date", create_date},
					{"mission_id", mission_id},
					{"message", message},
				},
				customRoomPropertiesForLobby = new [] {
					"mission_id", "app_version", "create_date", "message"
				}
			};

			PhotonNetwork.CreateRoom (roomName, op, null);
		}

		/// <summary>
		/// ランダムで部屋に入室する
		/// </summary>
		void JoinRandomRoom ()
		{
			Island.Master.Mission mission = Island.Master.Mission.Get (mission_id);
			
			Hashtable expectedCustomRoomProperties = new Hashtable () {
				{"mission_id", mission_id},
			};
			
			// Photon matches only rooms whose mission_id equals this one and whose player limit
			// equals the mission's maximum, cast to byte.
			PhotonNetwork.JoinRandomRoom (expectedCustomRoomProperties, (byte)mission.max_player);
		}

		/// <summary>
		/// 退室するリクエストを発行する
		/// </summary>
		void LeaveRoom ()
		{
			// A false return is turned into an error; success arrives later through OnLeftRoom.
			if (PhotonNetwork.LeaveRoom () == false) {
				PhotonLeaveRoomFailedException e = new PhotonLeaveRoomFailedException();
				Debug.LogError (e);
				subject.OnError(e);
			}
		}
		
		/// <summary>
		/// 退室したときのコールバック
		/// </summary>
		void OnLeftRoom()
		{
			// Leaving is reported as PeerState.JoinedLobby.
			subject.OnNext (PeerState.JoinedLobby);
			subject.OnCompleted ();
		}
		
		/// <summary>
		/// 入室したときのコールバック
		/// </summary>
		void OnJoinedRoom()
		{
			Debug.Log ("入室に成功しました");
			subject.OnNext (PeerState.Joined);
			subject.OnCompleted ();
		}

		/// <summary>
		/// 部屋が作成されたときのコールバック
		/// </summary>
		void OnCreatedRoom()
		{
			Debug.Log ("部屋の作成に成功しました");
			
			//入室時に自動入室されるため、Joinの呼び出しは不要
			//OnJoinedRoomが呼ばれる
		}
		
		/// <summary>
		/// 部屋の作成に失敗したときのコールバック
		/// </summary>
		void OnPhotonCreateRoomFailed()
		{
			PhotonCreateRoomFailedException e = new PhotonCreateRoomFailedException();
			Debug.LogError (e);
			subject.OnError(e);
		}

		/// <summary>
		/// 指定のルームに入室できなかったときのコールバック
		/// </summary>
		void OnPhotonJoinRoomFailed()
		{
			PhotonJoinRoomFailedException e = new PhotonJoinRoomFailedException();
			Debug.LogError (e);
			subject.OnError (e);
		}

		/// <summary>
		/// ランダムで入室に失敗したときのコールバック。
		///部屋を作成して入室する。
		///
		///入室するための部屋がない場合に、ここが呼ばれる。
		///
		///ゲーム進行に支障がないように、部屋を作成して入室する
		/// </summary>
		void OnPhotonRandomJoinFailed()
		{
			// A fresh name is needed because roomName is null for a random join.
			roomName = CreateRoomName (mission_id);
			CreateAndJoinRoom ();
		}
				
				/// <summary>
				/// OnDestroy
				/// </summary>
				void OnDestroy(){
			// Runs however the holder ends, disposing the Awake subscription and dropping the
			// subject.
			if (myDisposable != null) {
				myDisposable.Dispose ();
			}
			subject = null;
		}
				
				/// <summary>
				/// 部屋を作成できませんでした
				/// </summary>
		public class PhotonCreateRoomFailedException : System.Exception
		{
			public PhotonCreateRoomFailedException ()
				: base ("部屋を作成できませんでした")
			{
			}
		}

		/// <summary>
				/// 指定のRoomに入室できませんでした
				/// </summary>
		public class PhotonJoinRoomFailedException : System.Exception
		{
			public PhotonJoinRoomFailedException ()
				: base ("指定の部屋に入室できませんでした")
			{
			}
		}

		/// <summary>
				/// 退室できません
				/// </summary>
		public class PhotonLeaveRoomFailedException : System.Exception
		{
			public PhotonLeaveRoomFailedException ()
				: base ("退室できませんでした")
			{
			}
		}

		/// <summary>
				/// 部屋に入室中に「入室オプションに部屋名が指定された」場合に発生
				/// </summary>
		public class PhotonAlreadyJoinedRoomException : System.Exception
		{
			public PhotonAlreadyJoinedRoomException ()
				: base ("既に他の部屋に入室中です")
			{
			}
		}
				
				/// <summary>
				/// Subscribe
				/// 部屋リクエストのイベントへの登録
				/// </summary>
				/// <param name="observer">オブザーバー</param>
				public IDisposable Subscribe (IObserver<PeerState> observer)
		{
			// Observers share the one subject. One that subscribes after the outcome gets only the
			// completion or error, not the PeerState.
			return subject.Subscribe (observer);
		}
	}
}
