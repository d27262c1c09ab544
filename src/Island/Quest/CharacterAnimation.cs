/*
 * Plays a player character's animations through the base Animation class. Clips are registered
 * under fixed public names, and for some names the clip file depends on the character's sex.
 * Hand-held tools, such as the axe for HarvestTree, hang from the hand bones and are shown only
 * while their animation plays. Awake must run before LoadResources, because the tools are parented
 * to the hand bones Awake finds. SetSex must come before LoadResources, because AddClip reads the
 * sex when it picks each file. After that, the base class calls Begin, Impact and End, which
 * switch tools and effects on and off and play sounds keyed by PlayingName.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace Island.Quest {
	public class CharacterAnimation : Animation {
		/// <summary>
		/// These constants are the names under which clips are registered and played. Some equal
		/// the clip file name itself. Others are keys into GenderBasedMotions, which picks the real
		/// file.
		/// </summary>
		public const string Joy = "Joy";
		public const string Angry = "Angry";
		public const string WaveHand = "100331_Handwave";
		public const string Surprise = "Surprise";
		public const string Disappointed = "100531_Disappointed";
		public const string Question = "100631_Question";
		public const string Nod = "100731_Nod";
		public const string JointHandshake = "100831_HandShake";
		public const string SitHuggingKnee1 = "100933_SitHuggingKnee";
		public const string SitHuggingKnee2 = "100934_SitHuggingKnee";
		public const string SitHuggingKnee3 = "100935_SitHuggingKnee";
		public const string Orz1 = "101033_Orz";
		public const string Orz2 = "101034_Orz";
		public const string Orz3 = "101035_Orz";
		public const string Sleep1 = "101133_Sleep";
		public const string Sleep2 = "101134_Sleep";
		public const string Sleep3 = "101135_Sleep";
		public const string Clap1 = "Clap1";
		public const string Clap2 = "Clap2";
		public const string Clap3 = "Clap3";
		public const string JointHug = "101411_Hug2";
		public const string Stand = "Stand";
		public const string Walk = "Walk";
		public const string Run = "Run";
		public const string PickUp = "200431_PickUp";
		public const string HarvestFishing = "200531_Fishing";
		public const string HarvestTree = "200631_HarvestTree";
		public const string HarvestRock = "200731_HarvestRock";
		public const string HarvestSpear = "200831_HarvestSpear";
		public const string HarvestBowArrow = "200931_HarvestBowArrow";
		public const string GivePresent = "201031_GivePresent";
		public const string ReceivePresent = "201131_receivePresent";
		public const string CultivateField1 = "201233_cultivateField";
		public const string CultivateField2 = "201234_cultivateField";
		public const string CultivateField3 = "201235_cultivateField";
		public const string Alarmed = "Alarmed";
		public const string Construction = "201432_Construction";
		public const string Action = "201531_Action";
		public const string CrouchPickUpObject = "201631_CrouchPickUpObject";
		public const string StumbleFront = "StumbleFront";
		public const string StumbleBack = "StumbleBack";
		public const string DownBackwards1 = "201933_DownBackwards";
		public const string DownBackwards2 = "201934_DownBackwards";
		public const string DownBackwards3 = "201935_DownBackwards";
		public const string DownForwards1 = "202033_DownForwards";
		public const string DownForwards2 = "202034_DownForwards";
		public const string DownForwards3 = "202035_DownForwards";
		public const string Down1 = "202133_Down";
		public const string Down2 = "202134_Down";
		public const string Down3 = "202135_Down";
		public const string UseItemToDown = "202331_UseItemToDown";
		public const string Winning = "Winning";
		public const string LookUp = "300111_EventLookUP";
		public const string SurpriseLook = "300221_EventSurprisedLook";

		/// <summary>
		/// Maps a public motion name to its male and female file names. For example, Joy with a
		/// non-Man sex loads "Animations/Common/Player/100121_Joy_Girl", yet the clip is still
		/// registered as "Joy", so callers never pick the file themselves.
		/// </summary>
		protected static readonly Dictionary<string, Container> GenderBasedMotions = new Dictionary<string, Container>() {
			{ Joy, new Container("100111_Joy", "100121_Joy_Girl") },
			{ Angry, new Container("100211_Angry", "100221_Angry_Girl") },
			{ Surprise, new Container("100411_Surprise", "100421_Surprise_Girl") },
			{ Clap1, new Container("101213_Clap", "101223_Clap_Girl") },
			{ Clap2, new Container("101214_Clap", "101224_Clap_Girl") },
			{ Clap3, new Container("101215_Clap", "101225_Clap_Girl") },
			{ Stand, new Container("200112_Stand", "200122_Stand_Girl") },
			{ Walk, new Container("200212_Walk", "200222_Walk_Girl") },
			{ Run, new Container("200312_Run", "200322_Run_Girl") },
			{ Alarmed, new Container("201311_Alarmed", "201321_Alarmed_Girl") },
			{ StumbleFront, new Container("201711_stumblefront", "201721_stumblefront_Girl") },
			{ StumbleBack, new Container("201811_stumbleback", "201821_stumbleback_Girl") },
			{ Winning, new Container("202211_WinningMotion", "202221_WinningMotion_Girl") },
			{ LookUp, new Container("300111_EventLookUP", "300121_EventLookUP") },
		};

		/// <summary>
		/// Parent for spawned emotion effects, found by child name in Awake. It is null if the
		/// model has no "motionFx" child.
		/// </summary>
		protected Transform motionFxParent;
		/// <summary>
		/// Holds at most one spawned emotion effect at a time, because LoadEmotion destroys the old
		/// one before it spawns a new one.
		/// </summary>
		protected GameObject playingEmotion;
		/// <summary>
		/// Effect templates keyed by animation name, which LoadEmotion copies from.
		/// </summary>
		protected Dictionary<string, GameObject> emotions = new Dictionary<string, GameObject>();

		protected Transform rightHand;
		protected Transform leftHand;
		/// <summary>
		/// Maps an animation name to the tool objects shown while it plays. The bow animation has
		/// two objects, the bow and the arrow. Filled once in LoadResources, and every object
		/// starts inactive.
		/// </summary>
		protected Dictionary<string, GameObject[]> weapons = new Dictionary<string, GameObject[]>();
		/// <summary>
		/// Kept apart from the weapons map so Impact can hide only the arrow at release while the
		/// bow stays in hand.
		/// </summary>
		protected GameObject arrow;

		/// <summary>
		/// Read by AddClip during LoadResources, so changing it later does not swap clips that are
		/// already added.
		/// </summary>
		protected Sex sex = Sex.Man;

		protected override void Awake() {
			base.Awake();

			motionFxParent = transform.Find("motionFx");
			rightHand = SearchBone(myTransform, "loc_R_hand");
			leftHand = SearchBone(myTransform, "loc_L_hand");
		}

		/// <summary>
		/// Only stores the value, and nothing is reloaded. Call this before LoadResources.
		/// </summary>
		public void SetSex(Sex sex) {
			this.sex = sex;
		}

		public override void LoadResources() {
			base.LoadResources();

			AddClip(Joy);
			AddClip(Angry);
			AddClip(WaveHand);
			AddClip(Surprise);
			AddClip(Disappointed);
			AddClip(Question);
			AddClip(Nod);
			AddClip(JointHandshake);
			AddClip(SitHuggingKnee1);
			AddClip(SitHuggingKnee2);
			AddClip(SitHuggingKnee3);
			AddClip(Orz1);
			AddClip(Orz2);
			AddClip(Orz3);
			AddClip(Sleep1);
			AddClip(Sleep2);
			AddClip(Sleep3);
			AddClip(Clap1);
			AddClip(Clap2);
			AddClip(Clap3);
			AddClip(JointHug);
			AddClip(Stand);
			AddClip(Walk);
			AddClip(Run);
			AddClip(PickUp);
			AddClip(HarvestFishing);
			AddClip(HarvestTree);
			AddClip(HarvestRock);
			AddClip(HarvestSpear);
			AddClip(HarvestBowArrow);
			AddClip(GivePresent);
			AddClip(ReceivePresent);
			AddClip(CultivateField1);
			AddClip(CultivateField2);
			AddClip(CultivateField3);
			AddClip(Alarmed);
			AddClip(Construction);
			AddClip(Action);
			AddClip(CrouchPickUpObject);
			AddClip(StumbleFront);
			AddClip(StumbleBack);
			AddClip(DownBackwards1);
			AddClip(DownBackwards2);
			AddClip(DownBackwards3);
			AddClip(DownForwards1);
			AddClip(DownForwards2);
			AddClip(DownForwards3);
			AddClip(Down1);
			AddClip(Down2);
			AddClip(Down3);
			AddClip(UseItemToDown);
			AddClip(Winning);
			AddClip(LookUp);
			// Each name above must be either a real clip file name or a key in GenderBasedMotions,
			// or the bundle load looks up a file that does not match.
			AddClip (SurpriseLook);

			// weapons
			var bowArrow = Instantiate(Pool.LoadFromBundle<GameObject>("Prefabs/Common/600301_BowAndArrow")) as GameObject;
			var ax = LoadWeapon("Prefabs/Common/600101_Axe", rightHand);
			var pickaxe = LoadWeapon("Prefabs/Common/600201_Pickaxe", rightHand);
			var bow = LoadWeapon(bowArrow.transform.Find("bow").gameObject, leftHand);
			var arrow = LoadWeapon(bowArrow.transform.Find("arrow").gameObject, rightHand);
			var spear = LoadWeapon("Prefabs/Common/600401_Spear", rightHand);
			var rod = LoadWeapon("Prefabs/Common/600501_FishingRod", rightHand);

			this.arrow = arrow;
			Destroy(bowArrow);

			// Keys must match the names Begin sees in PlayingName. A second LoadResources call on
			// the same instance would throw ArgumentException on these duplicate keys.
			weapons.Add(HarvestTree, new GameObject[]{ax});
			weapons.Add(HarvestSpear, new GameObject[]{spear});
			weapons.Add(HarvestBowArrow, new GameObject[]{bow, arrow});
			weapons.Add(HarvestFishing, new GameObject[]{rod});
			weapons.Add(HarvestRock, new GameObject[]{pickaxe});
		}

		/// <summary>
		/// Builds the bundle path from the common prefix plus the chosen file name. It registers
		/// the clip under the public name, so Stand plays the right file for either sex.
		/// </summary>
		protected void AddClip(string name) {
			if (GenderBasedMotions.ContainsKey(name)) {
				myAnimation.AddClip(Pool.LoadFromBundle<AnimationClip>("Animations/Common/Player/" + GenderBasedMotions[name].Get(sex)), name);
			} else {
				myAnimation.AddClip(Pool.LoadFromBundle<AnimationClip>("Animations/Common/Player/" + name), name);
			}
		}

		/// <summary>
		/// Loads and instantiates a tool, then resets its local transform so it sits exactly at the
		/// bone's origin with unit scale. The tool stays inactive until ShowWeapon.
		/// </summary>
		protected GameObject LoadWeapon(string path, Transform parent) {
			var go = Pool.LoadFromBundle<GameObject>(path);
			var instance = Instantiate(go) as GameObject;

			instance.transform.parent = parent;
			instance.transform.localPosition = Vector3.zero;
			instance.transform.localScale = Vector3.one;
			instance.transform.localRotation = Quaternion.identity;

			instance.SetActive(false);
			return instance;
		}

		/// <summary>
		/// Same placement as the path overload, but it reuses an existing object instead of
		/// instantiating a new one.
		/// </summary>
		protected GameObject LoadWeapon(GameObject go, Transform parent) {
			go.transform.parent = parent;
			go.transform.localPosition = Vector3.zero;
			go.transform.localScale = Vector3.one;
			go.transform.localRotation = Quaternion.identity;

			go.SetActive(false);
			return go;
		}

		/// <summary>
		/// Does nothing when the name has no template, which leaves any effect already playing in
		/// place. A match replaces the current effect.
		/// </summary>
		protected void LoadEmotion(string name) {
			if (emotions.ContainsKey(name)) {
				UnloadEmotion();
				playingEmotion = Instantiate(emotions[name]) as GameObject;
				playingEmotion.transform.parent = motionFxParent;
			}
		}

		/// <summary>
		/// playingEmotion is not cleared here. Unity's null check treats a destroyed object as
		/// null, so later calls still skip it.
		/// </summary>
		protected void UnloadEmotion() {
			if (playingEmotion != null) {
				Destroy(playingEmotion);
			}
		}

		/// <summary>
		/// The empty check must run first, because Dictionary.ContainsKey throws on a null key.
		/// </summary>
		protected void ShowWeapon(string animationName) {
			if (!string.IsNullOrEmpty(animationName) && weapons.ContainsKey(animationName)) {
				foreach (var weapon in weapons[animationName]) {
					weapon.SetActive(true);
				}
			}
		}

		/// <summary>
		/// Goes over every tool set, so it does not need to know which animation showed them.
		/// </summary>
		protected void HideWeapon() {
			foreach (var wepons in weapons.Values) {
				foreach (var weapon in wepons) {
					if (weapon.activeSelf) {
						weapon.SetActive(false);
					}
				}
			}
		}

		protected override void Begin() {
			base.Begin();

			// Hiding everything first means a switch from HarvestTree to HarvestRock leaves only
			// the pickaxe visible.
			HideWeapon();

			ShowWeapon(PlayingName);
			LoadEmotion(PlayingName);

			// In the ClearMovie scene, tools and effects are still set, but no start sounds play.
			if (Application.loadedLevelName == "ClearMovie") {
				return;
			}

			switch(PlayingName) {
			case Clap1:
				SoundManager.Instance.PlaySE("Sounds/Common/SE/88");
				break;
			case Joy:
				SoundManager.Instance.PlaySE("Sounds/Common/SE/40");
				break;
			case Angry:
				SoundManager.Instance.PlaySE("Sounds/Common/SE/43");
				break;
			case Question:
				SoundManager.Instance.PlaySE("Sounds/Common/SE/51");
				break;
			case WaveHand:
				SoundManager.Instance.PlaySE("Sounds/Common/SE/47");
				break;
			case Disappointed:
				SoundManager.Instance.PlaySE("Sounds/Common/SE/46");
				break;
			case Surprise:
				SoundManager.Instance.PlaySE("Sounds/Common/SE/50");
				break;
			// Only the first variant of each down motion plays the fall sound. Variants 2 and 3
			// match no case and stay silent.
			case DownBackwards1:
			case DownForwards1:
			case Down1:
				SoundManager.Instance.PlaySE("Sounds/Quest/SE/39", 0.2f);
				break;
			case StumbleFront:
			case StumbleBack:
				SoundManager.Instance.PlaySE("Sounds/Quest/SE/8");
				break;
			case HarvestFishing:
				SoundManager.Instance.PlaySE("Sounds/Quest/SE/13", 0.6f);
				break;
			case JointHug:
				SoundManager.Instance.PlaySE("Sounds/Common/SE/90");
				break;
			}

		}

		/// <summary>
		/// Plays the hit sound at the contact moment of each harvest motion. For the bow, the arrow
		/// is hidden as it flies off, and End later hides the bow too.
		/// </summary>
		protected override void Impact() {
			base.Impact();

			switch(PlayingName) {
			case HarvestTree:
				SoundManager.Instance.PlaySE("Sounds/Quest/SE/14");
				break;
			case HarvestRock:
				SoundManager.Instance.PlaySE("Sounds/Quest/SE/15");
				break;
			case HarvestSpear:
				SoundManager.Instance.PlaySE("Sounds/Quest/SE/16");
				break;
			case HarvestBowArrow:
				SoundManager.Instance.PlaySE("Sounds/Quest/SE/17");
				arrow.SetActive(false);
				break;
			}
		}

		/// <summary>
		/// Tools are hidden when an animation ends. The emotion effect is not removed here, only
		/// when LoadEmotion replaces it.
		/// </summary>
		protected override void End() {
			base.End();
			HideWeapon();
		}

		/// <summary>
		/// A pair of file names. Get returns man only for Sex.Man, and woman for any other value.
		/// </summary>
		protected class Container {
			string man;
			string woman;

			public Container(string man, string woman) {
				this.man = man;
				this.woman = woman;
			}

			public string Get(Sex sex) {
				if (sex == Sex.Man) {
					return man;
				}

				return woman;
			}
		}
	}

	}
