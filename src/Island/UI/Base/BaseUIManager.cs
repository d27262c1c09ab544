/*
 * Finds the camp HUD's buttons and screen blocks in Awake. Start then makes each button push its
 * block, routes the pinterest menu's world map, friend and option events to their blocks, and
 * binds the unread mark to the gift count and the level-up popup to experience changes. Any object
 * not found stays null and its wiring is skipped.
 */
using System;
using UnityEngine;
using UniRx;
using Island.Model;

namespace Island.UI.Base
{
	/// <summary>
	/// The camp HUD: its buttons open the build, dream note, information, warehouse and world map screens; the
	/// level-up popup follows the experience, and the information button shows an unread mark.
	/// </summary>
	public class BaseUIManager : UIManager
	{
		protected UIButton build;
		protected UIButton info;
		protected UIButton dreamNote;
		protected UIButton warehouse;
		protected GameObject infoUnread;
		protected GameObject dreamNoteBalloon;
		protected PinterestMenu pinterestMenu;
		protected UserLevelUp levelup;
		protected IDisposable unreaddisposable;

		public AvatarEquipmentBlock avatarEquipmentBlock;
		public InformationBlock informationBlock;
		protected FacilityBuildBlock facilityBuildBlock;
		protected AbstractBlock dreamNoteBlock;
		protected AbstractBlock inventoryBlock;
		protected AbstractBlock worldMap;
		protected FriendListBlock friendListBlock;
		protected OptionMenu optionBlock;

		public UIButton buildButton { get { return build; } }
		public PinterestMenu PinterestMenu { get { return pinterestMenu; } }
		public UIButton infoButton { get { return info; } }
		public UIButton dreamNoteButton { get { return dreamNote; } }

		/// <summary>
		/// Every HUD lookup is an absolute scene path under this root; a renamed node leaves its
		/// field null.
		/// </summary>
		const string Hud = "UI Root/Camera/BaseUI/";

		static GameObject Find(string path) { return GameObject.Find(Hud + path); }

		static AbstractBlock Block(string name)
		{
			// Uses Transform.Find under the UI camera, which also returns inactive children,
			// whereas GameObject.Find and FindObjectOfType see only active objects; these blocks
			// can therefore be found while hidden.
			var block = GameObject.Find("UI Root/Camera").transform.Find(name);
			return block != null ? block.GetComponent<AbstractBlock>() : null;
		}

		/// <summary>
		/// Fetches any component type, not only buttons; Awake also uses it for the UserLevelUp
		/// popup.
		/// </summary>
		static T Button<T>(string path) where T : Component
		{
			var go = Find(path);
			return go != null ? go.GetComponent<T>() : null;
		}

		protected override void Awake()
		{
			base.Awake();
			build = Button<UIButton>("Build/Button");
			info = Button<UIButton>("Info/Button");
			dreamNote = Button<UIButton>("DreamNote/Button");
			warehouse = Button<UIButton>("Warehouse/Button");
			infoUnread = Find("Info/Unread");
			dreamNoteBalloon = Find("DreamNote/Balloon");
			levelup = Button<UserLevelUp>("UserLevelUp");
			pinterestMenu = FindObjectOfType<PinterestMenu>();

			avatarEquipmentBlock = FindObjectOfType<AvatarEquipmentBlock>();
			informationBlock = FindObjectOfType<InformationBlock>();
			facilityBuildBlock = FindObjectOfType<FacilityBuildBlock>();
			dreamNoteBlock = Block("DreamNoteBlock");
			inventoryBlock = Block("InventoryBlock");
			worldMap = Block("WorldMap");
			friendListBlock = FindObjectOfType<FriendListBlock>();
			optionBlock = FindObjectOfType<OptionMenu>();
		}

		protected virtual void Start()
		{
			Open(build, facilityBuildBlock);
			Open(info, informationBlock);
			Open(dreamNote, dreamNoteBlock);
			Open(warehouse, inventoryBlock);
			if (pinterestMenu != null) {
				pinterestMenu.OnWorldMap.Subscribe(_ => { if (worldMap != null) worldMap.PushTo(); }).AddTo(disposables);
				pinterestMenu.OnFriend.Subscribe(_ => { if (friendListBlock != null) friendListBlock.PushTo(); }).AddTo(disposables);
				pinterestMenu.OnOption.Subscribe(_ => { if (optionBlock != null) optionBlock.PushTo(); }).AddTo(disposables);
			}
			if (infoUnread != null) {
				infoUnread.SetActive(false);
				// The mark starts hidden and then follows GiftCount. This subscription is kept
				// apart from disposables so that DisposeNowInaCase can end it before the object is
				// destroyed.
				unreaddisposable = GlobalObject.Instance.GiftCount.Subscribe(n => infoUnread.SetActive(n > 0));
			}
			// Added in Start and removed in OnDestroy with the same method group, so the handler
			// is attached once per manager lifetime.
			if (levelup != null) Singleton<User>.Instance.OnChangeExp += levelup.InitAndShow;
		}

		void Open(UIButton button, IFragment block)
		{
			if (button == null) return;
			// The block is checked at click time, so a button whose block was not found stays
			// clickable but does nothing.
			button.AsClickObservable().Subscribe(_ => { if (block != null) block.PushTo(); }).AddTo(disposables);
		}

		/// <summary>
		/// Drops the unread-mark subscription if it is still there.
		/// </summary>
		public void DisposeNowInaCase()
		{
			if (unreaddisposable != null) {
				unreaddisposable.Dispose();
				// Clearing the field makes a second call, such as the one in OnDestroy, do
				// nothing.
				unreaddisposable = null;
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			DisposeNowInaCase();
			if (levelup != null) Singleton<User>.Instance.OnChangeExp -= levelup.InitAndShow;
		}
	}
}
