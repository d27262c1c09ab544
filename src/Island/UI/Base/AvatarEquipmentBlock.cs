/*
 * Runs an avatar dressing screen. Awake wires the category buttons, the emote buttons and the
 * button that leads to the Esthetic scene, all found as children under the frame. Before each show
 * it wraps the user's avatar in an EquippedAvatar and copies its worn items into tempEquipped,
 * which it keeps in step with the avatar's Changes stream. It also builds one EquippedIcon per
 * equipment slot and creates the AvatarCamera that renders the character into a texture.
 * SelectType merges warehouse items with tempEquipped to fill a reusable pool of HangerIcon
 * entries for the chosen category. Before hiding it stops tracking changes, applies and saves the
 * avatar, then unloads unused assets.
 */
using UnityEngine;
using UniRx;
using System.Linq;
using System;
using System.Collections.Generic;
using Tuple = System.Tuple;
using System.Collections;

namespace Island.UI.Base {

public class AvatarEquipmentBlock : AbstractBlock {

	/// <summary>
	/// Maps each category to the item types listed and counted under it. Hat also covers FullFace
	/// and Tops also covers OnePiece, so a one-piece item appears in the Tops list and fills the
	/// Tops slot. Every category used by a button or slot must be a key here, or the indexer
	/// lookups in SelectType and GetItemIdByRelatedType throw.
	/// </summary>
	protected static readonly Dictionary<Island.Master.AvatarType, List<Island.Master.AvatarType>> TypeRelations =
		new Dictionary<Island.Master.AvatarType, List<Island.Master.AvatarType>> {
		{ Island.Master.AvatarType.Hat, new List<Island.Master.AvatarType> {
			Island.Master.AvatarType.Hat, Island.Master.AvatarType.FullFace } },
		{ Island.Master.AvatarType.Face, new List<Island.Master.AvatarType> {
			Island.Master.AvatarType.Face } },
		{ Island.Master.AvatarType.Tops, new List<Island.Master.AvatarType> {
			Island.Master.AvatarType.Tops, Island.Master.AvatarType.OnePiece } },
		{ Island.Master.AvatarType.Bottoms, new List<Island.Master.AvatarType> {
			Island.Master.AvatarType.Bottoms } },
		{ Island.Master.AvatarType.Shoes, new List<Island.Master.AvatarType> {
			Island.Master.AvatarType.Shoes } },
		{ Island.Master.AvatarType.Accessory, new List<Island.Master.AvatarType> {
			Island.Master.AvatarType.Accessory } },
	};

	protected AvatarCamera avatarCamera;
	protected UITexture texture;
	protected AvatarCameraTexture avatarCameraTexture;
	protected UIScrollView scrollView;
	protected UIGrid grid;
	protected Transform gridTransform;
	/// <summary>
	/// Pool of list entries. SelectType grows it to the largest count needed so far and hides any
	/// surplus entries instead of destroying them.
	/// </summary>
	protected List<HangerIcon> icons = new List<HangerIcon>();
	protected Dictionary<Island.Master.AvatarType, UIButton> typeButtons = new Dictionary<Island.Master.AvatarType, UIButton>();
	protected Dictionary<Island.Master.AvatarType, UILabel> typeLabels = new Dictionary<Island.Master.AvatarType, UILabel>();
	protected List<EquippedIcon> equippedIcons;
	protected Island.Model.EquippedAvatar avatar;
	protected IDisposable tempEquippedDisposable;
	/// <summary>
	/// Holds the worn items, captured on each show and adjusted by amount as the avatar changes.
	/// SelectType appends it to the warehouse items so that worn items stay listed.
	/// </summary>
	protected List<ItemPair> tempEquipped;
	protected GameObject noAvatarMessage;

	public override string Title {
		get {
			return "服を着替えよう";
		}
	}

	public override string BackButtonLabel {
		get {
			return "決定";
		}
	}

