/*
 * One slot in a slot set: it holds the item for the current set, becomes filled once when the drag
 * cursor enters it, and flies its icon into a box when the set is boxed. SetItem clears the filled
 * state for the next set, and the Over marker flags openings past the free limit.
 */
using DG.Tweening;
using UnityEngine;
using UniRx;
using System;

namespace Island.UI.Base
{
	public class SlotItem : MyMonoBehaviour
	{
		// 変数
		protected Island.Master.Item master;
		protected UISprite background;
		protected Icon icon;
		protected Transform itemIconTransform;
		protected GameObject over;
		/// <summary>
		/// Set only by ThrowIn and cleared only by SetItem; IntoBox leaves it true.
		/// </summary>
		protected bool isThrown = false;
		public bool IsThrown { get { return isThrown; } }
		/// <summary>
		/// Deactivated slots get a null item, so they never count as set.
		/// </summary>
		public bool IsSet { get { return master != null; } }
		public bool IsOver { get; private set; }

		protected override void Awake() {
			base.Awake();
			this.background = this.GetComponent<UISprite> ();
			this.icon = this.transform.Find ("Icon").GetComponent<Icon>();
			this.itemIconTransform = this.icon.transform;
			over = this.transform.Find ("Over").gameObject;
			this.SetNeedDiamond (false);
		}

		// アイテムをセットする
		public void SetItem( Island.Master.Item master ) 
		{
			this.master = master;
			this.isThrown = false;
			this.icon.Reset ();
		}

		// 車輪とスロットの当たり判定になったら呼ばれる
		// ドラッグカーソルに沿って動き回る車輪は当たり判定時にスロットへ向かう
		public bool ThrowIn() 
		{
			// A filled slot refuses a second fill, so each slot is counted at most once per set.
			if(this.isThrown) return false;

			SoundManager.Instance.PlaySE("Sounds/Base/SE/22");
			isThrown = true;
			// The icon starts at double size and shrinks to normal over 0.25 seconds.
			this.itemIconTransform.localScale = Vector3.one * 2.0f;
			this.itemIconTransform.DOScale (Vector3.one, 0.25f);
			this.icon.Render (this.master);
			return true;
		}

		// ボックスに向かって消える
		public IObservable<Unit> IntoBox ( SlotBox box )
		{
			// The move and the shrink both last 0.45 seconds. The returned observable follows only
			// the shrink, and on completion the icon returns to its resting position and scale for
			// the next set.
			this.itemIconTransform.DOMove (box.Position, 0.45f)
				.SetEase (Ease.InOutQuart)
				.OnComplete (() => {
				this.itemIconTransform.localPosition = new Vector3 (-28.0f, -26.0f, 0.0f);
				this.icon.Reset ();
			});
			this.itemIconTransform.localScale = Vector3.one;
			return this.itemIconTransform.DOScale (Vector3.zero, 0.45f)
				.SetEase (Ease.InOutQuart)
				.OnComplete (() => {
				this.itemIconTransform.localScale = Vector3.one;
			}).AsObservable ();
		}

		// スロットの表示
		public void Active() 
		{
			background.alpha = 1.0f;
		}

		// スロットの非表示
		public void Deactive() 
		{
			background.alpha = 0.0f;
		}

		// スロットは満杯になると追加でアイテムを流し込めなくなる（金でショートカットはできる）
		// 満杯になると表示を出して伝えるよ。
		public void SetNeedDiamond( bool isOver ) {
			// Slot uses IsOver to allow filling this slot only after every non-over set slot is
			// filled.
			over.SetActive (isOver);
			this.IsOver = isOver;
		}
	}
}
