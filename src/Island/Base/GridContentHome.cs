/*
 * Drives the home building on the island grid. In the player's own base, Awake finds four UI
 * blocks under the UI camera. It also derives a reactive flag that turns true once the summed
 * warehouse amount of the trash-list items reaches 10; in a friend base the flag stays false.
 * After the base 3D model loads, the flag shows or hides a billboard and effect above the home.
 * Selecting the home in its default state opens a fan menu for item sorting, eating, avatar and
 * status, with a trash entry added while the flag is true. Every subscription goes into one
 * CompositeDisposable, which OnDestroy releases.
 */
using System;
using System.Linq;
using UnityEngine;
using UniRx;
using static Island.Model.Content;
using Island.Model.Quest;
using Island.UI.Quest;
using LitJson;
using DG.Tweening;

namespace Island.Base
{
	public class GridContentHome : GridContent
	{
		// フレンドベースだとnull
		protected Island.UI.Base.InventoryBlock inventory;
		/// <summary>
		/// Like inventory, these three blocks are assigned only when IsBase is true. Select and its
		/// menu callbacks use them only inside its IsBase branch.
		/// </summary>
		protected Island.UI.Base.StatusDetailBlock status;
		protected Island.UI.FriendListBlock friendList;
		protected Island.UI.Base.AvatarEquipmentBlock avatarEquipmentBlock;
		/// <summary>
		/// Holds true while the combined amount of all trash-list items is 10 or more. It feeds
		/// both the menu choice in Select and the billboard toggle.
		/// </summary>
		protected ReactiveProperty<bool> isOverTrash;
		protected GameObject[] overTrashObjects;
		/// <summary>
		/// Collects the warehouse subscription and the model-load subscriptions so that OnDestroy
		/// can end them all together.
		/// </summary>
		protected CompositeDisposable disposables = new CompositeDisposable();
		// Use this for initialization
		protected override void Awake()
		{
			base.Awake();

			// The scene must contain "UI Root/Camera" with these four named children, or the
			// chained lookups fail before the blocks are stored.
			if (IsBase)
			{
				inventory = GameObject.Find("UI Root/Camera").transform.FindChild("InventoryBlock").GetComponent<Island.UI.Base.InventoryBlock>();
				status = GameObject.Find("UI Root/Camera").transform.FindChild("StatusDetailBlock").GetComponent<Island.UI.Base.StatusDetailBlock>();
				friendList = GameObject.Find("UI Root/Camera").transform.FindChild("FriendListBlock").GetComponent<Island.UI.FriendListBlock>();
				avatarEquipmentBlock = GameObject.Find("UI Root/Camera").transform.FindChild("AvatarEquipmentBlock").GetComponent<Island.UI.Base.AvatarEquipmentBlock>();
			}

			if (IsBase)
			{
				// The sum is recomputed on every warehouse change event. The same sum is passed as
				// the initial value, so the property is correct before any change occurs. Example:
				// trash items held at 4 and 6 give 10, so the flag is true; 4 and 5 give 9, so it
				// is false.
				isOverTrash = GlobalObject.Instance.UserWarehouse.OnAmountChange
					.Select(_ => Constants.TrashList.Sum(m => GlobalObject.Instance.UserWarehouse.GetItemAmount(m.item_id)) >= 10)
					.ToReactiveProperty(Constants.TrashList.Sum(m => GlobalObject.Instance.UserWarehouse.GetItemAmount(m.item_id)) >= 10);
			}
			else
			{
				isOverTrash = new ReactiveProperty<bool>(false);
			}
			// Ties the property's warehouse subscription to this object's lifetime.
			isOverTrash.AddTo(disposables);
		}

		protected override IObservable<Unit> Load3DModel()
		{
			IObservable<Unit> t_base;
			t_base = base.Load3DModel();
			// The trash effect subscription waits until the base model has loaded.
			// SetTrashOverEffect parents objects under myTransform and places them by model.tall.
			// A ReactiveProperty pushes its current value on subscribe, so the effect state is set
			// right away.
			t_base.Subscribe((unit) =>
			{
				// unityオブジェクトをインスタンス化
				isOverTrash.Subscribe(SetTrashOverEffect)
				           .AddTo(disposables);
			})
				.AddTo(disposables);

			// Returns the base load observable so callers can chain on model loading as well.
			return t_base;
		}