	protected override void Awake() {
		base.Awake();

		// Each child under Frame/Selector/Types must be named exactly after an AvatarType member,
		// or Enum.Parse throws. Two children with the same name make Dictionary.Add throw.
		Enumerable.Range(0, frame.Find("Frame/Selector/Types").childCount)
			.Select(i => frame.Find("Frame/Selector/Types").GetChild(i))
			.Do(t => {
				UIButton button = t.GetComponent<UIButton>();
				Island.Master.AvatarType type = (Island.Master.AvatarType) Enum.Parse(typeof(Island.Master.AvatarType), t.name);
				EventDelegate.Add(button.onClick, () => SelectType(type));
				typeButtons.Add(type, button);
				typeLabels.Add(type, button.transform.Find("Label").GetComponent<UILabel>());
			});

		texture = frame.Find("Frame/View/Avatar").GetComponent<UITexture>();
		avatarCameraTexture = texture.GetComponent<AvatarCameraTexture>();
		scrollView = frame.Find("Frame/Selector/List/Container/ScrollView").GetComponent<UIScrollView>();
		grid = frame.Find("Frame/Selector/List/Container/ScrollView/Grid").GetComponent<UIGrid>();
		gridTransform = grid.transform;
		noAvatarMessage = frame.Find("Frame/Selector/List/Container/NoAvatarMessage").gameObject;

		// Shared by every emote handler: it holds the name of the emote now playing. A second tap
		// on the same button is ignored until the animation's observable emits and clears the
		// name, while a tap on a different emote starts that emote at once.
		string namePlayAnime = null;
		Enumerable.Range(0, frame.Find("Frame/View/Emotions").childCount)
			.Select(i => frame.Find("Frame/View/Emotions").GetChild(i))
			.Do(t => {
				t.GetComponent<UIButton>().AsClickObservable()
					.Subscribe(button => {
						string[] anmNames = null;
						switch (t.name) {
							case "Joy":
								anmNames = new string[] { "Joy" };
								break;
							case "Angry":
								anmNames = new string[] { "Angry" };
								break;
							case "Handwave":
								anmNames = new string[] { "100331_Handwave" };
								break;
							case "Clap":
								// Clap passes three animation names in one array, while every
								// other emote passes one.
								anmNames = new string[] { "Clap1", "Clap2", "Clap3" };
								break;
							case "Sad":
								anmNames = new string[] { "100531_Disappointed" };
								break;
						}
						if (namePlayAnime != t.name) {
							namePlayAnime = t.name;
							// avatarCamera is only created in PrepareFromBeforeShow, so these
							// handlers depend on that having run before a tap.
							avatarCamera.Character.Animate(anmNames, true)
								.Subscribe(x => {
									namePlayAnime = string.Empty;
								});
						}
					})
					.AddTo(disposables);
			});

		frame.Find("Frame/View/Esthetic").GetComponent<UIButton>().AsClickObservable()
			.Subscribe(_ => {
				// The popup is pushed only after the tutorial explanation emits. Both popup
				// buttons pop it with Fragments.Pop(1), and only the positive one goes on to
				// change the scene.
				Island.Tutorial.Kinou.Explain(Island.Tutorial.Setsumei.esthetic, true)
					.Subscribe(() => {
						TextPopup.Create()
							.SetTitle("外見変更について")
							.SetText("外見変更で性別を変更する場合は顔パーツの変更も含めて200ダイヤを消費します。性別を変更しない場合には変更した顔パーツごとにダイヤを消費します。")
							.SetPositive("はい", () => {
								Fragments.Pop(1);
								SceneManager.Instance.ChangeToEstheticScene();
							})
							.SetNegative("やっぱりやめる", () => {
								Fragments.Pop(1);
							})
							.PushTo(true);
					});
			})
			.AddTo(disposables);
	}

