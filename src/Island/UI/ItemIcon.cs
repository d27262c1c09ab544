using System;
using UnityEngine;

namespace Island.UI
{
	/// <summary>
	/// An item's icon: its sprite (named after the item id) and the pair it shows.
	/// </summary>
	public class ItemIconBase : MyMonoBehaviour
	{
		protected ItemPair item;
		protected UISprite sprite;

		public ItemPair Item { get { return item; } }

		protected override void Awake()
		{
			base.Awake();
			var child = myTransform.Find("Sprite");
			sprite = child != null ? child.GetComponent<UISprite>() : GetComponent<UISprite>();
		}

		public virtual void Render(ItemPair item)
		{
			this.item = item;
			if (sprite != null) sprite.spriteName = item.item_id.ToString();
		}
	}

	/// <summary>
	/// An item icon with an amount label ("amount" or "amount/have", as DENOMINATOR_TYPE says).
	/// </summary>
	public class ItemIcon : ItemIconBase
	{
		public enum DENOMINATOR_TYPE { None, Warehouse }

		public DENOMINATOR_TYPE denomi_type = DENOMINATOR_TYPE.None;
		protected UILabel amount;

		protected override void Awake()
		{
			base.Awake();
			var label = myTransform.Find("Label");
			if (label != null) amount = label.GetComponent<UILabel>();
		}

		public override void Render(ItemPair item)
		{
			base.Render(item);
			if (amount == null) return;
			amount.text = denomi_type == DENOMINATOR_TYPE.Warehouse
				? string.Format("{0}/{1}", item.amount, GlobalObject.Instance.UserWarehouse.GetItemAmount(item.item_id))
				: item.amount.ToString();
		}
	}

	/// <summary>
	/// An item icon the player drags; OnDragModeEnd hears where it was let go.
	/// </summary>
	public class ItemIconDraggable : ItemIcon
	{
		public event Func<ItemIconDraggable, bool> OnDragModeEnd;

		Vector3 home;
		bool dragging;

		protected override void Awake()
		{
			base.Awake();
			var listener = UIEventListener.Get(myGameObject);
			listener.onPress = (go, pressed) => {
				if (pressed) {
					home = myTransform.localPosition;
					dragging = true;
				} else if (dragging) {
					dragging = false;
					myTransform.localPosition = home;
					if (OnDragModeEnd != null) OnDragModeEnd(this);
				}
			};
			listener.onDrag = (go, delta) => {
				if (dragging) myTransform.localPosition += new Vector3(delta.x, delta.y, 0f);
			};
		}

		/// <summary>
		/// Greys the icon out; it can no longer be dragged.
		/// </summary>
		public void Disable()
		{
			dragging = false;
			var collider = GetComponent<Collider>();
			if (collider != null) collider.enabled = false;
			if (sprite != null) sprite.color = Color.gray;
		}
	}
}
