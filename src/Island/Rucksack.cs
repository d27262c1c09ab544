using System;
using UniRx;
using Island.Model;

namespace Island
{
	/// <summary>
	/// The bag taken on quests: an inventory with an overall cap that diamonds can raise.
	/// </summary>
	public class Rucksack : Inventory
	{
		/// <summary>
		/// Slots one expansion adds and diamonds it costs.
		/// </summary>
		public const int ExpandAmount = 5;
		public const int ExpandDiamond = 10;

		readonly Subject<int> maxAmountChanges = new Subject<int>();

		public Rucksack(int maxAmount)
		{
			this.maxAmount = maxAmount;
		}

		public override int MaxAmount
		{
			get { return base.MaxAmount; }
			set
			{
				base.MaxAmount = value;
				maxAmountChanges.OnNext(value);
			}
		}

		public IObservable<int> MaxAmountChanges { get { return maxAmountChanges.AsObservable(); } }

		public int NextAmount { get { return MaxAmount + ExpandAmount; } }

		public int GetNeedDiamondToExpand()
		{
			return ExpandDiamond;
		}

		public bool CanExpand(out Reason.CanNotExpandRucksack reason)
		{
			reason = User.Instance.CanConsumeDiamond(GetNeedDiamondToExpand())
				? Reason.CanNotExpandRucksack.None
				: Reason.CanNotExpandRucksack.ShortDiamond;
			return reason == Reason.CanNotExpandRucksack.None;
		}

		/// <summary>
		/// Asks the server to expand; on its answer the cap becomes the answer's item_cnt_max_quest
		/// (NextAmount when it has none). Diamonds are left to the caller.
		/// </summary>
		public IObservable<RequestObject> Expand()
		{
			return API.ExpandQuest().Do(r => {
				var json = r.GetJson();
				MaxAmount = Util.JsonDataContainsKey(json, "item_cnt_max_quest") ? (int)json["item_cnt_max_quest"] : NextAmount;
			});
		}

		/// <summary>
		/// Empties the bag; every entry reports its drop to 0 before it goes.
		/// </summary>
		public void Clear()
		{
			foreach (var item in items) item.amount = 0;
			items.Clear();
		}
	}
}