	protected override IObservable<Unit> PrepareFromBeforeShow() {
		SoundManager.Instance.PushBGM("Sounds/Base/BGM/bgm_avatar", 2f);
		// The wrapper is created once and reused across shows, so the equipped icons and the
		// camera, which both hold it, stay bound to the same object.
		if (avatar == null) {
			avatar = new Island.Model.EquippedAvatar(Singleton<Island.Model.User>.Instance.user_info.avatar);
		}
		tempEquipped = avatar.GetEquippedItemList();
		// unEquipped ids are decremented through Single, which throws unless the id appears
		// exactly once in tempEquipped. Equipped ids are incremented, and a pair starting at 0 is
		// added if the id is missing. For example, equipping item 7 when it is unlisted adds
		// (7,0), which becomes (7,1); removing it later leaves (7,0) in the list.
		tempEquippedDisposable = avatar.Changes
			.Subscribe(info => {
				foreach (var item_id in info.unEquipped) {
					ItemPair pair = tempEquipped.Single(i => i.item_id == item_id);
					pair.amount--;
				}
				foreach (var item_id in info.equipped) {
					ItemPair pair = tempEquipped.SingleOrDefault(i => i.item_id == item_id);
					if (pair == null) {
						pair = new ItemPair(item_id, 0);
						tempEquipped.Add(pair);
					}
					pair.amount++;
				}
			});
		// Also disposed explicitly in PrepareToBeforeHide, so each show's subscription ends on
		// hide rather than stacking.
		tempEquippedDisposable.AddTo(disposables);

		if (equippedIcons == null) {
			// Built only on the first show, one icon per child under Frame/View/Equipments. Each
			// child is named after an AvatarType that must also be a key of TypeRelations.
			equippedIcons = Enumerable.Range(0, frame.Find("Frame/View/Equipments").childCount)
				.Select(i => frame.Find("Frame/View/Equipments").GetChild(i))
				.Select(t => new EquippedIcon(t, (Island.Master.AvatarType) Enum.Parse(typeof(Island.Master.AvatarType), t.name), avatar))
				.Do(icon => icon.AddTo(disposables))
				.ToList();
		}
		// The icons persist between shows, so each one is re-rendered from the avatar on every
		// show.
		equippedIcons.Do(icon => icon.Reload());

		if (avatarCamera == null) {
			avatarCamera = AvatarCamera.Create(avatar.Looks, avatar, 500);
			avatarCameraTexture.Init(avatarCamera);
			avatarCamera.Texture
				.Subscribe(t => {
					texture.mainTexture = t;
					texture.width = t.width;
					texture.height = t.height;
				})
				.AddTo(disposables);
		}

		return base.PrepareFromBeforeShow();
	}

	protected override IObservable<Unit> Show(bool fromBefore) {
		// Only the fromBefore path resets the list to the Hat category, and it does so after the
		// base show emits.
		if (fromBefore) {
			return base.Show(fromBefore)
				.Do(_ => {
					SelectType(Island.Master.AvatarType.Hat);
				});
		}
		else {
			return base.Show(fromBefore);
		}
	}

	/// <summary>
	/// Steps run in order: pop the BGM, stop tracking changes, call ApplyToMaster, then Save the
	/// user's avatar. Asset unloading waits until the save emits.
	/// </summary>
	protected override IObservable<Unit> PrepareToBeforeHide() {
		SoundManager.Instance.PopBGM();
		tempEquippedDisposable.Dispose();
		avatar.ApplyToMaster();
		return Singleton<Island.Model.User>.Instance.user_info.avatar.Save()
			.Select(_ => Unit.Default)
			.SelectMany(_ => Observable.FromCoroutine<Unit>(observer => UnloadAssets(observer)));
	}

	/// <summary>
	/// Yields on UnloadUnusedAssets, then emits one Unit and completes so the hide sequence can
	/// continue.
	/// </summary>
	protected IEnumerator UnloadAssets(IObserver<Unit> observer) {
		yield return Resources.UnloadUnusedAssets();
		observer.OnNext(Unit.Default);
		observer.OnCompleted();
	}

	/// <summary>
	/// One slot in the equipped strip. It re-renders on every avatar change, and a click while an
	/// item is worn removes that item from the avatar.
	/// </summary>
	public class EquippedIcon : IDisposable {
		private Island.Model.EquippedAvatar avatar;
		private CompositeDisposable disposables = new CompositeDisposable();
		private Transform myTransform;
		private GameObject myGameObject;
		private GameObject remove;
		private Icon icon;
		private Island.Master.AvatarType type;

