/*
 * UI manager for a friend's base. It hides the diamond and coin buttons, asks for confirmation
 * before the home button returns to the base scene, shows level-up on experience changes, and
 * turns fever-time BGM and overlays on and off with the user's tension.
 */
using UnityEngine;
using System;
using UniRx;
using DG.Tweening;
using Island.Base;
using Island.Model;
using Island.Master;

namespace Island.UI.Base
{
	public class FriendBaseUIManager : UIManager
	{
		//-----------------------------------------------------------------------------
		// Control
		//-----------------------------------------------------------------------------
		protected UIButton home;
		protected UserLevelUp levelup;
		protected GameObject feverTimeText;
		protected GameObject feverTimeScreen;

		protected override void Awake()
		{
			base.Awake();
			home = GameObject.Find("UI Root/Camera/FriendBaseUI/Home/Button").GetComponent<UIButton>();
			
			levelup = GameObject.Find("UI Root/Camera/FriendBaseUI/UserLevelUp").GetComponent<UserLevelUp>();
			feverTimeText = GameObject.Find("UI Root/Camera/FriendBaseUI/FeverTimeText");
			feverTimeScreen = GameObject.Find("UI Root/Camera/FriendBaseUI/FeverTimeScreen");
			
			header.HideDiamondButton();
			header.HideCoinButton();
		}

		protected virtual void Start()
		{
			home.AsClickObservable().Subscribe(_ =>
			{
				TextPopup.Create()
					.SetTitle("キャンプに戻る")
					.SetText("キャンプに戻りますか？")
					.SetPositive("はい", () =>
					{
						SceneManager.Instance.ChangeToBaseScene();
					})
					.SetNegative("やっぱりやめる", () =>
					{
						Fragments.Pop();
					})
					.PushTo(true);
			})
				.AddTo(disposables);

			// Paired with the removal in OnDestroy so the user singleton stops calling into this
			// object.
			Singleton<User>.Instance.OnChangeExp += levelup.InitAndShow;
			
			(Singleton<User>.Instance.Tension.IsTensionMax.Value ?
					Singleton<User>.Instance.Tension.IsTensionMax.Skip(1) :
					Singleton<User>.Instance.Tension.IsTensionMax
			).Subscribe(isTensionMax =>
			{
				// When tension was already at max at Start, the subscription skips that current
				// value, so this block runs only on later changes.
				if (isTensionMax)
				{
					SoundManager.Instance.PushBGM("Sounds/Common/BGM/bgm_feavertime", 2f);
				}
				else if (SoundManager.Instance.currentBgm == "Sounds/Common/BGM/bgm_feavertime")
				{
					// Removes the fever BGM only when it is the one playing.
					SoundManager.Instance.RemoveBGM("Sounds/Common/BGM/bgm_feavertime");
				}
				feverTimeText.SetActive(isTensionMax);
				feverTimeScreen.SetActive(isTensionMax);
			})
				.AddTo(disposables);
			
			AbstractBlock.OnStackChanges.Subscribe(stackNum =>
				{
					// When the block stack empties while tension is at max, the fever BGM is
					// pushed back if it is not playing, and the fever screen shows; any open block
					// hides that screen.
					if (stackNum == 0 && Singleton<User>.Instance.Tension.IsTensionMax.Value && SoundManager.Instance.currentBgm != "Sounds/Common/BGM/bgm_feavertime")
					{
						SoundManager.Instance.PushBGM("Sounds/Common/BGM/bgm_feavertime", 2f);
					}
					feverTimeScreen.SetActive(stackNum == 0 && Singleton<User>.Instance.Tension.IsTensionMax.Value);
				})
				.AddTo(disposables);
		}

		protected override void OnDestroy ()
		{
			base.OnDestroy ();
			Singleton<User>.Instance.OnChangeExp -= levelup.InitAndShow;
		}
	}
}
