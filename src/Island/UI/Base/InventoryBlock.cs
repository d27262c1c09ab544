/*
 * Drives the warehouse screen: a grid of warehouse items with a detail panel for the tapped item,
 * plus the rucksack's current capacity, its limit and a button that spends diamonds to expand it.
 * Before each show, PrepareFromBeforeShow builds the InventorySet on first use, enables it and
 * fires onOpen. onOpen and rucksack maximum changes both trigger RenderRuckStatus. The
 * InventorySet owns the grid and redraws it on amount changes only while enabled, and
 * PrepareToBeforeHide disables it. Subscriptions from Awake and the InventorySet are collected in
 * the block's disposables.
 */
using UnityEngine;
using UniRx;
using System;
using System.Linq;
using Island;
using Island.Master;
using Island.Model;
namespace Island.UI.Base
{
	public class InventoryBlock : AbstractBlock
	{
		public InventoryBlock() : base()
		{
		}
		public override string Title {
			get {
				return "倉庫";
			}
		}
		/// <summary>
		/// Pushed from PrepareFromBeforeShow after the warehouse is enabled; it carries no data and
		/// only serves as a redraw signal for the rucksack status subscription made in Awake.
		/// </summary>
		protected Subject<Unit> onOpen = new Subject<Unit>();
		/// <summary>
		/// Null until the first PrepareFromBeforeShow and reused afterwards, so PrepareToBeforeHide
		/// expects a show to have come first.
		/// </summary>
		protected InventorySet warehouse;
		protected UILabel ruckCurrent;
		protected UILabel ruckExtendMax;
		protected UILabel ruckExtendDiamond;
		protected GameObject ruckExtendButton;
		protected override void Awake()
		{
			base.Awake();

			UIButton button = myTransform.Find("Frame/Rucksack/Button").GetComponent<UIButton>();
			ruckCurrent = myTransform.Find("Frame/Rucksack/CurrentValue").GetComponent<UILabel>();
			ruckExtendMax = myTransform.Find("Frame/Rucksack/ExtendMaxValue").GetComponent<UILabel>();
			ruckExtendDiamond = myTransform.Find("Frame/Rucksack/Button/Diamond/Label").GetComponent<UILabel>();
			ruckExtendButton = button.gameObject;
			// Renders on every open and again whenever the
			// rucksack maximum changes.
			Observable.Merge(
				onOpen.AsObservable(),
				GlobalObject.Instance.UserRucksack.MaxAmountChanges.Select(_ => Unit.Default)
			)
			.Subscribe(_ => {
				RenderRuckStatus();
			})
			.AddTo(disposables);
			button.AsClickObservable()
			.Subscribe(r => {
				var reason = Reason.CanNotExpandRucksack.None;
				// A refusal shows the reason popup only for reasons other than a diamond shortage;
				// a shortage falls through to the else branch, where the diamond check produces
				// the shop prompt instead.
				if (!GlobalObject.Instance.UserRucksack.CanExpand(out reason) && reason != Reason.CanNotExpandRucksack.ShortDiamond) {
					TextPopup.Create()
						.SetTitle("拡張できません")
						.SetText(Reason.ToDisplayString(reason))
						.SetPositive("戻る", () => Fragments.Pop())
						.PushTo();
				}
				else {
					var needDiamond = GlobalObject.Instance.UserRucksack.GetNeedDiamondToExpand();
					if (Singleton<User>.Instance.CanConsumeDiamond(needDiamond)) {
						RuckExpandPopup.Create()
							.SetTitle("リュックを大きくする")
							.SetBeforeAfter(GlobalObject.Instance.UserRucksack.MaxAmount, GlobalObject.Instance.UserRucksack.NextAmount)
							.SetPositiveDiamond(needDiamond, () => {
								// Closes the confirmation popup, then keeps the loading overlay up
								// until the expand request ends; Finally hides it on both
								// completion and error.
								Fragments.Pop();
								Loading.Instance.Show();
								GlobalObject.Instance.UserRucksack.Expand()
								.Finally(() => {
									Loading.Instance.Hide();
								})
								.Subscribe(r2 => {
									// Diamonds are deducted locally from the response JSON, and
									// the sound plays only when ConsumeDiamond reports success.
									if (Singleton<User>.Instance.ConsumeDiamond(new Island.Model.DiamondSub(r2.GetJson()))) {
										SoundManager.Instance.PlaySE("Sounds/Common/SE/25");
									}
								});
							})
							.SetNegative("いいえ", () => Fragments.Pop())
							.PushTo();
					}
					else {
						TextPopup.Create()
							.SetTitle("ダイヤが足りません")
							.SetText(string.Format("ダイヤが{0}個たりません", needDiamond - Singleton<User>.Instance.Diamond.Value))
							.SetPositive("ショップに行く", () => {
								Fragments.Pop();
								var block = GameObject.Find("UI Root/Camera").transform.Find("SelectAgeBlock").GetComponent<SelectAgeBlock>();
								// With a stored Age of 3 the block's GetPageData(3) is called
								// directly; otherwise the SelectAgeBlock itself is pushed.
								if (PlayerPrefs.HasKey("Age") && PlayerPrefs.GetInt("Age") == 3) {
									block.GetPageData(3);
								} else {
									Fragments.Push(block);
								}
							}).SetNegative("もどる", () => Fragments.Pop())
							.PushTo();
					}
				}
			})
			.AddTo(disposables);
		}
		/// <summary>
		/// Takes the capacity limit from the master data of the user map object with
		/// Constants.HomeObjId; with no such entry nothing is updated, and SingleOrDefault throws
		/// if more than one matches. The expand button and its diamond cost show only while the
		/// current maximum differs from the limit, e.g. 20 of 40 shows it, 40 of 40 hides it.
		/// </summary>
		protected void RenderRuckStatus()
		{
			var storage = GlobalObject.Instance.UserMapModel.SingleOrDefault(c => c.obj_id == Constants.HomeObjId);
			if (storage != null) {
				var current = GlobalObject.Instance.UserRucksack.MaxAmount;
				var max = storage.Master.quest_storage_max;
				ruckCurrent.text = current.ToString();
				ruckExtendMax.text = max.ToString();
				if (current != max) {
					ruckExtendButton.SetActive(true);
					ruckExtendDiamond.text = GlobalObject.Instance.UserRucksack.GetNeedDiamondToExpand().ToString();
				}
				else {
					ruckExtendButton.SetActive(false);
				}
			}
		}
		/// <summary>
		/// Binds the Frame/Detail tip and the warehouse scroll view on the first call only, then
		/// enables the set (hiding the tip and redrawing) before firing onOpen.
		/// </summary>
		protected override IObservable<Unit> PrepareFromBeforeShow()
		{
			if (warehouse == null) {
				var tip = new ItemDetailTip(myTransform.Find("Frame/Detail"));
				warehouse = new InventorySet(myTransform.Find("Frame/Warehouse/Panel/ScrollView").GetComponent<TFScrollView>(), tip, GlobalObject.Instance.UserWarehouse)
					.AddTo(disposables);

			}
			warehouse.Enable();
			onOpen.OnNext(Unit.Default);
			return base.PrepareFromBeforeShow();
		}

