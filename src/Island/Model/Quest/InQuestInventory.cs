/*
 * Wraps the player's main inventory for a quest while keeping a second inventory that records only
 * what was gained during it. Writes and capacity checks go to the main inventory. Reads
 * (enumeration, amount-change events, subsets and index lookups) come from the quest-only copy.
 * Whenever the main inventory reports a consumption, the same items are removed from the copy,
 * clamped to what the copy holds. Dispose ends that mirroring subscription.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UniRx;

namespace Island.Model.Quest
{
	public class InQuestInventory : IDisposable, IInventory
	{
		private readonly Inventory master;
		private readonly Inventory slave;

		private CompositeDisposable disposables = new CompositeDisposable();

		public InQuestInventory(Inventory master)
		{
			this.master = master;

			slave = new Inventory();
			// The limit is copied once; later changes to the main inventory's limit are not
			// followed.
			slave.MaxAmount = this.master.MaxAmount;

			this.master.OnConsume.Subscribe(items => {
				foreach (var item in items)
				{
					// Clamping keeps the copy from going below what it holds. For example, if the
					// copy holds 2 and the main inventory consumes 5, only 2 are removed from the
					// copy.
					slave.ConsumeItem(new ItemPair(item.item_id, Math.Min(slave.GetItemAmount(item.item_id), item.amount)));
				}
			}).AddTo(disposables);
		}

		IEnumerator<InventoryItem> IEnumerable<InventoryItem>.GetEnumerator()
		{
			return ((IEnumerable<InventoryItem>)slave).GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return ((System.Collections.IEnumerable)slave).GetEnumerator();
		}

		public IObservable<InventoryItem.AmountChangeInfo> OnAmountChange
		{
			get { return slave.OnAmountChange; }
		}

		/// <summary>
		/// Always false, so FanMenuAdapter's inventory constructor refuses an instance of this
		/// type.
		/// </summary>
		public bool IsReadOnly
		{
			get { return false; }
		}

		public bool Add(IEnumerable<ItemPair> item, Vector3? position)
		{
			return Add(item, position, true);
		}

        /// <summary>
        /// Adds to the main inventory without recording the items as gained during the quest.
        /// </summary>
        public bool AddToOnlyMaster(IEnumerable<ItemPair> item, Vector3? position)
        {
            return Add(item, position, false);
        }

        /// <summary>
        /// Only the main inventory's capacity is checked. If it refuses, nothing is added to either
        /// inventory, no chat message is sent, and false is returned. On success, every pair is
        /// announced in the quest chat.
        /// </summary>
        private bool Add(IEnumerable<ItemPair> item, Vector3? position, bool addToSlave)
        {
            if (master.CanAddItem(item))
            {
                master.Add(item, position);
                if (addToSlave)
                {
                    slave.Add(item, position);
                }

                foreach (var i in item)
                {
                    Island.UI.Quest.Chat.SendGetItem(i);
                }

                return true;
            }

            return false;
        }

        public bool CanAddItem(IEnumerable<ItemPair> item)
		{
			return master.CanAddItem(item);
		}

		/// <summary>
		/// Consumes from the main inventory only. The copy is updated solely through the OnConsume
		/// subscription set up in the constructor.
		/// </summary>
		public bool ConsumeItem(IEnumerable<ItemPair> item)
		{
			return master.ConsumeItem(item);
		}
        
		public Inventory GetReadOnlySubset(Func<Master.Item, bool> filter = null, bool includeAmountZero = false)
		{
			return slave.GetReadOnlySubset(filter, includeAmountZero);
		}

        public int IndexOf(InventoryItem item, bool ignoreAmountZero = true)
        {
            return slave.IndexOf(item, ignoreAmountZero);
        }

		public void Dispose()
		{
			disposables.Dispose();
		}
	}
}
