/*
 * Confirms building or upgrading a content. SetContent fills the coin cost, colored by whether the
 * user can pay it, along with the needed item icons, the product icon and label, the cost and the
 * time, all taken from content.Next. The positive button checks CanUpgrade again at click time. If
 * the upgrade is possible it runs onPositive. If coin or items are short it offers a substitute
 * popup whose positive button also runs onPositive. Any other reason is shown as a notice.
 * SetContent and SetPositive must both be called before the button is used.
 */
using UnityEngine;
using System;
using UniRx;
using System.Linq;
using System.Collections.Generic;

namespace Island.UI.Base {

public class BuildConfirmPopup : AbstractPopup {
	protected UILabel label;
	protected Transform coinTrans;
	protected UILabel coinLabel;
	protected Transform plusTrans;
	protected Transform itemsTrans;
	protected Icon productIcon;
	protected UILabel productLabel;
	public UILabel buttonLabel { get; private set; }

	protected UILabel lblCost;
	protected UILabel lblTime;

	protected System.Action onPositive;

	protected IEnumerable<ItemPair> needItemPairs;
	protected Island.Model.Content content;

	protected CompositeDisposable disposables = new CompositeDisposable();

	public static BuildConfirmPopup Create() {
		GameObject inst = Util.Instantiate("Prefabs/NewUI/Base/BuildConfirmPopup");
		return inst.GetComponent<BuildConfirmPopup>();
	}

	protected override void Awake() {
		base.Awake();
		label = frame.Find("Frame/Label").GetComponent<UILabel>();
		coinTrans = frame.Find("Frame/NeedCoin");
		coinLabel = frame.Find("Frame/NeedCoin/Label").GetComponent<UILabel>();
		productIcon = frame.Find("Frame/Product/Icon").GetComponent<Icon>();
		productLabel = frame.Find("Frame/Product/Label").GetComponent<UILabel>();
		buttonLabel = frame.Find("Frame/Positive/Label").GetComponent<UILabel>();
		itemsTrans = frame.Find("Frame/NeedItems");
		plusTrans = frame.Find("Frame/Plus");

		lblCost = frame.Find("Frame/Product/Cost/Value").GetComponent<UILabel>();
		lblTime = frame.Find("Frame/Product/Time/Value").GetComponent<UILabel>();
		// Shrinking lets long formatted times fit the label.
		lblTime.overflowMethod = UILabel.Overflow.ShrinkContent;

		frame.Find("Frame/Positive").GetComponent<UIButton>().AsClickObservable()
			.Subscribe(_ => {
			// Without SetPositive a tap does nothing. A tap after SetPositive but before
			// SetContent dereferences a null content.
			if (onPositive != null) {
				Reason.CanNotUpgrade reason = Reason.CanNotUpgrade.None;
				if (content.CanUpgrade(out reason)) {
					onPositive.Call();
				}
				else if (reason == Reason.CanNotUpgrade.ShortCoin || reason == Reason.CanNotUpgrade.ShortItem) {
					var popup = SubstitutePopup.Create()
						.SetTitle("素材がたりません")
						.SetTopText("必要な素材がたりないよ")
						.SetNeedCoin(content.Next.need_coin)
						.SetNeedItems(content.Next.item_pairs)	
						.SetBottomText("ダイヤを使って すぐにアップグレードをはじめる？")
						.SetItemSubstituteFactor(4)
						.SetPositive(() => {
							Fragments.Pop(1);
							onPositive.Call();
						});
					popup.PushTo(true);
				}
				else {
					MessageNotice.Instance.Show(Reason.ToDisplayString(reason));
				}
			}
		}).AddTo(disposables);
	}

	public BuildConfirmPopup SetContent(Island.Model.Content content) {
		this.content = content;
		// The amount is green when the user can spend need_coin and red otherwise.
		coinLabel.text = (Singleton<Island.Model.User>.Instance.CanConsumeCoin(content.Next.need_coin)) ? content.Next.need_coin.ToString().Wrap(Color.green) : content.Next.need_coin.ToString().Wrap(Color.red);
		var pairs = content.Next.item_pairs;
		// Looks up one child named ResourceIcon0, ResourceIcon1 and so on for each needed item, so
		// the prefab must hold at least as many as item_pairs has. Each icon shows the held amount
		// against the need and is selected when the held amount covers it. For example, with a
		// need of 3, holding 5 selects the icon and holding 2 does not.
		var icons = Enumerable.Range(0, pairs.Count)
			.Select(i => frame.Find("Frame/NeedItems/ResourceIcon" + i))
			.Select(t => ResourceIcon.Create(t, false))
			.ToArray();
		for (int i = 0; i < icons.Length; i++) {
			ResourceIcon icon = icons[i];
			ItemPair pair = pairs.ElementAt(i);
			int amount = GlobalObject.Instance.UserWarehouse.GetItemAmount(pair.item_id);
			icon.Render(new ItemPair(pair.item_id, amount), pair.amount, ResourceIcon.AmountType.ShowNeed);
			if (pair.amount <= amount) {
				icon.Select();
			}
		}
		productIcon.Render(content.Next);
		productLabel.text = string.Format("{0}\nレベル{1}", content.Next.name, content.Next.obj_lv);

		lblCost.text = content.Next.cost.ToString();
		lblTime.text = Util.SecondsToFormattedString(content.Next.need_time);

		return this;
	}

	public BuildConfirmPopup SetPositive(string label, System.Action onPositive) {
		this.buttonLabel.text = label;
		this.onPositive = onPositive;
		return this;
	}

	/// <summary>
	/// Adds nothing to the base preparation.
	/// </summary>
	protected override IObservable<Unit> PrepareFromBeforeShow() {
		return base.PrepareFromBeforeShow();
	}

	protected override void OnDestroy() {
		base.OnDestroy();
		disposables.Dispose();
	}
}

} // namespace Island.UI.Base
