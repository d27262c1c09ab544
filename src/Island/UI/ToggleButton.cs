/*
 * A two-state button that shows its "On" child while on and its "Off" child while off, raising
 * OnTap each time it is clicked.
 */
using UnityEngine;

namespace Island.UI
{
	public class ToggleButton : MonoBehaviour
	{
		// イベントハンドラのデリゲート型を宣言する。
		public delegate void OnTouchHandler(ToggleButton tgl);

		// デリゲート型の Event 変数を宣言する。
		public event OnTouchHandler OnTap;

		// OnとOffの画像を入れるゲームオブジェクト
		private GameObject OnGo;
		private GameObject OffGo;

		// Toggle状態を管理する
		private bool isOn = false;

		// ボタンのステータス
		public bool IsOn
		{
			get
			{
				return isOn;
			}
			// Setting IsOn from code only swaps the images and does not raise OnTap.
			set
			{
				isOn = value;
				SetToggle();
			}
		}

		void Awake ()
		{
			// メンバを取得
			OnGo = transform.Find("On").gameObject;
			OffGo = transform.Find("Off").gameObject;
		}

		/// <summary>
		/// The state is flipped and the images swapped before OnTap runs, so handlers read the new
		/// IsOn.
		/// </summary>
		void OnClick ()
		{
			isOn = !isOn;
			SetToggle();
			// 値を設定してOnTapイベントを発行
			OnTap(this);
		}

		void SetToggle ()
		{
			OnGo.SetActive(isOn);
			OffGo.SetActive(!isOn);
		}
	}
};
