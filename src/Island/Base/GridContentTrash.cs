/*
 * Handles a trash pile on the island grid. Start looks up the pile's Trash record by object id,
 * then loops, removing cleaning bubbles one at a time. RemoveTrashEvent adds a bubble for each
 * touch that moves more than 10 units. The eighth bubble starts a shrink animation, which ends in
 * a server removal that grants rewards and takes the pile off the grid. ManagedUpdate raises the
 * level as level-up times pass. For the player's own level-4 trash seen in a friend base, it flags
 * items as collectable, and Select then collects them. DumpStart, DumpEnd and DumpCancel handle
 * placing new trash.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Collections;
using UniRx;
using static Island.Model.Content;
using Island.Model.Quest;
using Island.UI.Quest;
using LitJson;
using DG.Tweening;

namespace Island.Base
{
	public class GridContentTrash : GridContent
	{
		#region 定数
		/// <summary>
		/// Number of bubbles needed to clear the pile; it also sizes bubbleEffects.
		/// </summary>
		const int NeedEventCountToRemove = 8;
		#endregion

		protected GameObject[] bubbleEffects = new GameObject[NeedEventCountToRemove];
		protected ItemPair tempTrashItem; // 捨てるまでの一時保管
		/// <summary>
		/// Null when no record matches this object; Name then falls back to the master name, and
		/// ManagedUpdate and Select return early.
		/// </summary>
		protected Island.Model.Trash trash;
		protected bool canGetItem;
		protected bool isRemoving;
		protected bool isRemoved;
		/// <summary>
		/// Count of live bubbles, and also the slot index of the next bubble. It stays between 0
		/// and NeedEventCountToRemove.
		/// </summary>
		private int eventCount;
		protected GameObject billboard;
		protected Island.UI.FriendDetailBlock detailBlock;
		protected BaseCamera baseCamera;
		/// <summary>
		/// Position of the last touch that spawned a bubble. Touches must move more than 10 units
		/// from it to count again.
		/// </summary>
		protected Vector2 beforeTocuhPosition;
		private Camera mainCamera;

		public override string Name
		{
			get
			{
				// Without a record, the master name is shown. The player's own trash uses a
				// gendered first-person pronoun, and anyone else's uses from_user_name.
				if (trash == null)
				{
					return this.Model.Master.name;
				}
				
				if (trash.from_user_id == Singleton<Island.Model.User>.Instance.user_info.user_id)
				{
					return string.Format("{0}のゴミ",
										 Singleton<Island.Model.User>.Instance.user_info.looks.sex == Island.Model.Gender.Male ? "僕" : "私");
				}
				return string.Format("{0}のゴミ", trash.from_user_name);
			}
		}

		// Use this for initialization
		protected override void Awake()
		{
			base.Awake();
			detailBlock = GameObject.Find("UI Root/Camera").transform.FindChild("FriendDetailBlock").GetComponent<Island.UI.FriendDetailBlock>();
			baseCamera = FindObjectOfType<BaseCamera>();
		}

		protected IEnumerator Start()
		{
			if (IsBase)
			{
				// SingleOrDefault yields null when nothing matches and throws if more than one
				// record shares this object id.
				trash = GlobalObject.Instance.UserTrash
					.Where(t => { return t.user_obj_id == model.id;})
					.SingleOrDefault();
			}
			else
			{
				trash = GlobalObject.Instance.FriendTrash
					.Where(t => { return t.user_obj_id == model.id;})
					.SingleOrDefault();
			}

			// Bubbles decay while any exist and the pile is not yet removed. A recent touch
			// (isRemoving) pauses decay for 3 s; otherwise the newest bubble is destroyed every 1
			// s. Example: three quick touches give eventCount 3, then after the pause, slots 2, 1
			// and 0 clear one per second unless touching resumes.
			while (true)
			{
				// リモコン削除用EFFECT
				if (!isRemoved && 1 <= eventCount)
				{
					if (this.isRemoving)
					{
						// 消えるアニメーション中にEventが起こったら何もしない
						yield return new WaitForSeconds(3.0f);
						this.isRemoving = false;
						yield return null;
					}
					else
					{
						GameObject go = this.bubbleEffects[eventCount - 1];
						bubbleEffects[eventCount - 1] = null;
						Destroy(go);
						eventCount--;
						yield return new WaitForSeconds(1.0f);
					}
				}
				yield return null;
			}
		}
		
		// Update is called once per frame
		public override void ManagedUpdate()
		{
			base.ManagedUpdate();
			if (trash == null)
			{
				// タッチして、ステータスを見たりなどが出来ない。。
				return;
			}

			if (model.State != FacilityState.Default)
			{
				return;
			}

			// The level checks run in sequence within one call. A pile at level 1 whose times for
			// levels 2 and 3 have both passed reaches level 3 in one frame, with two model
			// reloads.
			var nowTime = Timer.NowDateTime();
			
			// ゴミが自然にレベルアップするための処理
			if (model.obj_lv == 1)
			{
				var date = trash.LvUpDate2;
				if (date != null && date < nowTime)
				{
					LvupTrash();
				}
			}
			
			if (model.obj_lv == 2)
			{
				var date = trash.LvUpDate3;
				if (date != null && date < nowTime)
				{
					LvupTrash();
				}
			}
			
			if (model.obj_lv == 3)
			{
				var date = trash.LvUpDate4;
				if (date != null && date < nowTime)
				{
					LvupTrash();
				}
			}

			// アイテム受け取りの処理
			if (!IsBase) // フレンドベースの場所で自分が取れるようにする
				if (trash.from_user_id == Singleton<Island.Model.User>.Instance.user_info.user_id)
					if (model.obj_lv == 4)
						if (trash.ItemCollectableDate < nowTime && !canGetItem)
						{
							// Reached only in a friend base, for trash the current user placed, at
							// level 4, once ItemCollectableDate has passed and canGetItem is still
							// false. The billboard is created on first use and then reactivated.
							if (billboard == null)
							{
								billboard = Island.Util.Instantiate("Prefabs/UI/GomiMotion");
								billboard.transform.position = myTransform.position;
							}
							
							billboard.SetActive(true);
							canGetItem = true;
						}
		}
		
		/// <summary>
		/// ゴミのレベルアップ
		/// </summary>
		private void LvupTrash()
		{
			// Raises the level in place and reloads the model for the new level.
			model.obj_lv++;
			Load3DModel();
		}
		
		public override void Select()
		{
			// Without a record, even base.Select is skipped.
			if (trash == null)
			{
				return;
			}
			
			if (model.State == FacilityState.Default)
			{
				// 右上のポップ
				// 他人のである場合は友達の家に遊びに行くボタンを表示する
				if (canGetItem) // アイテムをもらえるのであれば、アイテム受け取り表示
				{
					// Collection happens before the menu check, so touching the player's own
					// flagged trash collects at once.
					GetItemFromMyTrash();
				}
				// Only other users' trash gets the menu entry that opens FriendDetailBlock for the
				// trash's owner.
				if (trash.from_user_id != Singleton<Island.Model.User>.Instance.user_info.user_id)
				{
					var enter = new FanMenuAdapter(
						new FanMenuEntity.SingleContent(1, "遊びに行く"),
						entity => {
							detailBlock.Init(trash.from_user_id);
							Island.UI.Fragments.Push(detailBlock, true);
							return Observable.Return(0.0f);
						});
					FanMenu.Instance.Show(new FanMenuAdapter(enter));
				}
			}

			base.Select();
		}

		public override void Unselect()
		{
			base.Unselect();
			
			if (FanMenu.Instance.IsShow)
			{
				FanMenu.Instance.Hide();
			}
		}

		/// <summary>
		/// ゴミ置き場の画面できれーにするためのイベント
		/// </summary>
		public void RemoveTrashEvent(Gesture gesture)
		{
			// 消えるアニメーション中にEventが起こったら何もしない
			if (isRemoved)
			{
				return;
			}

			// Touches closer than 10 units to the previous bubble are ignored. The first touch is
			// measured from the zero vector.
			if (10.0f < Vector2.Distance(gesture.position, beforeTocuhPosition)) 
			{
				beforeTocuhPosition = gesture.position;
				SoundManager.Instance.PlaySE("Sounds/Base/SE/28");
				
				// 画面タッチ位置にエフェクトを表示する
				Vector3 effectPosition = baseCamera.ScreenPositionToYZeroPosition(new Vector2(gesture.position.x, gesture.position.y));
				GameObject obj = Island.Util.Instantiate("Prefabs/NewUI/Base/GomiCleaning01");
				obj.transform.parent = myTransform;
				obj.transform.localScale = Vector3.one;
				obj.transform.position = effectPosition;
				// The bubble is stored at slot eventCount. Start removes bubbles from the top slot
				// down, so slots stay filled from 0 upward.
				this.bubbleEffects[eventCount] = obj;
				eventCount++; // イベント起こった回数
				// Filling the last slot sets isRemoved, which blocks further touches and stops
				// Start from decaying bubbles, then starts the removal animation.
				if (eventCount == NeedEventCountToRemove)
				{
					// まだゴミが消えて無かったら、ゴミを消す
					this.isRemoved = true;
					StartCoroutine(this.RemovedAnimation());
				}

				// Tells Start to pause decay for 3 s, so steady swiping can fill all the slots.
				this.isRemoving = true;
			}
		}

		protected IEnumerator RemovedAnimation()
		{
			// The model shrinks to zero over 1.4 s. Meanwhile the eight bubbles are destroyed 0.2
			// s apart, which takes 1.6 s before RemoveTrash is called.
			modelContainer.DOScale(Vector3.zero, 1.4f);
			for (int index = 0; index < NeedEventCountToRemove; index++)
			{
				var go = bubbleEffects[index];
				bubbleEffects[index] = null;
				Destroy(go);
				yield return new WaitForSeconds(0.2f);
			}

			this.RemoveTrash();
		}

		/// <summary>
		/// ゴミのせき止めをリクエスト
		/// </summary>
		protected void RemoveTrash()
		{
			// The reply's reward holds item_pairs, read as a single item_id and amount pair, plus
			// diamond_amount. Diamonds are added only when their fly-in animation callback runs.
			// tension_data is optional and overwrites the user's tension. The pile leaves the grid
			// only after a successful reply.
			API.RemoveTrash(trash.user_obj_id)
				.Subscribe(request => {
					var json = request.GetJson();
					// ゴミがらにはアイテムが入っている
					var rewardData = request.GetJson()["reward"];
					if (rewardData["item_pairs"].Count != 0)
					{
						var itemId = (int)rewardData["item_pairs"]["item_id"];
						var amount = (int)rewardData["item_pairs"]["amount"];
						// 基本、入手結果はここだけ。他の入手はマジなので。。
						GlobalObject.Instance.UserWarehouse.Add(new ItemPair(itemId, amount), myTransform.position);
					}

					var getDia = (int)rewardData["diamond_amount"];
					if (getDia != 0) {
						if (this.mainCamera == null) 
						{
							this.mainCamera = Camera.main;
						}
						// Converts the pile's world position to a screen point with the main
						// camera, then to a UI-camera world point where the diamond animation
						// starts.
						Vector3 orgPos = this.mainCamera.WorldToScreenPoint(myTransform.position);
						Vector3 targetPos = UICamera.mainCamera.ScreenToWorldPoint(orgPos);
						Island.UI.GetDiaOrCoin.Create().Init(true, getDia, targetPos, () => { 
							Singleton<Island.Model.User>.Instance.AddDiamond(getDia, DiamondType.Free);
							SoundManager.Instance.PlaySE("Sounds/Common/SE/26");
						});
					}
					// 体力ごっそり減って戻ってくることもある
					if (json["tension_data"] != null)
					{
						var tensionData = new Island.Model.TensionData(json["tension_data"]);
						Singleton<Island.Model.User>.Instance.Tension.ImportTensionData(tensionData);
					}
					this.RemoveFromGrid();
				});
		}

		protected void GetItemFromMyTrash()
		{
			// The flag and billboard are cleared before the request goes out, so the pile cannot
			// be collected twice while the request is in flight.
			canGetItem = false;
			billboard.SetActive(false);

			var request = API.GetItemFromTrash(trash.user_obj_id, GlobalObject.Instance.UserIdForFriendBase);
			// A provisional next collection time of 24 hours after the request's time keeps
			// ManagedUpdate from re-flagging. For example, a request at hour 10 blocks collection
			// until hour 10 the next day, until next_date arrives in the reply.
			trash.ItemCollectableDate = Timer.UnixTimeToDateTime(request.UnixTime).AddHours(24);
			request.Subscribe(r => {
				GameObject effectObj = Island.Util.Instantiate("FX/803801_gomi_item");
				effectObj.transform.parent = myTransform;
				effectObj.transform.localScale = Vector3.one;
				effectObj.transform.localPosition = Vector3.zero;
				JsonData json = request.GetJson();
				// まずは次にアイテムを受け取れるDateを次の世界に移動する
				trash.item_collectable_date = (string)json["next_date"];
				var resultData = request.GetJson()["get_result"];
				// アイテムをもらう
				int getCoin = (int)resultData["coin"];
				// Coins are added when the animation callback runs; the sound plays only if
				// AddCoin returns true.
				if (getCoin != 0) {
					Island.UI.GetDiaOrCoin.Create().Init(false, getCoin, myTransform.position, () => {
						if (Singleton<Island.Model.User>.Instance.AddCoin(getCoin)) {
							// 成功したらSE再生
							SoundManager.Instance.PlaySE("Sounds/Common/SE/24");
						}
					});
				}
				if (resultData["item_pairs"].Count != 0)
				{
					var itemId = (int)resultData["item_pairs"]["item_id"];
					var amount = (int)resultData["item_pairs"]["amount"];
					// こいつも一件にする
					GlobalObject.Instance.UserWarehouse.Add(new ItemPair(itemId, amount), myTransform.position);
				}
				billboard.SetActive(false);
			});
		}

		/// <summary>
		/// ゴミの片付けを開始
		/// </summary>
		public void DumpStart(ItemPair tempTrashItem)
		{
			// Holds the item until DumpEnd sends it or DumpCancel drops it.
			this.tempTrashItem = tempTrashItem;
			this.ApplyPuttableColor();
		}

		public void DumpEnd()
		{
			SoundManager.Instance.PlaySE("Sounds/Base/SE/27");

			this.ChangeToDefaultColor(true);

			// ゴミを捨てる
            Model.DumpTrash(tempTrashItem)
                .Subscribe(r =>
			{
				tempTrashItem = null;
				// 指してるAPI通信
				trash = JsonMapper.ToObject<Island.Model.Trash>(r.GetJson()["trash_list"].ToJson()); // 上書き更新
				Tutorial.Kinou.Explain(Tutorial.Setsumei.gomiokiniiku, true);
			});
			
		}

		public void DumpCancel()
		{
			tempTrashItem = null;
			this.ChangeToDefaultColor(true);
			// Cancelling destroys this whole placed pile object.
			Destroy(myGameObject);
		}

		public override void RemoveFromGrid()
		{
			base.RemoveFromGrid();
			// Also drops the record from UserTrash, which Start searches to find this pile.
			GlobalObject.Instance.UserTrash.Remove(trash);
		}
	}
}