		protected override IObservable<Unit> PrepareToBeforeHide()
		{
			warehouse.Disable();
			return base.PrepareToBeforeHide();
		}

		/// <summary>
		/// Binds one Inventory to a scroll view grid: Init sets a 5-column layout, supplies an icon
		/// factory whose clicks move the selection and fill the tip, and subscribes to amount
		/// changes. Redraws happen on Enable and on amount changes while enabled; Dispose releases
		/// the click and inventory subscriptions.
		/// </summary>
		public class InventorySet : IDisposable
		{
			protected TFScrollView scrollView;
			protected Inventory inventory;

			protected ItemDetailTip tip;
			protected ResourceIcon selected;

			/// <summary>
			/// Gates the OnAmountChange redraw so a hidden grid is not rebuilt; Enable redraws once
			/// to catch up.
			/// </summary>
			protected bool isEnable;

			protected CompositeDisposable disposables = new CompositeDisposable();

			public InventorySet(TFScrollView scrollView, ItemDetailTip tip, Inventory inventory)
			{
				this.scrollView = scrollView;
				this.tip = tip;
				this.inventory = inventory;
				Init();
			}

			protected void Init()
			{
				scrollView.SetColumn(5);
				scrollView.SetVerticalMargin(23);
				scrollView.SetHorizontalMargin(5);
				scrollView.SetContentSize(97, 97);
				scrollView.CreateResourceIcon = parent => {
					var icon = ResourceIcon.Create(parent, hideName: true);
					icon.OnClick.Subscribe(m =>
					{
						// Keeps one icon selected at a time: the previous one is deselected before
						// the clicked icon is selected. The cast expects each icon's Resource to
						// be an ItemPair.
						if (selected != null) {
							selected.Deselect();
						}
						selected = m;
						selected.Select();
						tip.Show(Island.Master.Item.Get(((m.Resource as ItemPair).item_id)));
					}).AddTo(disposables);
					return icon;
				};
				
				inventory.OnAmountChange.Where(_ => isEnable).Subscribe(_ => {
					Render();	
				}).AddTo(disposables);
			}
			