		public override void Select()
		{
			// The menu is built only for the player's own base while the home is in
			// FacilityState.Default. base.Select still runs in every case.
			if (IsBase && this.Model.State == FacilityState.Default)
			{
				// Plain entries push their UI block, hide the fan menu and return an observable of
				// 0 at once.
				FanMenuAdapter editAdapter = new FanMenuAdapter(new FanMenuEntity.SingleContent(1, "アイテム整理"),
				                                                entity => {
						inventory.PushTo();
						FanMenu.Instance.Hide();
						return Observable.Return(0.0f);
					});

				// Lists only warehouse items with a positive stamina or tension value. The
				// callback either refuses the item and returns 0, or consumes one unit through
				// UseItem.
				FanMenuAdapter foodAdapter = new FanMenuAdapter("食べる",
				                                                GlobalObject.Instance.UserWarehouse.GetReadOnlySubset(item => { return item.stamina > 0 || item.tension > 0; }, false),
				                                                entity => {
						// 回復アイテムだったら回復してアイテム1つを減らす
						Master.Item item = Master.Item.Get(entity.Item.item_id);
						// Current stamina and tension are read once here, before any branch runs.
						// Every later comparison against the maximums uses these snapshot values.
						int stamina = Island.Model.User.Instance.Stamina.Value;
						int tension = Island.Model.User.Instance.Tension.Value;
						// At least one unit of the chosen item is required before any other check
						// runs.
						if (GlobalObject.Instance.UserWarehouse.CanConsumeItem(new ItemPair(entity.Item.item_id, 1)) == false)
						{
							return Observable.Return(0.0f); // アイテムが足りなかったら使えない
						}
						else if (item.stamina > 0 && item.tension > 0)
						{
							// 両方くんのアイテム
							if (stamina == Constants.StaminaMax && tension == Constants.TensionMax)
							{
								// 両方100なのでリターン
								UI.MessageNotice.Instance.Show("もうスタミナとテンションは満タンだ！");
								return Observable.Return(0.0f);
							}

							// Reached only when exactly one of the two stats is at its maximum,
							// because the case where both are full returned above. The user
							// confirms before the other stat is restored.
							if (stamina == Constants.StaminaMax || tension == Constants.TensionMax)
							{
								// 片方100なので確認する
								if (tension == Constants.TensionMax)
								{
									// While tension is full, these two item ids are refused with a
									// message and are not offered the confirmation popup.
									if (entity.Item.item_id == 5012145 || entity.Item.item_id == 5012150)
									{
										UI.MessageNotice.Instance.Show("フィーバー中だから使えないよ！");
										return Observable.Return(0.0f);
									}
								}

								// The prompt names whichever stat is already full. If stamina is
								// full, it asks about restoring tension only.
								var text = stamina == Constants.StaminaMax ? "スタミナはもう満タンだけど\nテンションだけ回復する？" : "テンションはもう満タンだけど\nスタミナだけ回復する？";

								// A plain Subject keeps the returned observable open while the
								// popup waits. "Use" emits 0.5 and completes once the server
								// replies. Cancel or close completes it without a value.
								var o = new Subject<float>();
								UI.TextPopup.Create()
								.SetTitle("アイテム使用")
								.SetText(text)
								.SetPositive("使う", () => {
									o.OnNext(0.5f);
									SoundManager.Instance.PlaySE("Sounds/Common/SE/37");
									// 使えたら回復、減らす
									GlobalObject.Instance.UserWarehouse.UseItem(new ItemPair(entity.Item.item_id, 1), Island.Model.User.Instance.Tension.IsTensionMax.Value)
								.Subscribe((r) => {
										// The response field not_safe_num chooses the message: 0
										// gives the full-recovery text, and any other value gives
										// the small-recovery text.
										var safe = (int)r.GetJson()["not_safe_num"];
										if (safe == 0)
										{
											Island.UI.MessageNotice.Instance.Show("おいしかったのでいっぱい回復！");
										}
										else
										{
											Island.UI.MessageNotice.Instance.Show("おいしくなかった…ちょっとだけ回復");
										}
										o.OnCompleted();
									}, (e) => o.OnError(e));
									// The popup is popped right after the request is sent; it does
									// not wait for the reply.
									UI.Fragments.Pop();
								})
								.SetNegative("キャンセル", () => {
									o.OnCompleted();
									UI.Fragments.Pop();
								})
								.SetClose(() => {
									o.OnCompleted();
									UI.Fragments.Pop();
								})
								.PushTo();

								return o.AsObservable();
							}
							else
							{
								// Both stats are below their maximums, so the item is used without
								// asking. The BehaviorSubject gives subscribers 0.5 at once, then
								// completes on the reply or forwards its error.
								var o = new BehaviorSubject<float>(0.5f);
								SoundManager.Instance.PlaySE("Sounds/Common/SE/37");
								// 使えたら回復、減らす
								GlobalObject.Instance.UserWarehouse.UseItem(new ItemPair(entity.Item.item_id, 1), Island.Model.User.Instance.Tension.IsTensionMax.Value)
							.Subscribe((r) => {
									var safe = (int)r.GetJson()["not_safe_num"];
									if (safe == 0)
									{
										Island.UI.MessageNotice.Instance.Show("おいしかったのでいっぱい回復！");
									}
									else
									{
										Island.UI.MessageNotice.Instance.Show("おいしくなかった…ちょっとだけ回復");
									}
									o.OnCompleted();
								}, (e) => o.OnError(e));
								return o.AsObservable();
							}
						}
						else if (item.stamina > 0 || item.tension > 0)
						{
							// 片方くんのアイテム
							if (item.stamina > 0 && stamina == Constants.StaminaMax)
							{
								SoundManager.Instance.PlaySE("Sounds/Common/SE/3");
								// stamiの残量もう無い
								Island.UI.MessageNotice.Instance.Show("スタミナが満タンだ！");
								return Observable.Return(0.0f);
							}
							else if (item.tension > 0 && tension == Constants.TensionMax)
							{
								SoundManager.Instance.PlaySE("Sounds/Common/SE/3");
								// tensionの残量もう無い
								Island.UI.MessageNotice.Instance.Show("テンションが満タンだ！");
								return Observable.Return(0.0f);
							}
							else
							{
								// Same use path as the no-confirmation case for two-effect items:
								// emit 0.5, send UseItem, pick the message from not_safe_num, then
								// complete.
								var o = new BehaviorSubject<float>(0.5f);
								SoundManager.Instance.PlaySE("Sounds/Common/SE/37");
								// 使えたら回復、減らす
								GlobalObject.Instance.UserWarehouse.UseItem(new ItemPair(entity.Item.item_id, 1), Island.Model.User.Instance.Tension.IsTensionMax.Value)
							.Subscribe((r) => {
									var safe = (int)r.GetJson()["not_safe_num"];
									if (safe == 0)
									{
										Island.UI.MessageNotice.Instance.Show("おいしかったのでいっぱい回復！");
									}
									else
									{
										Island.UI.MessageNotice.Instance.Show("おいしくなかった…ちょっとだけ回復");
									}
									o.OnCompleted();
								}, (e) => o.OnError(e));
								return o.AsObservable();
							}
						}

						// 上記のどれでもない場合（回復アイテムではない）
						return Observable.Return(0.0f);
					});
				FanMenuAdapter costumeAdapter = new FanMenuAdapter(new FanMenuEntity.SingleContent(1, "アバター"),
				                                                   entity => {
						avatarEquipmentBlock.PushTo();
						FanMenu.Instance.Hide();
						return Observable.Return(0.0f);
					});
				FanMenuAdapter statusAdapter = new FanMenuAdapter(new FanMenuEntity.SingleContent(1, "ステータス"),
				                                                  entity => {
						status.PushTo();
						FanMenu.Instance.Hide();
						return Observable.Return(0.0f);
					});
				// Both branches below replace this empty adapter.
				FanMenuAdapter fan = new FanMenuAdapter();
				// The trash entry appears only while the combined trash amount is 10 or more, and
				// it comes first in the menu.
				if (this.isOverTrash.Value)
				{
					FanMenuAdapter trashAdapter = new FanMenuAdapter(new FanMenuEntity.SingleContent(1, "ゴミを捨てる"),
					                                                 entity => {
							friendList.PushTo();
							var userInfo = Island.Model.User.Instance.user_info;
							// Following count plus follower count. When the total is 0,
							// friendList.tomodatiinai is called after the list has been pushed.
							int frendNum = userInfo.following_num + userInfo.followed_num;

							if (frendNum == 0)
							{
								friendList.tomodatiinai();
							}

							FanMenu.Instance.Hide();
							return Observable.Return(0.0f);
						});
					fan = new FanMenuAdapter(trashAdapter, editAdapter, foodAdapter, costumeAdapter, statusAdapter);
				}
				else
				{
					fan = new FanMenuAdapter(editAdapter, foodAdapter, costumeAdapter, statusAdapter);
				}

				FanMenu.Instance.Show(fan);
			}

			// Runs after the menu is shown, in friend bases and non-default states too.
			base.Select();
		}

