/*
 * Drives the looks-editing step of the appearance change. Shape and colour edits on userInfo.looks
 * update a live diamond-cost label. The diamond button hides the selector and opens the age block.
 * When the block hides, OnHideBlock restores the selector, the Next button and the title. Next
 * leads to StateConfirmExecution and Prev leads back to StateSelectSex.
 */
using System;
using Island.Register;
using Island.UI;
using Island.Model;
using UnityEngine;
using UniRx;
using Island.UI.Register;

namespace Island.Esthetic {
	public class StateSelectLooks : Register.StateSelectLooks {
		protected UILabel needDiamond;
		protected SelectAgeBlock selectAgeBlock;

		public StateSelectLooks (UserInfo userInfo) : base(userInfo) {}

		public override void Init(){
			base.Init ();
			needDiamond = ui.transform.Find("LooksSelector/TotalDiamond/Sprite/Label").GetComponent<UILabel>();
			selectAgeBlock = ui.transform.FindChild("SelectAgeBlock").GetComponent<SelectAgeBlock>();

			// Shape and colour changes are merged into one stream so that either kind of edit
			// recomputes the cost.
			userInfo.looks.Changes
				.Select(_ => Unit.Default)
				.Merge(userInfo.looks.ColorChanges.Select(_ => Unit.Default))
                .Select(_ => User.Instance.user_info.looks.GetNeedDiamondToEsthetic(userInfo.looks))
                .ToReactiveProperty(User.Instance.user_info.looks.GetNeedDiamondToEsthetic(userInfo.looks))
                .Subscribe(diamond => {
					needDiamond.text = string.Format("×{0}", diamond);
				}).AddTo(disposables);

            // The balance is written once during Init and is not refreshed afterwards.
            ui.transform.Find("LooksSelector/Diamond/Label").GetComponent<UILabel>().text = User.Instance.Diamond.Value.ToString();
            
            var title = UnityEngine.Object.FindObjectOfType<RegisterTitlePlate>();
			// The handler is attached to a shared scene block, so Dispose must detach it.
			// Otherwise a disposed state would still react when the block hides.
			selectAgeBlock.OnPrepareToBeforeHide += OnHideBlock;
			ui.transform.Find("LooksSelector/Diamond/Button").GetComponent<UIButton>().AsClickObservable().Subscribe(_ => {
				next.SetActive(false);
				turn.SetActive(false);
				looksSelector.Hide();
				title.OnClickBackPrev = false;
				// When the stored Age is 3, GetPageData(3) is called on the block instead of
				// pushing it as a fragment.
				if (PlayerPrefs.HasKey("Age") && PlayerPrefs.GetInt("Age") == 3) {
					selectAgeBlock.GetPageData(3);
				}
				else {
					Fragments.Push(selectAgeBlock, true);
				}
			}).AddTo(disposables);

		}

		protected void OnHideBlock(){
			next.SetActive(true);
            // Here title is the inherited member, not the local declared in Init.
            title.Show("外見を決めよう！", "戻る");
            title.OnClickBackPrev = true;
            
            looksSelector.Show();
		}

		protected override void InitializeLooksSelector (LooksSelector looksSelector)
		{
			looksSelector.SetModel (userInfo.looks, User.Instance.user_info.looks);
		}

		public override AbstractState GetNextState ()
		{
			return new StateConfirmExecution (userInfo);
		}

		public override AbstractState GetPrevState ()
		{
			return new StateSelectSex (userInfo);
		}

		public override void Dispose ()
		{
			base.Dispose ();
			selectAgeBlock.OnPrepareToBeforeHide -= OnHideBlock;
		}
	}
}
