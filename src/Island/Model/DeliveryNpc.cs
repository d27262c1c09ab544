/*
 * Tracks delivery NPC visits and the choice to accept or reject them. DeliveryNpcs sets each added
 * visitor's Step from its visit_date: a date already past starts in Stay, any later date in
 * Before. Accept and Reject work only in Stay; they move Step to Return, record the choice in
 * IsAccepted and return the matching API request. Import copies reward and request fields from
 * another instance.
 */
using System.Collections.Generic;
using UniRx;
using System;
using System.Linq;
using Debug = UnityEngine.Debug;

namespace Island.Model {
	public class DeliveryNpcs<T> : Iterator<T> where T : DeliveryNpcBase, new() {
		public override void Add(T content) {
			base.Add(content);
			// DateTime.Parse throws on a null or unreadable visit_date, and by then base.Add has
			// already run.
			var visitDate = DateTime.Parse(content.visit_date);
			var currentDate = Timer.NowDateTime();
			if (visitDate < currentDate) {
				content.Step.Value = DeliveryNpcBase.Steps.Stay;
			} else {
				content.Step.Value = DeliveryNpcBase.Steps.Before;
			}
		}
	}

	public abstract class DeliveryNpcBase {
		public string visit_date;
		public int rare_flag;
		public int npc_id;

		/// <summary>
		/// Reactive, so subscribers can follow each change from Before through Return.
		/// </summary>
		public ReactiveProperty<Steps> Step = new ReactiveProperty<Steps>(Steps.Before);

		protected DeliveryNpcBase() {
		}

		public bool IsAccepted {
			get; protected set;
		}

		public enum Steps {
			Before,
			Come,
			Stay,
			Return,
		}

		public Master.Npc Master {
			get {
				return Island.Master.Npc.Get(npc_id);
			}
		}
	}

	public class DeliveryNpc : DeliveryNpcBase {

		public int user_id;
		public int delivery_no;
		public List<ItemPair> request_item;
		public int exp;
		public int coin;
		public int rare_item_id;
		public int rare_item_amount;

		public DeliveryNpc() {
		}

		public IObservable<RequestObject> Reject() {
			// Outside Stay the error comes back as a failing stream rather than being thrown.
			if (Step.Value != Steps.Stay) {
				return Observable.Throw<RequestObject>(new Exception("今はできません"));
			}

			IsAccepted = false;
			Step.Value = Steps.Return;
			return API.DeliveryNpcCancel(delivery_no);
		}

		public IObservable<RequestObject> Accept() {
			if (Step.Value != Steps.Stay) {
				return Observable.Throw<RequestObject>(new Exception("今はできません"));
			}

			IsAccepted = true;
			Step.Value = Steps.Return;
			return API.DeliveryNpcDeliver(delivery_no);
		}

		/// <summary>
		/// Copies rewards and requested items only; ids, visit date and Step stay unchanged, and
		/// the request_item list is shared, not copied.
		/// </summary>
		public void Import(DeliveryNpc model) {
			Debug.Log(model);
			rare_flag = model.rare_flag;
			rare_item_amount = model.rare_item_amount;
			rare_item_id = model.rare_item_id;
			request_item = model.request_item;
			exp = model.exp;
			coin = model.coin;
		}
	}

}