		public EquippedIcon(Transform t, Island.Master.AvatarType type, Island.Model.EquippedAvatar avatar) {
			myTransform = t;
			myGameObject = myTransform.gameObject;
			this.avatar = avatar;
			this.type = type;
			remove = myTransform.Find("Remove").gameObject;
			icon = myTransform.Find("Icon").GetComponent<Icon>();
			avatar.Changes
				.Subscribe(change =>
					Render()
				).AddTo(disposables);
			// An id of 0 means the slot is empty, so clicking an empty slot does nothing.
			myGameObject.GetComponent<UIButton>().AsClickObservable()
				.Select(_ => GetItemIdByRelatedType())
				.Where(item_id => item_id != 0)
				.Subscribe(item_id => {
					avatar.Remove(item_id);
				}).AddTo(disposables);
		}

		public void Reload() {
			Render();
		}

		public void Dispose() {
			disposables.Dispose();
		}

		protected void Render() {
			int item_id = GetItemIdByRelatedType();
			if (item_id != 0) {
				icon.Render(Island.Master.Item.Get(item_id));
				remove.SetActive(true);
			}
			else {
				icon.Reset();
				remove.SetActive(false);
			}
		}

		/// <summary>
		/// Queries every related type and keeps the non-zero ids. SingleOrDefault returns 0 when
		/// nothing is worn and throws if two related types are filled at once, such as Hat and
		/// FullFace.
		/// </summary>
		protected int GetItemIdByRelatedType() {
			return TypeRelations[type]
				.Select(relatedType => avatar.GetItemIdByType(relatedType))
				.Where(item_id => item_id != 0)
				.SingleOrDefault();
		}
	} // EquippedIcon

	/// <summary>
	/// Disables the chosen button and makes its label white, while the other buttons are enabled
	/// with brown labels. It then lists avatar items from the warehouse together with tempEquipped,
	/// keeping those whose sex matches the user's or equals 3. The list is normalized, filtered to
	/// this category's related types and sorted by item id.
	/// </summary>
	protected void SelectType(Island.Master.AvatarType type) {
		foreach (var pair in typeButtons) {
			pair.Value.isEnabled = pair.Key != type;
			typeLabels[pair.Key].color = pair.Key != type ? new Color(0.4f, 0.2f, 0f) : Color.white;
		}
		ItemPair[] pairs = GlobalObject.Instance.UserWarehouse.GetIntegratedItemList(false)
			.Where(item => Island.Master.Item.Get(item.item_id).Avatar != null)
			.Concat(tempEquipped)
			.Where(item => {
				var sex = Island.Master.Item.Get(item.item_id).Avatar.sex;
			return sex == Singleton<Island.Model.User>.Instance.user_info.looks.sex || sex == 3;
			})
			.GetNormalizedPairs()
			.Where(item => TypeRelations[type].Contains(Island.Master.Item.Get(item.item_id).Avatar.avatar_type))
			.OrderBy(item => item.item_id)
			.ToArray();
		int needCount = pairs.Length;
		// Creates only the shortfall: with 5 entries and 8 needed it adds 3. With 3 needed,
		// entries 3 and 4 are hidden.
		if (icons.Count < needCount) {
			for (int i = 0, loop = needCount - icons.Count; i < loop; i++) {
				HangerIcon newIcon = HangerIcon.Create(gridTransform);
				newIcon.SetAvatarModel(avatar);
				icons.Add(newIcon);
			}
		}
		for (int i = 0; i < icons.Count; i++) {
			HangerIcon icon = icons[i];
			if (i < needCount) {
				ItemPair pair = pairs[i];
				icon.Show();
				icon.Init(pair.item_id);
				icon.StopAnimation();
			}
			else {
				icon.Hide();
			}
		}

		// Reposition
		grid.Reposition();
		// The grid is repositioned first so that the scroll reset works on the new layout.
		scrollView.ResetPositionOnNextUpdate(2);

		noAvatarMessage.SetActive(pairs.Length == 0);
	}

	/// <summary>
	/// Equips the item only if the warehouse can consume one unit of it. Otherwise nothing changes.
	/// </summary>
	protected void SelectAvatar(int item_id) {
		ItemPair target = new ItemPair(item_id, 1);
		if (GlobalObject.Instance.UserWarehouse.CanConsumeItem(target)) {
			avatar.Equip(item_id);
		}
	}

} // AvatarEquipmentBlock

} // namespace Island.UI.Base
