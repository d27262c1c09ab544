/*
 * Lets the player pick an amount of one item to put in, from 0 to 999, on three digit reels, and
 * reports the choice through an event. A caller runs one of the Init overloads and then Show,
 * which sets the title and presets the reels. Update keeps OK enabled only for a valid amount. OK
 * raises OnInput for a fresh entry or OnChange when an earlier amount is being edited, then pops
 * the back stack.
 */
using UnityEngine;
using System.Collections.Generic;
using Island.Master;

namespace Island.UI.Base
{
	public class CombineInputPopup : Popup
	{
		//-----------------------------------------------------------------------------
		// Control
		//-----------------------------------------------------------------------------

		protected ItemIcon icon;
		protected UIButton btnOk;
		protected UIButton btnCancel;
		protected UILabel labelTitle;
		
		/// <summary>
		/// Amount already put in before this popup opened; 0 marks a new entry and decides which
		/// event putItem raises.
		/// </summary>
		int putAmount;
		
		protected Reel reel_1;
		protected Reel reel_10;
		protected Reel reel_100;	

		/// <summary>
		/// Upper limit on Value keyed by ObjLv; Update indexes it directly, so ObjLv must be 0 to
		/// 3.
		/// </summary>
		protected Dictionary<int, int> putLimit = new Dictionary<int, int>(){{0, 999}, {1, 10}, {2, 99}, {3, 999}};
		private int objLv;
		
		//-----------------------------------------------------------------------------
		// Event Handler
		//-----------------------------------------------------------------------------
		public delegate void OnInputHandler(CombineInputPopup inputPopup);
		public event OnInputHandler OnInput;
		public event OnInputHandler OnChange;
		
		//-----------------------------------------------------------------------------
		// Property
		//-----------------------------------------------------------------------------
		protected ItemPair currentItemPair;

		public ItemPair Item
		{
			get { return currentItemPair; }
		}
		
		public int Value
		{
			// The reels are decimal digits, so hundreds 2, tens 5 and ones 7 give 257.
			get { return reel_100.Value * 100 + reel_10.Value * 10 + reel_1.Value; }
		}
		
		//　差分
		public int Diff
		{
			// Change against the earlier amount: with putAmount 3 and Value 8 this is 5.
			get { return Value - putAmount; }
		}
		
		public int ObjLv
		{
			get { return objLv; }
			set { objLv = value; }
		}

		//-----------------------------------------------------------------------------
		// Monobehaviour
		//-----------------------------------------------------------------------------
		protected override void Awake()
		{
			base.Awake();

			icon = myTransform.Find("Frame/ItemIcon").GetComponent<ItemIcon>();
			btnOk = myTransform.Find("Frame/BtnOk").GetComponent<UIButton>();
			btnCancel = myTransform.Find("Frame/BtnCancel").GetComponent<UIButton>();
			labelTitle = myTransform.Find("Frame/PlateTitle/Label").GetComponent<UILabel>();
			reel_1 = myTransform.Find("Frame/Reel1").GetComponent<Reel>();
			reel_10 = myTransform.Find("Frame/Reel10").GetComponent<Reel>();
			reel_100 = myTransform.Find("Frame/Reel100").GetComponent<Reel>();
			
			EventDelegate.Add(btnOk.onClick, putItem);
			EventDelegate.Add(btnCancel.onClick, cancel);
		}

		protected void Update()
		{
			base.Update();
			
			// The warehouse amount plus what was already put in is the most that can be chosen:
			// with amount 5 and putAmount 3, Value 8 enables OK and 9 disables it.
			btnOk.isEnabled = currentItemPair.amount + putAmount >= Value;

			// Zero, or anything above the level's limit, also disables OK; for example 11 with
			// ObjLv 1, whose limit is 10.
			if (putLimit[objLv] < Value || Value == 0)
			{
				btnOk.isEnabled = false;
			}
		}
		
		//-----------------------------------------------------------------------------
		// Public Method
		//-----------------------------------------------------------------------------
		public void Init(ItemPair itemPair)
		{
			currentItemPair = itemPair;
			putAmount = 0;
		}

		public void Init(ItemPair itemPair, int putAmount)
		{
			currentItemPair = itemPair;
			this.putAmount = putAmount;
		}
		
		public override void Show(IStackable current, params System.Action[] callback)
		{
			base.Show(current, callback);
			
			// Reads currentItemPair, so an Init overload must run before Show.
			Item item = Island.Master.Item.Get(currentItemPair.item_id);
			labelTitle.text = string.Format("「{0}」を投入する", item.name);
			
			if (putAmount == 0)
			{
				reel_1.Reset();
				reel_10.Reset();
				reel_100.Reset();
			}
			else
			{
				// Splits the earlier amount into digits, so 257 sets the reels to 2, 5 and 7.
				reel_100.SetNumber((int) Mathf.Floor(putAmount / 100));
				reel_10.SetNumber((int) Mathf.Floor((putAmount % 100) / 10));
				reel_1.SetNumber((int) Mathf.Floor((putAmount % 100) % 10));
			}
			
			icon.Render(currentItemPair);
		}
		
		public void Hide(IStackable oneBefore, params System.Action[] callback)
		{
			base.Hide(oneBefore, callback);
		}
		
		protected void putItem()
		{
			if (putAmount == 0)
			{
				OnInput(this);
			}
			else if (putAmount > 0)
			{
				OnChange(this);
			}
			
			// With a negative putAmount neither event is raised, yet the popup is still popped.
			BackStack.Pop();
		}
		
		protected void cancel()
		{
			BackStack.Pop();
		}
	}
}
