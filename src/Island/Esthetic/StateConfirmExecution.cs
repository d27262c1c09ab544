/*
 * Runs the final confirmation step. It shows a popup with the diamond cost of the edited looks.
 * Confirming sends the change request and returns to the base scene when it succeeds. Cancelling
 * through the popup or the hardware back button pops the popup and steps back to StateSelectLooks.
 */
using System;
using Island.Model;
using Island.Register;
using Island.UI;
using UniRx;
using Island.UI.Register;

namespace Island.Esthetic {
	public class StateConfirmExecution : StateConfirm{
		public StateConfirmExecution (UserInfo userInfo) : base(userInfo) 	{}

        public override void Init()
        {
            base.Init();
            // オーバーライドしないと戻るボタンが機能しなくなるので殺しておく
            disposable.Dispose();
        }

        protected override void OnShow() {
            var title = UnityEngine.Object.FindObjectOfType<RegisterTitlePlate>();
            // Title-plate back navigation is switched off while the popup is open, and both cancel
            // paths switch it back on.
            title.OnClickBackPrev = false;
            // The cost is computed from the user's stored looks compared against the edited looks
            // in userInfo.
            var needDiamond = User.Instance.user_info.looks.GetNeedDiamondToEsthetic(userInfo.looks);

            DiamondPopup.Create ().SetTitle ("外見変更").SetDiamond(needDiamond).SetText(string.Format("この内容でよろしいですか？", needDiamond)).HideClose ().SetAutoHide (false).SetNegative ("キャンセル", delegate() {
                Fragments.Pop();
                Prev();
                title.OnClickBackPrev = true;
            }).SetPositive ("変更する", delegate() {
                prev.SetActive (false);

                Loading.Instance.Show();
                // Finally hides the loading indicator whether the request succeeds or fails, but
                // only a successful result pops the popup and changes scene.
                User.Instance.user_info.avatar.Esthetic(userInfo.looks).Finally(() => Loading.Instance.Hide()).Subscribe(r => {
                    Fragments.Pop();
                    SceneManager.Instance.ChangeToBaseScene();
                });
            }).PushTo (true);

            // The back button repeats the popup's cancel path. Adding the disposable to
            // disposables releases the registration together with the state.
            disposable = BackButton.Instance.PushOperation(new BackButton.Operation(() => {
                Fragments.Pop();
                Prev();
                title.OnClickBackPrev = true;
                return UniRx.Observable.Return(true);
            }));
            disposable.AddTo(disposables);
        }

        public override AbstractState GetPrevState() {
            return new StateSelectLooks(userInfo);
        }
	}
}
