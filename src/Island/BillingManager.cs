/*
 * Keeps a local SQLite table of store receipts, tracks pending purchase requests and credits
 * diamonds for stored receipts. Buy records a BillingQueue under its receipt id and starts the
 * store purchase; the overridden platform callbacks look that queue up, fill its Purchase, store
 * it with Register and run the caller's success, cancel or error callback. Restore later posts
 * every stored row to the server through API.BillingPurchase, deletes each row once its call
 * answers and credits the returned diamonds. Awake sets Instance and OnDestroy clears it.
 */
#region using

using LitJson;
using System;
using System.IO;
using System.Collections.Generic;

using UnityEngine;

using UniRx;
using SydaBex;
using System.Linq;

#endregion // using



namespace Island
{
public class BillingManager : SydaBex.BillingPlugin
{
	#region property

	/// <summary>
	/// Most recent request from Buy; OnErrorPurchase gets no receipt id, so this is how an error
	/// finds its caller. Complete and cancel set it back to null.
	/// </summary>
	protected BillingQueue lastQueue;
	/// <summary>
	/// Pending requests keyed by the receipt id given to Buy, which the store callbacks report back
	/// as historyId.
	/// </summary>
	protected Dictionary<string, BillingQueue> queues = new Dictionary<string, BillingQueue>();

	#endregion // property



	#region accessor

	public static BillingManager Instance{ private set; get; }
	private string dbPath{ get{ return Path.Combine(Application.persistentDataPath, "island_billing.db"); } }

	#endregion // accessor



	#region method

