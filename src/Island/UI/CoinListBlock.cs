/*
 * Shows the coin products that can be bought with diamonds. Before each show it fetches the
 * product list, sorts it by amount_paid and fills a pool of row items. The pool only grows, and
 * rows left over are hidden. Instance exposes the live block for tutorial code, which can enable
 * only the row with the lowest diamond price, or enable or disable all rows.
 */
using Island;
using Island.Model;
using LitJson;
using System.Linq;
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;

namespace Island.UI
{
	public class CoinListBlock : AbstractBlock
	{
		protected List<Island.UI.CoinListBlockItem> items = new List<Island.UI.CoinListBlockItem>();

		private UIGrid grid;
		public override string Title
		{
			get
			{
				return "コイン交換";
			}
		}

		public UIScrollView scrollView
		{
			get;
			private set;
		} 

		public static CoinListBlock Instance
		{
			get;
			private set;
		}

		protected override void Awake()
		{
			base.Awake();
			this.grid = base.cachedTransform.Find("Frame/Container/ScrollView/Grid").GetComponent<UIGrid>();
			this.scrollView = base.cachedTransform.Find("Frame/Container/ScrollView").GetComponent<UIScrollView>();
			// Set in Awake and cleared in OnDestroy, so it is null while no block exists.
			CoinListBlock.Instance = this;
		}

		protected override IObservable<Unit> PrepareFromBeforeShow()
		{
			return API.ShopCoin().Do(delegate(RequestObject request)
			{
				JsonData data = request.GetJson();
				Island.Model.ShopCoin[] array = LitJson.JsonMapper.ToObject<Island.Model.ShopCoin[]>(data["product_list"].ToJson()).OrderBy((Island.Model.ShopCoin r) => r.amount_paid).ToArray<Island.Model.ShopCoin>();
				// Grows the pool to match the product count. With 2 rows and 5 products, 3 new
				// rows are made; with 6 rows and 5 products the sixth is hidden below.
				if (this.items.Count < array.Length)
				{
					for (int i = array.Length - this.items.Count, j = 0; j < i; j++)
					{
						GameObject gameObject = Util.Instantiate("Prefabs/NewUI/Billing/CoinListBlockItem");
						gameObject.transform.parent = this.grid.transform;
						gameObject.transform.localScale = Vector3.one;
						gameObject.transform.localRotation = Quaternion.identity;
						this.items.Add(gameObject.gameObject.GetComponent<Island.UI.CoinListBlockItem>());
					}
				}
				for (int k = 0; k < this.items.Count; k++)
				{
					Island.UI.CoinListBlockItem coinListBlockItem = this.items[k];
					if (k < array.Length)
					{
						Island.Model.ShopCoin selectResource = array[k];
						coinListBlockItem.Show();
						// Passes the product's 1-based rank after sorting.
						coinListBlockItem.Set(selectResource, k + 1);
					}
					else
					{
						coinListBlockItem.Hide();
					}
				}
				this.grid.Reposition();
				this.scrollView.ResetPositionOnNextUpdate(2);
			}).Select((RequestObject _) => Unit.Default);
		}

		public UIButton GetLeastPricedButton()
		{
			// Sorts the pool itself by diamond price, so afterwards items is in price order, and
			// the next fill assigns products in that order. Needs at least one row.
			this.items.Sort(new CoinListBlock.CompareCoinListBlock());
			Transform transform = this.items[0].transform;
			this.items.ForEach(delegate(Island.UI.CoinListBlockItem i)
			{
				// All rows are turned off first, so only the cheapest row stays usable.
				Island.Tutorial.Extention.Enable(i.transform, false);
			});
			Island.Tutorial.Extention.Enable(transform, true);
			return transform.Find("Button").GetComponent<UIButton>();
		}

		public void EnableAll(bool isenable)
		{
			foreach (var current in this.items)
			{
				Island.Tutorial.Extention.Enable(current.transform, isenable);
			}
		}

		private void OnDestroy()
		{
			CoinListBlock.Instance = null;
		}

		private class CompareCoinListBlock : IComparer<Island.UI.CoinListBlockItem>
		{
			public int Compare(Island.UI.CoinListBlockItem x, Island.UI.CoinListBlockItem y)
			{
				// Returns -1 whenever x costs no more than y, including equal prices.
				if (x.selectResource.diamond <= y.selectResource.diamond)
				{
					return -1;
				}
				return 1;
			}
		}
	}
}
