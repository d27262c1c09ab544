/*
 * Keeps item stacks as a list of InventoryItem entries and checks adds and consumption against
 * each item's hold_max from the Item master and an optional overall cap. Amount changes, adds and
 * consumes are pushed through Rx subjects. GetReadOnlySubset relies on those subjects: a subset
 * copies the matching entries of its source, then replays the source's OnAdd and OnConsume by
 * lifting its own read-only flag around each call. The use helpers check stock locally, call the
 * server and deduct the item unless tension_max is set. Dispose ends the subscriptions collected
 * in disposables.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using LitJson;
using UnityEngine;
using UniRx;
using Island.Master;
using Island.Model;
using Island.Quest;
using Island.UI;
using System.Linq;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace Island
{
	public class Inventory : IDisposable, IEnumerable, IInventory, IEnumerable<InventoryItem>
	{
		/// <summary>
		/// Source inventory when this instance is a subset, and null otherwise. Add uses it to link
		/// a new entry to the source's entry.
		/// </summary>
		protected readonly Inventory original;
		/// <summary>
		/// Item predicate for a subset. Add and ConsumeItem ignore items that fail it, and null
		/// means no filtering.
		/// </summary>
		Func<Item, bool> filter;
		
		/// <summary>
		/// Cap on the total of all amounts; -1 means unlimited, as CanAddItem and CanAddItemAmount
		/// check.
		/// </summary>
		protected int maxAmount = -1;
		/// <summary>
		/// Default order is ascending item_id, so ids 7, 3, 5 sort to 3, 5, 7. Sort replaces it,
		/// and Add re-sorts with it after each new entry.
		/// </summary>
		protected Comparison<InventoryItem> comparator = (a, b) => a.item_id == b.item_id ? 0 : a.item_id < b.item_id ? -1 : 1;
		protected readonly List<InventoryItem> items = new List<InventoryItem>();
		/// <summary>
		/// Re-publishes each wired entry's own changes. It also carries a change from 0 when Add or
		/// the subset constructor creates an entry.
		/// </summary>
		protected readonly Subject<InventoryItem.AmountChangeInfo> amountChangeSubject		= new Subject<InventoryItem.AmountChangeInfo>();
		protected readonly Subject<Tuple<ItemPair, Vector3?>> addSubject					= new Subject<Tuple<ItemPair, Vector3?>>();
		protected readonly Subject<IEnumerable<ItemPair>> consumeSubject					= new Subject<IEnumerable<ItemPair>>();
		/// <summary>
		/// Holds the subscriptions to entry and source streams so that Dispose or the finalizer can
		/// end them.
		/// </summary>
		protected readonly CompositeDisposable disposables									= new CompositeDisposable();

		public Inventory()
		{
		}

		/// <summary>
		/// Builds a subset view: it copies the matching entries of the source, links each copy to
		/// its source entry, then follows the source's add and consume streams.
		/// </summary>
		protected Inventory(Inventory original, Func<Item, bool> filter, bool includeAmountZero) : this()
		{
			this.original = original;
			this.filter = filter;

			// Takes the source cap so that replayed adds are checked against the same limit.
			maxAmount = this.original.MaxAmount;


			IEnumerable<InventoryItem> list = includeAmountZero ? original : original.Where(i => 0 < i.amount);

			if(filter != null) {
				list = list.Where(i => filter(Item.Get(i.item_id)));
			}

			foreach(var item in list) {
				var _item = new InventoryItem(item.item_id, item.amount, item.check_flag, item);
				_item.OnAmountChange.Subscribe(amountChangeSubject.OnNext).AddTo(disposables);
				// Announces the copied amount as a change from 0 so that listeners see the
				// starting stock.
				amountChangeSubject.OnNext(new InventoryItem.AmountChangeInfo(_item, 0, _item.amount));
				items.Add(_item);
			}

			// From here on, only the replay handlers below change the subset, each by clearing the
			// flag around one call.
			IsReadOnly = true;

			// The source holds this view only weakly, so the view and its mirrors can be collected.
			var weakSelf = new WeakReference(this);
			original.OnAdd.Subscribe(tuple => {
				var self = weakSelf.Target as Inventory;
				if (self == null) return;
				// The source cap may have been raised since this view was built. Taking the larger
				// value keeps a stale cap from refusing the replayed add.
				self.maxAmount = Mathf.Max(self.maxAmount, original.MaxAmount);
				self.IsReadOnly = false;
				// Add still applies the filter, so items outside the subset are ignored.
				self.Add(tuple.Item1, tuple.Item2);
				self.IsReadOnly = true;
			}).AddTo(disposables);

			original.OnConsume.Subscribe(items => {
				var self = weakSelf.Target as Inventory;
				if (self == null) return;
				self.IsReadOnly = false;
				// ConsumeItem drops pairs outside the filter before it checks stock.
				self.ConsumeItem(items);
				self.IsReadOnly = true;
			}).AddTo(disposables);

		}

		IEnumerator<InventoryItem> IEnumerable<InventoryItem>.GetEnumerator() { return this.items.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return this.items.GetEnumerator(); }

		/// <summary>
		/// Replaces the entries with one InventoryItem per JSON array element, each wired into
		/// OnAmountChange. No change event is raised from 0 and the list is not re-sorted.
		/// </summary>
		public void Import(JsonData item_list)
		{
			items.Clear();
			for(int i = 0, imax = item_list.Count; i < imax; i++) {
				var info = new InventoryItem(item_list[i]);
				info.OnAmountChange.Subscribe(amountChangeSubject.OnNext).AddTo(disposables);
				items.Add(info);
			}
		}

		public IObservable<Tuple<ItemPair, Vector3?>> OnAdd { get { return addSubject.AsObservable(); } }
		public IObservable<IEnumerable<ItemPair>> OnConsume { get { return consumeSubject.AsObservable(); } }
		public IObservable<InventoryItem.AmountChangeInfo> OnAmountChange { get { return amountChangeSubject.AsObservable(); } }
		/// <summary>
		/// Setting a value below the current cap throws. For example, from 10, setting 20 works and
		/// setting 5 throws.
		/// </summary>
		public virtual int MaxAmount {
			get { return maxAmount; }
			set {
				if(value < maxAmount)
					throw new InvalidOperationException("現在のMaxAmountより少ない数を指定することはできません");

				maxAmount = Mathf.Max(-1, value);
			}
		}
		public bool IsReadOnly { get; private set; }

		/// <summary>
		/// The finalizer also disposes, so a subset dropped without Dispose still ends its
		/// subscriptions once it is collected.
		/// </summary>
		~Inventory()
		{
			Dispose();
		}

		public void Dispose()
		{
			disposables.Dispose();
		}

		/// <summary>
		/// Returns false with no change if the inventory is read-only, the item fails the filter,
		/// the amount is negative or a limit would be passed. A new item id creates an entry and
		/// re-sorts the list; an existing id has its amount raised. OnAdd fires only on success,
		/// and that is what subsets replay.
		/// </summary>
		public bool Add(ItemPair pair, Vector3? position = null)
		{
			if(IsReadOnly) {
				Debug.LogError("このサブセットは読み取り専用です");
				return false;
			}

			if(this.filter != null && !this.filter(Item.Get(pair.item_id)))
				return false;

			if(pair.amount < 0)
				return false;

			if(!CanAddItem(pair))
				return false;
			
			// SingleOrDefault expects at most one entry per item id.
			InventoryItem targetItem = items.Where(i => i.item_id == pair.item_id).SingleOrDefault();
			if(targetItem == null) {
				if(original != null) {
					targetItem = new InventoryItem(pair.item_id, pair.amount, 0, original.SingleOrDefault(i => i.item_id == pair.item_id));
				} else {
					targetItem = new InventoryItem(pair);
				}
				items.Add(targetItem);
				items.Sort(comparator);
				targetItem.OnAmountChange.Subscribe(amountChangeSubject.OnNext).AddTo(disposables);
				amountChangeSubject.OnNext(new InventoryItem.AmountChangeInfo(targetItem, 0, targetItem.amount));
			}else
				targetItem.amount += pair.amount;

			addSubject.OnNext(new Tuple<ItemPair, Vector3?>(pair, position));
			
			return true;
		}

		/// <summary>
		/// The whole batch is checked first, so a batch over any limit adds nothing. After that,
		/// each normalized pair goes through the single-pair Add and fires OnAdd.
		/// </summary>
		public bool Add(IEnumerable<ItemPair> pairs, Vector3? position = null)
		{
			if(!CanAddItem(pairs))
				return false;

			foreach(var pair in pairs.GetNormalizedPairs()) {
				Add(pair, position);
			}
			return true;
		}

		public bool CanConsumeItem(ItemPair pair)
		{
			return CanConsumeItem(new ItemPair[] { pair });
		}

		public bool CanConsumeItem(IEnumerable<ItemPair> consumeItems)
		{
			// True only if every normalized pair is covered by current stock. For example, asking
			// for 5 of an item held 3 times fails, and an empty list passes.
			return consumeItems.GetNormalizedPairs().Aggregate(true, (result, item) => {
				return result && !(item.amount > GetItemAmount(item.item_id));
			});
		}

		public bool ConsumeItem(ItemPair pair)
		{
			return ConsumeItem(new ItemPair[] { pair });
		}

		/// <summary>
		/// Deduction is all or nothing. Pairs outside the filter are dropped, and the rest must all
		/// be in stock. Then each pair is subtracted and OnConsume fires with the normalized pairs.
		/// </summary>
		public bool ConsumeItem(IEnumerable<ItemPair> consumeItems)
		{
			if(IsReadOnly) {
				Debug.LogError("このサブセットは読み取り専用です");
				return false;
			}

			if(filter != null)
				consumeItems = consumeItems.Where(pair => filter(Item.Get(pair.item_id)));

			if(CanConsumeItem(consumeItems)) {
				consumeItems = consumeItems.GetNormalizedPairs();
				foreach(var pair in consumeItems) {
					var info = items.Where(i => i.item_id == pair.item_id).SingleOrDefault();
					// A pair with no entry for its item can pass the stock check only with an
					// amount of 0 or less, so it is skipped here.
					if(info != null)
						info.amount -= pair.amount;
				}
				consumeSubject.OnNext(consumeItems);
				return true;
			}
			return false;
		}

		//在庫が足りなかったらダイヤを消費する
		public bool ConsumeItemWithDiamond(IEnumerable<ItemPair> consumeItems, int rate = 1)
		{
			// Plain consumption is tried first; diamonds are spent only when stock is short.
			if(ConsumeItem(consumeItems)) {
				return true;
			}

			var lackItems = GetLackItems(consumeItems);
			var needDiamond = NeedDiamondToConsume(consumeItems, rate);
			
			// The shortfall must fit the limits before any diamonds are spent. The missing items
			// are then added and the full consumption is retried.
			if(CanAddItem(lackItems) && User.Instance.ConsumeDiamond(needDiamond)) {
				Add(lackItems);
				return ConsumeItem(consumeItems);
			}
			return false;
		}

		public int NeedDiamondToConsume(IEnumerable<ItemPair> items, int factor=1)
		{
			// Price is shortfall × diamond_cnt × factor. For example, being short 2 of an item
			// with diamond_cnt 3 and factor 1 costs 6.
			return GetLackItems(items).Select(item => item.amount * Item.Get(item.item_id).diamond_cnt * factor).ExSum();
		}

		public IEnumerable<ItemPair> GetLackItems(IEnumerable<ItemPair> items)
		{
			return items.GetNormalizedPairs().Select(item => {
				// Shortfall per item, floored at 0: needing 5 and holding 3 gives 2. Pairs with
				// nothing lacking are dropped.
				return new ItemPair(item.item_id, Mathf.Max(item.amount - this.GetItemAmount(item.item_id), 0));
			}).Where(item => 0 < item.amount);
		}

		public int GetItemAmount(int itemId)
		{
			return items.Where(i => i.item_id == itemId).Select(i => i.amount).Sum();
		}
		
		public int GetItemAmountAll()
		{
			return items.Select(i => i.amount).Sum();
		}

		public bool CanAddItem(ItemPair pair)
		{
			// After the add, the item must stay within hold_max and, unless the cap is -1, the
			// total must stay within the cap. For example, hold_max 99 with 95 held allows 4 more.
			return GetItemAmount(pair.item_id) + pair.amount <= Item.Get(pair.item_id).hold_max
				&& (maxAmount == -1 || GetItemAmountAll() + pair.amount <= maxAmount)
				;
		}

		public bool CanAddItem(IEnumerable<ItemPair> pairs)
		{
			// Running total of the batch. It is compared with the cap once every pair has passed
			// its own hold_max.
			int i = 0;

			foreach(var pair in pairs.GetNormalizedPairs()) {
				if(GetItemAmount(pair.item_id) + pair.amount <= Item.Get(pair.item_id).hold_max) {
					i += pair.amount;
				} else
					return false;
			}
			return maxAmount == -1 || GetItemAmountAll() + i <= maxAmount;
		}

		public int CanAddItemAmount(int item_id)
		{
			// Room left is hold_max minus the amount held, further limited by free space under the
			// cap. It can be negative when held amounts already exceed a limit.
			int max = Item.Get(item_id).hold_max - GetItemAmount(item_id);

			if(maxAmount == -1)
				return max;
			else
				return Mathf.Min(max, maxAmount - GetItemAmountAll());
		}

		/// <summary>
		/// Gives each item the amount that fits, no more than requested. Under a cap, each grant
		/// uses up shared space. For example, cap 10 with 6 held grants 3 and then 1 for two
		/// requests of 3.
		/// </summary>
		public Dictionary<int,int> CanAddItemAmount(ItemPair[] pairs)
		{
			var dic = new Dictionary<int,int>();
		
			int ItemAmountAll = GetItemAmountAll();
			
			foreach(var pair in pairs.GetNormalizedPairs()) {
				var amount = Mathf.Min(Item.Get(pair.item_id).hold_max - GetItemAmount(pair.item_id), pair.amount);
				
				if(maxAmount == -1) {
					dic.Add(pair.item_id, amount);
				}else{
					int num = maxAmount - ItemAmountAll;
					
					dic.Add(pair.item_id, Mathf.Min(amount, num));
					ItemAmountAll += dic[pair.item_id];
				}
			}
			Debug.Log(dic.Count);
			return dic;
		}

		public int CanCombineRecipeCount(Island.Master.Recipe recipe)
		{
			// Counts full crafts as the smallest held/required ratio over the inputs, rounded
			// down. For example, 7 held of one input needing 2 and 10 held of one needing 5 gives
			// min(3, 2) = 2.
			return recipe.in_item_pairs.Select(material =>
			                                   Mathf.FloorToInt(GetItemAmount(material.item_id) / (float) material.amount)
			                                   ).Min();
		}

		public ItemPair[] GetIntegratedItemList(bool includeAmountZero=false)
		{
			// The result is sorted by item_id whatever the current comparator is.
			var list = includeAmountZero ? this.items : items.Where(r=>r.amount>0);
			return list.Select(ii => new ItemPair(ii.item_id, ii.amount)).OrderBy(p=>p.item_id).ToArray();
		}

		//増えたアイテムがあるか否か
		public bool IsNewItems(int item_id)
		{
			// check_flag 0 marks an item not yet seen; CheckItem sets it to 1.
			return items.Where(r=>r.item_id == item_id && r.check_flag == 0).Count() != 0;
		}

		//新しいアイテムをチェックした
		public void CheckItem(int item_id)
		{
			items.Where(r=>r.item_id == item_id && r.check_flag == 0).Do(ii=>{
				ii.check_flag=1;
			});
		}

		public IEnumerable<ItemPair> GetRawIntegratedItemList(bool includeAmountZero=false)
		{
			// Unlike GetIntegratedItemList, this keeps the current list order and is evaluated
			// lazily.
			var list = includeAmountZero ? this.items : items.Where(r=>r.amount>0);
			return list.Select(ii => new ItemPair(ii.item_id, ii.amount));
		}

		public Inventory GetReadOnlySubset(Func<Item, bool> filter, bool includeAmountZero = false)
		{
			var subset = new Inventory(this, filter, includeAmountZero);
			// The subset uses the source's comparator, so both lists have the same order.
			subset.Sort(comparator);
			return subset;
		}

		public List<int> GetAvailableIdsByTypes(int sex, params AvatarType[] types)
		{
			// Avatar ids held with an amount above 0 that match a requested type and the given
			// sex. Avatars with sex 3 match any sex.
			return items.Where(item => 0 < item.amount)
				.Select(item => Item.Get(item.item_id).Avatar)
				.Where(avatar => avatar != null)
				.Where(avatar => avatar.sex == sex || avatar.sex == 3)
				.Where(avatar => types.Contains(avatar.avatar_type))
				.Select(avatar => avatar.Item.item_id)
				.ToList();
		}
		
		public void Sort(Comparison<InventoryItem> comparator)
		{
			// Stored so that later Add calls keep this order.
			this.comparator = comparator;
			items.Sort(comparator);
		}

		public int IndexOf(InventoryItem item, bool ignoreAmoutZero = true)
		{
			// By default, entries with amount 0 are left out of the count.
			return (ignoreAmoutZero ? items.Where(i => i.amount != 0).ToList() : items).IndexOf(item);
		}

		public bool Trash(ItemPair pair)
		{
			ItemPair[] pairs = new ItemPair[] { pair };
			if(ConsumeItem(pairs)) {
				return true;
			} else {
				return false;
			}
		}


		/// <summary>
		/// Checks stock, then calls the server. On a response it imports tension and stamina data
		/// when present and deducts the pair unless tension_max is set. When stock is short,
		/// nothing is sent and the returned stream errors.
		/// </summary>
		public virtual IObservable<RequestObject> UseItem(ItemPair pair, bool tension_max = false)
		{
			if(CanConsumeItem(pair)) {
				return API.UseItem(pair.item_id, pair.amount).Do(r => {
					if( r.GetJson()["tension_data"] != null ) {
						var tension_data = new Island.Model.TensionData(r.GetJson()["tension_data"]);
						Model.User.Instance.ImportTensionData(tension_data);
					}
					if( r.GetJson()["stamina_data"] != null ) {
						var stamina_data = new Island.Model.StaminaData(r.GetJson()["stamina_data"]);
						Model.User.Instance.ImportStaminaData(stamina_data);
					}
					if(!tension_max) {
						ConsumeItem(pair);
					}
				});
			} else {
				return Observable.Throw<RequestObject>(new Exception("アイテムがありません"));
			}
		}

		public virtual IObservable<float> UseItemForMyself(ItemPair item, bool tension_max)
		{
			return UseItemForMyself(item, tension_max, 0/*在庫*/);
		}

		/// <summary>
		/// Returns a stream that starts at 0.5 and completes when the request ends, whether it
		/// succeeded or failed; timeouts are retried. The response's stamina_add is compared with
		/// the item's stamina to choose the message, then added to the user, and tension data is
		/// imported. Returns 0 at once when stock is short.
		/// </summary>
		protected IObservable<float> UseItemForMyself(ItemPair item, bool tension_max, int storage_type/*0:在庫 1:倉庫*/)
		{
			if(CanConsumeItem(item)) {
				var subject = new BehaviorSubject<float>(0.5f);
				QuestAPI.UseItemForMyself(item.item_id, item.amount, tension_max, storage_type)
					.OnErrorRetry<ReceiveRaiseEventParam, TimeoutException>(e => { })
					.Finally(() => {
						subject.OnCompleted();
					})
					.Subscribe(r => {
						int stamina_add = (int)r.GetHash()["stamina_add"];
					
						if(Item.Get(item.item_id).stamina == stamina_add) {
							MessageNotice.Instance.Show("おいしかったのでいっぱい回復！");
						} else {
							MessageNotice.Instance.Show("おいしくなかった…ちょっとだけ回復");
						}
						Model.User.Instance.AddStamina(stamina_add);
					
						if(!tension_max) {
							ConsumeItem(item);
						}
					
						Model.User.Instance.ImportTensionData(new Model.TensionData((Hashtable)r.GetHash()["tension_data"]));
					}, e => {
						Debug.LogError(e);
					});
				
				return subject.AsObservable();
			} else {
				return Observable.Return(0f);
			}
		}

		public virtual bool UseItemForFriend(ItemPair item, int to_actor_id, bool tension_max)
		{
			return UseItemForFriend(item, to_actor_id, tension_max, 0/*在庫*/);
		}

		/// <summary>
		/// Deducts right after sending, not on a reply, unless tension_max is set. The return value
		/// only reflects the local stock check.
		/// </summary>
		protected bool UseItemForFriend(ItemPair item, int to_actor_id, bool tension_max, int storage_type/*0:在庫 1:倉庫*/)
		{
			if(CanConsumeItem(item)) {
				QuestAPI.UseItemForFriend(item.item_id, item.amount, to_actor_id, tension_max, storage_type);
				
				if(!tension_max){
					ConsumeItem(item);
				}
				return true;
			}else{
				return false;
			}
		}

		public int GetGatherItemAmount(GatherType type)
		{
			// Total held across items of the given gather_type, counting only amounts above 0.
			return items.Where(item => 0 < item.amount)
				.Where(item => Item.Get(item.item_id).gather_type == type)
				.Select(item => item.amount)
				.Sum();
		}
		

	}
}