	void Awake()
	{
		Instance = this;

		// The schema is only created when the file is absent, so an existing file is expected to
		// already hold t_billing.
		if (!File.Exists(dbPath))
		{
			var db = new SQLiteDB();
			db.Open(dbPath);

			var query = new SQLiteQuery(db,
				@"
CREATE TABLE IF NOT EXISTS t_billing (
    receipt_id TEXT,
    receipt_data TEXT,
    signature TEXT,
	order_id TEXT,
	product_id TEXT,
	purchase_time TEXT,
	purchase_state TEXT
);");
			query.Step();
			query.Release();
			query = null;
		}
	}

	private void Register(Purchase data)
	{
		Debug.Log("register: " + data.receipt_id);

		var db = new SQLiteDB();
		db.Open(dbPath);

		var query = new SQLiteQuery(db,
@"
INSERT INTO t_billing (
    receipt_id,
    receipt_data,
	signature,
	order_id,
	product_id,
	purchase_time,
	purchase_state
)
VALUES (
    ?,
    ?,
	?,
	?,
	?,
	?,
	?
);"
		);
		// Null fields are stored as empty text; on iOS order_id, purchase_time and purchase_state
		// are never filled, so those rows always hold empty strings there.
		query.Bind(data.receipt_id ?? "");
		query.Bind(data.receipt_data ?? "");
		query.Bind(data.signature ?? "");
		query.Bind(data.order_id ?? "");
		query.Bind(data.product_id ?? "");
		query.Bind(data.purchase_time ?? "");
		query.Bind(data.purchase_state ?? "");

		query.Step();
		query.Release();
		query = null;

		db.Close();
		db = null;
	}

	public void Delete(Purchase data)
	{
		Debug.Log("delete: " + data.receipt_id);

		var db = new SQLiteDB();
		db.Open(dbPath);

		// Removes every row with this receipt id, so a receipt registered twice goes in one call.
		var query = new SQLiteQuery(db, "delete from t_billing where receipt_id = ?");
		query.Bind(data.receipt_id ?? "");
		query.Step();
		query.Release();
		query = null;

		db.Close();
		db = null;
	}

	public IObservable<Unit> Restore()
	{
		var db = new SQLiteDB();
		db.Open(dbPath);

		var query = new SQLiteQuery(db, "select * from t_billing");
		var lists = new List<Purchase>();
		while (query.Step())
		{
			var purchase = new Purchase(
				query.GetString("receipt_id"),
				query.GetString("receipt_data"),
				query.GetString("signature"),
				query.GetString("product_id"),
				query.GetString("order_id"),
				query.GetString("purchase_time"),
				query.GetString("purchase_state")
			);

			lists.Add(purchase);
		}
		query.Release();
		query = null;

		db.Close();
		db = null;

		// With nothing stored the caller gets one Unit and completion straight away, without any
		// server call.
		if (lists.Count == 0)
		{
			return Observable.Return(Unit.Default);
		}

		var request = new Subject<Unit>();

		// One server call per stored purchase; Do deletes that row as soon as its own call
		// answers, so rows already answered stay deleted even if a later call fails and the whole
		// Zip errors.
		lists
			.Select(m => API.BillingPurchase(m)
				.Do(r =>
				{
					Delete(m);
				})
			)
			.Zip()
			.Subscribe(rs =>
			{
				foreach (var r in rs)
				{
					var json = r.GetJson();

					// Each response's diamond_free and diamond_paid counts are added to the user
					// as free and paid diamonds; the sound plays once for the whole batch.
					var dp_mana = (int)json["diamond_free"];
					var dp_prem = (int)json["diamond_paid"];

					Model.User.Instance.AddDiamond(dp_mana, DiamondType.Free);
					Model.User.Instance.AddDiamond(dp_prem, DiamondType.Paid);
				}

				SoundManager.Instance.PlaySE("Sounds/Common/SE/26", 0f, false, false, false);
            }
            , e =>
            {
				// The first failing call ends the result with that error; no diamonds are credited
				// for any row, although rows deleted so far stay deleted.
				request.OnError(e);
			}
			, () =>
			{
				// Success is reported only after Zip completes, as one Unit followed by
				// completion.
				request.OnNext(Unit.Default);
				request.OnCompleted();
			}
			);

		return request.AsObservable();
	}

	public void Buy(string product_id, string receipt_id, int price, Action<Purchase> onSuccess, Action<Purchase> onCancel, Action<string> onError)
	{
		Debug.Log("Buy");

		var queue = new BillingQueue(price, onSuccess, onCancel, onError);
		queue.Data.product_id = product_id;
		queue.Data.receipt_id = receipt_id;
		// Dictionary.Add throws ArgumentException if a purchase with the same receipt id is still
		// pending, before StartBuy is reached.
		queues.Add(receipt_id, queue);
		lastQueue = queue;

		StartBuy (product_id, receipt_id);
	}

	/// <summary>
	/// One pending purchase: the price used for reporting, the Purchase filled in by the store
	/// callbacks, and optional callbacks, each skipped when null.
	/// </summary>
	public class BillingQueue
	{
		public readonly int price;
		public readonly Purchase Data = new Purchase();
		private Action<Purchase> onSuccess;
		private Action<Purchase> onCancel;
		private Action<string> onError;

		/// <summary>
		/// Used for store completions with no matching Buy call: price 0 and no callbacks.
		/// </summary>
		public BillingQueue() { }

		public BillingQueue(int price, Action<Purchase> onSuccess, Action<Purchase> onCancel, Action<string> onError)
		{
			this.price = price;
			this.onSuccess = onSuccess;
			this.onCancel = onCancel;
			this.onError = onError;
		}

		public void Success()
		{
			if (onSuccess != null)
			{
				onSuccess(Data);
			}
		}

		public void Cancel()
		{
			if (onCancel != null)
			{
				onCancel(Data);
			}
		}

		public void Error(string error)
		{
			if (onError != null)
			{
				onError(error);
			}
		}
	}

	public override void OnCompletePurchaseAndroid(string historyId, string signedData, string signeture)
	{
		Debug.Log("■OnCompletePurchaseAndroid::signedData" + signedData);

		// historyId is the receipt id Buy passed to StartBuy; the signed data is JSON from which
		// order, product, time and state are read.
		ClearTransaction(historyId);

		var json = JsonMapper.ToObject(signedData);

		BillingQueue queue = null;
		// A completion with no pending request (not started through Buy in this run) still gets
		// registered, with price 0 and no callback.
		if (queues.ContainsKey(historyId))
		{
			queue = queues[historyId];
			queues.Remove(historyId);
		}

		else
		{
			queue = new BillingQueue();
		}

		queue.Data.signature = signeture;
		queue.Data.receipt_id = historyId;
		queue.Data.receipt_data = signedData;
		queue.Data.order_id = json["orderId"].ToString();
		queue.Data.product_id = json["productId"].ToString();
		queue.Data.purchase_time = json["purchaseTime"].ToString();
		queue.Data.purchase_state = json["purchaseState"].ToString();
		Debug.Log("purchaseState: " + json["purchaseState"].ToString());

		// The receipt is written to the table before the caller's success callback runs, so
		// Restore can still submit it later.
		Register(queue.Data);

		queue.Success();

		lastQueue = null;

		// Purchase reporting to FoxPlugin; for an unknown receipt the reported price is 0.
		FoxPlugin.addParameter("_price", queue.price.ToString());
		FoxPlugin.sendLtv(4996);
		FoxPlugin.sendEventPurchase(
			"diamond_purchase_android",
			null,
			null,
			queue.Data.receipt_id,
			queue.Data.product_id,
			"ダイヤ" + queue.price,
			queue.price,
			1,
			"JPY"
		);
	}

	public override void OnCompletePurchaseIOS(string historyId, string receipt)
	{
		Debug.Log(string.Format("OnCompletePurchaseIOS({0}, {1})", historyId, receipt));

		ClearTransaction(historyId);

		BillingQueue queue = null;
		// Same lookup as Android, but only receipt id and raw receipt are filled; product_id stays
		// whatever Buy set, or null for an unknown receipt.
		if (queues.ContainsKey(historyId))
		{
			queue = queues[historyId];
			queues.Remove(historyId);
		}

		else
		{
			queue = new BillingQueue();
		}

		queue.Data.receipt_id = historyId;
		queue.Data.receipt_data = receipt;

		Register(queue.Data);

		queue.Success();

		lastQueue = null;

		FoxPlugin.addParameter("_price", queue.price.ToString());
		FoxPlugin.sendLtv(4994);
		FoxPlugin.sendEventPurchase(
			"diamond_purchase_ios",
			null,
			null,
			historyId,
			null,
			"ダイヤ" + queue.price,
			queue.price,
			1,
			"JPY"
		);
	}

	public override void OnCancelPurchase(string historyId)
	{
		Debug.Log(string.Format("OnCancelPurchase({0})", historyId));

		ClearTransaction(historyId);

		// Unlike the completion handlers, the id must be pending; the indexer throws
		// KeyNotFoundException for an unknown one.
		var queue = queues[historyId];
		queue.Cancel();

		queues.Remove(historyId);

		lastQueue = null;
	}

	public override void OnErrorPurchase(string error)
	{
		Debug.LogError(string.Format("OnErrorPurchase({0})", error));

		// An error leaves the request in queues and as lastQueue, so a later completion or cancel
		// for it still finds it.
		if (lastQueue != null)
		{
			lastQueue.Error(error);
		}
	}

	void OnDestroy()
	{
		Instance = null;
	}

	#endregion // method
}
}
