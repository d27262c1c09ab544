/*
 * Holds one inventory entry (item id, amount, check flag) and publishes an AmountChangeInfo each
 * time the amount actually changes. When built with an original, the entry subscribes to the
 * original's amount changes and copies each new After value into its own amount. Because it
 * assigns through the property, it also raises its own notices. The subscription and the subject
 * are gathered in one CompositeDisposable that the finalizer disposes.
 */
using Island.Master;

using System;
using UniRx;

using LitJson;


namespace Island {
	/// <summary>
	/// インベントリ内のアイテム情報モデル
	/// </summary>
	public class InventoryItem {
		public class AmountChangeInfo
		{
			public readonly InventoryItem Item;
			public readonly int Before;
			public readonly int After;

			public AmountChangeInfo (InventoryItem item, int before, int after)
			{
				this.Item = item;
				this.Before = before;
				this.After = after;
			}

			public override string ToString ()
			{
				return string.Format ("item: {0}, before: {1}, after: {2}", Island.Master.Item.Get (Item.item_id).name, Before, After);
			}
		}

		Subject<AmountChangeInfo> onAmountChange = new Subject<AmountChangeInfo> ();

		readonly InventoryItem original;

		CompositeDisposable disposables = new CompositeDisposable ();

		public InventoryItem ()
		{
		}

		public InventoryItem (int item_id, int amount, int check_flag, InventoryItem original = null) : this ()
		{
			this.item_id = item_id;
			this.amount = amount;
			this.check_flag = check_flag;

			this.original = original;

			if (original != null) {
				// The callback captures only a weak reference, so the original's subscription does
				// not by itself keep this copy reachable; once the copy is collected the callback
				// does nothing.
				var weakSelf = new WeakReference (this);
				original.OnAmountChange.Subscribe (i => {
					var self = weakSelf.Target as InventoryItem;
					if (self != null) {
						self.amount = i.After;
					}
				}).AddTo(disposables);
			}
				
			onAmountChange.AddTo (disposables);
		}

		public InventoryItem (int id, int num) : this (id, num, 1, null)
		{
		}

		public InventoryItem (ItemPair pair) : this (pair.item_id, pair.amount, 1, null)
		{
		}

		public InventoryItem (JsonData json) : this ((int)json ["item_id"], (int)json ["amount"], (int)json ["check_flag"], null)
		{
		}

		#region モデル情報
		int _amount;
		public int amount {
			get {
				return _amount;
			}
			set {
				int before = _amount;
				this._amount = value;
				// Assigning the same value raises nothing; going from 5 to 3 raises Before 5,
				// After 3.
				if (before != this._amount) {
					onAmountChange.OnNext (new AmountChangeInfo (this, before, _amount));
				}
			}
		}

		int _item_id;
		public int item_id {
			get {
				return _item_id;
			}
			set {
				this._item_id = value;
			}
		}

		int _check_flag;
		public int check_flag {
			get {
				return _check_flag;
			}
			set {
				this._check_flag = value;
			}
		}

		public IObservable<AmountChangeInfo> OnAmountChange {
			get {
				return onAmountChange.AsObservable ();
			}
		}

		#endregion


		public ItemPair ToItemPair ()
		{
			return new ItemPair (item_id, amount);
		}

		public override string ToString ()
		{
			return string.Format ("[InventoryItem: item_id={0}, amount={1}]", item_id, amount);
		}

		~InventoryItem ()
		{
			disposables.Dispose ();
		}

	}
}