		/// <summary>
		/// The first call creates the billboard and the effect, both 1 unit below model.tall under
		/// the home. For example, tall 5 places them at local y 4. Every call, including the first
		/// with false, sets both objects' active state to isOver.
		/// </summary>
		protected void SetTrashOverEffect(bool isOver)
		{
			// ゴミの山の上にEFFECTを表示する
			if (overTrashObjects == null)
			{
				var light = Island.Util.Instantiate("Prefabs/UI/Base/HomeBillboard");
				light.transform.parent = myTransform;
				float y = (float)model.tall - 1.0f;
				light.transform.localPosition = new Vector3(0.0f, y, 0.0f);
				var homeBillboard = light.GetComponent<UI.Base.HomeBillboard>();
				homeBillboard.Init();
				GameObject effect = Island.Util.Instantiate("FX/803001_GomiCleaning02");
				effect.transform.parent = myTransform;
				effect.transform.localPosition = new Vector3(0.0f, y, 0.0f);
				effect.transform.parent = myTransform;
				overTrashObjects = new GameObject[] { light, effect };
			}

			foreach (var eff in overTrashObjects)
			{
				eff.SetActive(isOver);
			}
		}

		/// <summary>
		/// Only the own-base Select opens a fan menu here, so only the own base hides it.
		/// </summary>
		public override void Unselect()
		{
			base.Unselect();

			if (IsBase)
			{
				FanMenu.Instance.Hide();
			}
		}

		/// <summary>
		/// Disposing after base.OnDestroy ends the warehouse-driven flag and both load
		/// subscriptions.
		/// </summary>
		protected override void OnDestroy()
		{
			base.OnDestroy();

			disposables.Dispose();
		}
	}
}
