/*
 * Asks whether to abandon the appearance change every time this state is shown, whichever
 * direction it is entered from. Quitting pops the popup and returns to the base scene. Continuing
 * pops it and advances to a new StateSelectSex that shares the same UserInfo.
 */
using Island.Model;
using Island.Register;
using UniRx;
using Island.UI;
using UnityEngine;
using Island.UI.Register;

namespace Island.Esthetic
{
	public class StateConfirmCancel : AbstractState
	{
		public StateConfirmCancel (UserInfo userInfo) : base(userInfo){}

		public override void FromPrevShow ()
		{
			TextPopup.Create ().SetTitle ("確認").SetText ("外見変更をやめますか？").SetNegative ("やめる", delegate(){
				Fragments.Pop();
                SceneManager.Instance.ChangeToBaseScene();
            }).SetPositive("続ける", delegate() {
				Fragments.Pop();
				Next();
			}).HideClose().PushTo (true);
		}

		public override void FromNextShow(){
			FromPrevShow ();
		}

		public override void ToNextHide ()
		{

		}

		public override void ToPrevHide ()
		{

		}

		public override AbstractState GetNextState ()
		{
			return new StateSelectSex(userInfo);
		}

		public override AbstractState GetPrevState ()
		{
			// Null means no state lies before this one, so the popup's negative button is the only
			// way out of the flow.
			return null;
		}
	}
}
