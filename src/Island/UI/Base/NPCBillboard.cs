/*
 * Drives a billboard above a delivery NPC that follows its Character every frame. It keeps popping
 * up an icon: the requested item's sprite for a DeliveryNpc, or a coin quad for a
 * BaitenDeliveryNpc. implInit parents the icon under ItemParent and starts a repeating cycle that
 * shows the container with a pulsing scale tween, then hides it again. When the model's Step
 * becomes Return, the billboard destroys itself. OnDestroy releases the subscriptions and the
 * tween.
 */
using System;
using DG.Tweening;
using Island.Model;
using UniRx;
using UnityEngine;

namespace Island.UI.Base
{
	public class NPCBillboard : BillboardUI
	{
		protected CompositeDisposable disposables = new CompositeDisposable();

		protected Character target;
		protected DeliveryNpcBase model;
		protected GameObject container;
		protected Transform itemParent;
		protected Sequence seq;

		protected override void Awake()
		{
			base.Awake();

			container = myTransform.Find("Container").gameObject;
			itemParent = myTransform.Find("Container/ItemParent");
			
			// The billboard starts hidden until the first show timer fires.
			Hide();
		}

		protected override void Update()
		{
			base.Update();

			// 対象キャラクターを追尾
			if (target != null)
			{
				myTransform.position = target.Position;
			}
		}
		
		/// <summary>
		/// 初期化する
		/// 配達NPC指定でコインNPC表示にも対応している
		/// </summary>
		/// <param name="model"></param>
		/// <param name="target"></param>
		/// <typeparam name="T"></typeparam>
		public void Init<T>(T model, Character target) where T : DeliveryNpcBase
		{
			this.target = target;
			this.model  = model;

			// Any other DeliveryNpcBase subtype gets no icon and starts no timers.
			if (model is DeliveryNpc)
			{
				// Only the first requested item's sprite is shown.
				var quad = Util.GetItemSpriteQuad((model as DeliveryNpc).request_item[0].item_id);
				implInit(quad);
			}
			else if (model is BaitenDeliveryNpc)
			{
				// コインNPC
				var quad     = Util.Instantiate("Prefabs/Base/CoinQuad");
				var renderer = quad.GetComponent<MeshRenderer>();
				renderer.castShadows    = false;
				renderer.receiveShadows = false;
				renderer.sortingLayerName   = "Foreground";
				
				implInit(quad);
			}
		}

		protected void implInit(GameObject quad)
		{
			var tr = quad.transform;
			tr.parent        = itemParent;
			tr.localPosition = Vector3.zero;
			tr.localRotation = Quaternion.identity;

			// Timer(5) followed by Timer(3) makes one 8-second cycle: shown at 5 s, hidden at 8 s.
			// Repeat then resubscribes, so the next show comes 5 s after each hide.
			Observable.Timer(TimeSpan.FromSeconds(5))
				.SelectMany(_ =>
				{
					Show();
					
					return Observable.Timer(TimeSpan.FromSeconds(3));
				})
				.Repeat()
				.Subscribe(_ =>
				{
					Hide();
				})
				.AddTo(disposables);

			// ステップが返却状態になったら消す
			model.Step
				.Where(step => step == DeliveryNpcBase.Steps.Return)
				.Subscribe(_ => { Destroy(gameObject); })
				.AddTo(disposables);
		}

		protected void Show()
		{
			container.SetActive(true);

			// Each Show replaces the previous endless pulse tween: three
			// squash-and-return beats of 1 s each, then 5 s of rest.
			seq?.Kill();
			seq = DOTween.Sequence()
				.Append(myTransform.DOScale(new Vector3(1.4f, 1.2f, 1f), 0.5f))
				.Append(myTransform.DOScale(Vector3.one, 0.5f))
				.Append(myTransform.DOScale(new Vector3(1.4f, 1.2f, 1f), 0.5f))
				.Append(myTransform.DOScale(Vector3.one, 0.5f))
				.Append(myTransform.DOScale(new Vector3(1.4f, 1.2f, 1f), 0.5f))
				.Append(myTransform.DOScale(Vector3.one, 0.5f))
				.AppendInterval(5)
				.SetLoops(-1);
		}

		protected void Hide()
		{
			container.SetActive(false);
		}

		protected void OnDestroy()
		{
			disposables.Dispose();
			// Kill stops the looping sequence, which SetLoops(-1) would otherwise never end.
			seq?.Kill();
		}
	}
}
