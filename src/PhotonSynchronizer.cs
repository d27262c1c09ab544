/*
 * Syncs a component over raised events instead of the view's built-in serialization. On a timer
 * set by PhotonNetwork.sendRate, the owner calls the component's OnPhotonSynchronizer method with
 * a writing stream. It then sends the written values, tagged with the view id, to the other
 * clients. Those clients rebuild a reading stream from the values and call the same method.
 * Dispose unsubscribes from events and stops the timer.
 */
using UnityEngine;
using System.Collections;
using UniRx;
using System.Linq;
using System;
using System.Reflection;

public class PhotonSynchronizer : IDisposable
{
	//MonoBehaviourObbservedの関数をこのスクリプトから呼び出すために使用します。
	MonoBehaviour toCall;

	PhotonView observed;

	//送信者かどうか調べます
	Func<PhotonSynchronizer, bool> isOwner;

	/// <summary>
	/// 停止するためのものです
	/// </summary>
	IDisposable dispose;

	/// <summary>
	/// 送信、受信に使う情報があるかどうか検索してキャッシュしておくメソッドの参照
	/// </summary>
	MethodInfo methodInfo;

	/// <summary>
	/// このスクリプトが使用するraiseEventのイベントコードです
	/// </summary>
	readonly byte evCode = Island.CustomEventCode.PhotonSynchronizer;

	/// <summary>
	/// 送信する関数の名前を宣言した列挙型
	/// 必ずonPhotonSynchronizer()を実装してください
	/// </summary>
	public enum HandlerNames
	{ 
		/// <summary>
		/// The member's name is the method name looked up on toCall by reflection.
		/// </summary>
		OnPhotonSynchronizer = 0
	}

	/// <summary>
	/// isOwner()がfalseならば送信はしません
	/// </summary>
	/// <param name="toCall"></param>
	/// <param name="observed"></param>
	/// <param name="isOwner"></param>
	public PhotonSynchronizer(MonoBehaviour toCall, PhotonView observed, Func<PhotonSynchronizer, bool> isOwner)
	{
		this.toCall = toCall;

		this.observed = observed;

		this.isOwner = isOwner;

		//raiseEventを拾えるように
		PhotonNetwork.OnEventCall += OnReceive;

		//toCallに、必要な関数があるかしらべる
		if (!NetworkingPeer.GetMethod(toCall, HandlerNames.OnPhotonSynchronizer.ToString(), out methodInfo))
		{
			// Without the method, no send timer is started.
			Debug.LogError("必要な関数を定義してください");
			return;
		}

		// The interval is 1000 / sendRate milliseconds using integer division: a sendRate of 20
		// gives 50 ms and 30 gives 33 ms.
		dispose = Observable.Interval(TimeSpan.FromMilliseconds(1000 / PhotonNetwork.sendRate)).Subscribe(_ => OnSend());
	}

	/// <summary>
	/// 送信を行います
	/// </summary>
	void OnSend()
	{
		//外から、オーナー権の有無を聞き、オーナーであれば、送信を行う
		if (!isOwner(this)) return;

		//送信オプションを生成
		var option = new RaiseEventOptions();
		// Ownership is checked on every tick. Sending to others only means the owner never
		// receives its own data.
		option.Receivers = ExitGames.Client.Photon.Lite.ReceiverGroup.Others;
		//送信内容を生成
		var content = new ExitGames.Client.Photon.Hashtable();
		content["view_id"] = observed.viewID;
		//送るデータを収めるストリーム
		var sendPhotonStream = new PhotonStream(true, null);
		//送るデータの詳細情報
		var messageInfo = new PhotonMessageInfo(PhotonNetwork.player, 0, observed); //自分の情報を送る

		//リフレクションを使って呼び出し
		methodInfo.Invoke(toCall, new object[] { sendPhotonStream, messageInfo });

		//メソッドの実行で得られたオブジェクトを配列にして送る
		content["objects"] = sendPhotonStream.data.ToArray();
		// The values the method wrote, in write order, go out as one array under "objects".
		PhotonNetwork.RaiseEvent(evCode, content, true, option);
	}

	/// <summary>
	/// 受信を行います
	/// </summary>
	/// <param name="eventCode"></param>
	/// <param name="content"></param>
	/// <param name="senderId"></param>
	void OnReceive(byte eventCode, object content, int senderId)
	{
		// Only this class's event code is handled, and only on a non-owner for the same view id.
		if (evCode != eventCode) return;
		//オーナーだった場合は自分の物を送り返す事になるので、それに備える
		if (isOwner(this)) return;
		var hash = (ExitGames.Client.Photon.Hashtable)content;
		var viewId = (int)hash["view_id"];
		//自分の送っていないを受け取った場合にも対処。網羅的に。
		if (viewId != observed.viewID) return;
		//実際のデータ
		var receivedData = (object[])hash["objects"];
		//受け取ったデータを one by oneで取り出す streamを作る 
		var stream = new PhotonStream(false, receivedData);
		var messageInfo = new PhotonMessageInfo(PhotonNetwork.player, 0, observed); //自分の情報を送る
		// The reading stream returns the values in the order the owner wrote them, so reads and
		// writes in the method must match.
		methodInfo.Invoke(toCall, new object[] { stream, messageInfo });
	}

	//イベントハンドラを抜いておく
	public void Dispose()
	{
		// Removes the event handler and stops the send timer.
		PhotonNetwork.OnEventCall -= OnReceive;
		observed = null;
		isOwner = null;
		if (dispose != null)
			dispose.Dispose();
		dispose = null;
	}
}