			public void Enable()
			{
				tip.Hide();
				isEnable = true;
				Render();
			}

			public void Disable()
			{
				// Clears the selection so the next Enable starts with nothing highlighted; the tip
				// itself is hidden by Enable, not here.
				if (selected != null) {
					selected.Deselect();
					selected = null;
				}
				isEnable = false;
			}
			
			protected void Render()
			{
				// Sorts by item_id; the master avatar_combine_id and avatar_id keys only break
				// ties between entries with the same item_id.
				var a = inventory.GetRawIntegratedItemList()
					.OrderBy(item => item.item_id)
					.ThenBy(item => Island.Master.Item.Get(item.item_id).avatar_combine_id)
					.ThenBy(item => Island.Master.Item.Get(item.item_id).avatar_id)
					;

				scrollView.ResetContents(a);
			}

			public void Dispose()
			{
				disposables.Dispose();
			}
		}

		/// <summary>
		/// Fills the detail panel under the given transform; the constructor looks up its labels,
		/// five rarity markers and an icon, and starts it hidden.
		/// </summary>
		public class ItemDetailTip
		{
			protected Transform myTransform;
			protected GameObject myGameObject;

			protected UILabel itemName;
			protected GameObject[] rarity;
			protected UILabel effect;
			protected UILabel description;

			protected ResourceIcon icon;
			
			public ItemDetailTip(Transform t)
			{
				myTransform = t;
				myGameObject = t.gameObject;

				itemName = myTransform.Find("Name").GetComponent<UILabel>();
				rarity = Enumerable.Range(0, 5).Select(i => myTransform.Find("Rarity/Rarity" + i).gameObject).ToArray();
				effect = myTransform.Find("Effect/Label").GetComponent<UILabel>();
				description = myTransform.Find("Description/Text").GetComponent<UILabel>();
				icon = ResourceIcon.Create(myTransform.Find("ResourceIconContainer"), hideName: true);
				icon.HideName();
				myGameObject.SetActive(false);
			}
			
			public void Show(Island.Master.Item item)
			{
				// Cycling the active state runs the panel's disable and enable handling again even
				// when it is already visible, e.g. when switching between items.
				myGameObject.SetActive(false);
				myGameObject.SetActive(true);
				itemName.text = item.name;
				// Lights the leading markers: a rarity of 3 activates markers 0 to 2 and hides 3
				// and 4.
				rarity.Do((go, i) => go.SetActive(i < item.rarity));
				effect.text = item.sub_description;
				description.text = item.description;
				icon.Render(new ItemPair(item.item_id, 0), 0, ResourceIcon.AmountType.None);
			}
			
			public void Hide()
			{
				myGameObject.SetActive(false);
			}
		}
	}
}
