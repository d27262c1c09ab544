/*
 * Holds a stamina amount offered by another member and shows a button while that amount is
 * non-zero. Clicking the button opens a confirm popup that adds the stamina to the user and clears
 * the amount.
 */
using System.Collections.Generic;
using UnityEngine;
using UniRx;

namespace Island.UI.Quest
{
	public class ItemUsedNotification : MyMonoBehaviour
	{
		protected int stamina;

		protected GameObject buttonGo;
		protected UIButton button;

		public int Stamina {
			get {
				return stamina;
			}
			set {
				// Only overwrites when nothing is pending or when clearing, so a second offer is
				// ignored; for example, with 20 pending, setting 30 keeps 20.
				if (stamina == 0 || value == 0)
					stamina = value;
				buttonGo.SetActive (stamina != 0);
			}
		}

		protected override void Awake ()
		{
			base.Awake ();

			buttonGo = cachedTransform.Find ("Button").gameObject;
			button = buttonGo.GetComponent<UIButton> ();
			button.onClick.Add (new EventDelegate (OnClickButton));

			// Starts with the button hidden.
			Stamina = 0;
		}

		protected void OnClickButton ()
		{
			TextPopup.Create ()
					.SetTitle ("復活")
					.SetText ("メンバーがスタミナを回復させようとしています\n復活しますか？")
					.SetPositive ("復活する", () => {
				// Model.User を更新
				Model.User.Instance.AddStamina (Stamina);
				Stamina = 0;
				Fragments.Pop (1);
			})
					.SetNegative ("キャンセル", () => {
				Fragments.Pop (1);
			}).PushTo ();

		}
		protected void OnDestroy ()
		{
			button.onClick.Remove (new EventDelegate (OnClickButton));
		}
	}
}
