/*
 * Models a kiosk delivery visitor that sells a list of items and facilities. It prices an entry
 * from master data and checks that the user can pay. It then sends a one-unit purchase request,
 * and when the response arrives it updates stock, charges the user, stores the goods and may send
 * the visitor away.
 */
namespace Island.Model
{
	using UniRx;
	using LitJson;
	using System.Collections.Generic;
	using System;
	using System.Linq;
	using UnityEngine;

	public class BaitenDeliveryNpc : DeliveryNpcBase
	{
		public int kiosk_no;
		public string return_date;
		public List<ResourcePair> sell_item;

		/// <summary>売り切れならtrue</summary>
		public bool IsSoldOut { get; private set; }

		/// <summary>指定リソースの値段を問い合わせる</summary>
		public int GetPrice(ResourcePair resource)
		{
			// Item prices come from the item master, and facility prices from the facility master
			// at level 1; any other resource type throws.
			switch (resource.resource_type)
			{
				case ResourceType.Item:
					return Island.Master.Item.Get(resource.resource_id).kiosk_price;
				case ResourceType.Facility:
					return Island.Master.Facility.Get(resource.resource_id, 1).kiosk_price;
				default:
					throw new Exception("不正なアイテムです");
			}
		}

		public IObservable<RequestObject> Buy(int resource_id, Vector3 position)
		{
			// When several entries share the id, the one with the largest stock is chosen, so a
			// zero-stock duplicate cannot block the purchase.
			var resource = this.sell_item.Where(s => s.resource_id == resource_id).OrderByDescending(s => s.amount).FirstOrDefault();
			if (resource != null && 0 < resource.amount)
			{
				var price = this.GetPrice(resource);

				if (!Singleton<User>.Instance.CanConsumeCoinWithDiamond(price))
				{
					return Observable.Throw<RequestObject>(new Exception("コインが足りません"));
				}

				// Quantity is always 1, and the resource type goes to the server as its int value.
				return API.BaitenDeliveryNpcBuy(this.kiosk_no, resource_id, 1, (int)resource.resource_type)
					.Do(r => {
						var json = r.GetJson();
						var soldout_flag = (int)json["soldout_flag"];
						// The server flag overrides local counting: stock 3 with flag 0 becomes 2,
						// and with flag 1 becomes 0. These side effects run only as the response
						// passes through Do, so nothing changes until the observable is
						// subscribed.
						resource.amount = Mathf.Max(0, soldout_flag == 1 ? 0 : resource.amount - 1);

						// ユーザーのcoin or diaの減算
						if (Singleton<User>.Instance.ConsumeCoinWithDiamond(price))
							SoundManager.Instance.PlaySE("Sounds/Common/SE/92", 0f, false, false, false);

						// Facilities go to the store map, and everything else goes to the
						// warehouse at the given position.
						if (resource.resource_type == ResourceType.Facility)
						{
							var content = new Content(resource.resource_id);
							GlobalObject.Instance.UserStoreMapModel.Add(content);
						}
						else
						{
							GlobalObject.Instance.UserWarehouse.Add(new ItemPair(resource.resource_id, 1), position);
						}

						// Step.Valueの変更タイミングを遅延させる
						this.IsAccepted = true;
						this.IsSoldOut = soldout_flag == 1;
						if (this.IsSoldOut) this.Step.Value = Steps.Return;
					});
			}
			else
			{
				return Observable.Throw<RequestObject>(new Exception("該当のアイテムは存在しません"));
			}
		}
	}
}
