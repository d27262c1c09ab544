/*
 * Sets up the appearance-change screen. Awake finds the age and diamond blocks, and Start starts
 * the background music, creates a fresh UserInfo, wires the Next button and enters StateSelectSex.
 * The main camera is switched off while the age block prepares to show and switched back on as it
 * hides.
 */
using Island;
using Island.Register;
using Island.UI;
using Island.Model;
using UnityEngine;
using Island.UI.Register;

namespace Island.Esthetic {
	public class EstheticManager : RegisterManager  {
		private SelectAgeBlock selectAgeBlock;
		private DiamondListBlock diamondListBlock;

		protected void Awake(){
			// Awake runs before Start, so both blocks are already found when Start sets their
			// backgrounds and callbacks.
			selectAgeBlock = FindObjectOfType<SelectAgeBlock> ();
            diamondListBlock = FindObjectOfType<DiamondListBlock>();
		}

		protected override void Start ()
		{
            SoundManager.Instance.PushBGM("Sounds/Base/BGM/bgm_avatar", 2f);
            userInfo = new UserInfo ();
            EventDelegate.Add(GameObject.Find("Next").GetComponent<UIButton>().onClick, delegate ()
            {
                Next();
                SoundManager.Instance.PlaySE("Sounds/Common/SE/3");
            });
            var mainCam = Camera.main;
            selectAgeBlock.Background = TextureBg.BgType.None;
            diamondListBlock.Background = TextureBg.BgType.None;
            selectAgeBlock.OnPrepareFromBeforeShow = () => mainCam.enabled = false;
			selectAgeBlock.OnPrepareToBeforeHide = () => mainCam.enabled = true;

            ChangeState (new StateSelectSex (userInfo), true);
		}
	}
}
