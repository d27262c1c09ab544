/*
 * Base-camp UI manager for the tutorial. It re-exposes the base class's buttons and blocks as
 * public members. During Awake it swaps the scene's FacilityBuildBlock for a
 * TutorialFacilityBuildBlock. Start reads the current tutorial step and, for the three hut steps,
 * switches off the main buttons. The third hut step then re-enables the avatar block and hides the
 * friend list and options. Steps outside those three leave the UI as the base class set it. The
 * public Enable methods toggle each button individually.
 */
using UnityEngine;
using Island.UI.Base;
using Island.UI;
using static Island.Model.Content;
using UniRx;
using Island.Master;

namespace Island.Tutorial
{
    public class TutorialBaseUIManager : BaseUIManager
    {
        public new UIButton buildButton { get { return build; } }
        public new Island.UI.PinterestMenu PinterestMenu { get { return pinterestMenu; } }
        public new UIButton infoButton { get { return info; } }
        public new UIButton dreamNoteButton { get { return dreamNote; } }
        public new AvatarEquipmentBlock avatarEquipmentBlock { get { return base.avatarEquipmentBlock; } }
        public new InformationBlock informationBlock { get { return base.informationBlock; } }

        /// <summary>
        /// Searches the scene on every access and yields null when no TutorialGridContentHome
        /// exists.
        /// </summary>
        public TutorialGridContentHome gridContentHome { get { return FindObjectOfType<TutorialGridContentHome>(); } }
        public TutorialFacilityBuildBlock tutorialFacilityBuildBlock {get; private set;}

        protected override void Awake()
        {
            //元の関数には処理が書いてある
            base.Awake();
            // Adds the tutorial subclass to the same GameObject and removes the original at once,
            // so only one build block remains. It then runs the new block's awake by hand and
            // points the base field at it. The flag in the subclass's Awake keeps a second call
            // from repeating base setup.
            FacilityBuildBlock _tutorialfacilityBuildBlock = FindObjectOfType<Island.UI.Base.FacilityBuildBlock>();
            tutorialFacilityBuildBlock = _tutorialfacilityBuildBlock.gameObject.AddComponent<TutorialFacilityBuildBlock>();
            DestroyImmediate(_tutorialfacilityBuildBlock);
            tutorialFacilityBuildBlock.nanchatteAwake();
            facilityBuildBlock = tutorialFacilityBuildBlock;
        }

        protected override void Start()
        {
            base.Start();
            switch (GameManager.TutorialStateNo)
            {
                case TutorialState.BaseCampKoya1:
                    StartKoya1();
                    break;
                case TutorialState.BaseCampKoya2:
                    StartKoya2();
                    break;
                case TutorialState.BaseCampKoya3:
                    StartKoya3();
                    break;
                //チュートリアルが済んでるはずでnoneはくる
                default:
                    break;
            }
        }
        #region なんだろな...
        private void StartKoya1()
        {
            // Stops the unread-info subscription and hides its badge for this step.
            unreaddisposable.Dispose();
            unreaddisposable = null;
            infoUnread.SetActive(false);
            EnableAll(false);
        }
        private void StartKoya2()
        {
            unreaddisposable.Dispose();
            unreaddisposable = null;
            infoUnread.SetActive(false);
            EnableAll(false);
        }

        private void StartKoya3()
        {
            // Starts from every button off, then shows only the avatar block; the unread badge is
            // left untouched here.
            EnableAll(false);
            avatarEquipmentBlock.transform.Enable(true);
            friendListBlock.transform.Enable(false);
            optionBlock.transform.Enable(false);
        }
        #endregion

        public void EnableAll(bool isenable)
        {
            EnableDreamnoteButton(isenable);
            EnableInfoButton(isenable);
            EnablePinterestButton(isenable);
            EnableBuildButton(isenable);
        }
        public void EnableBuildButton(bool isenable)
        {
            build.transform.Enable(isenable);
        }
        public void EnableDreamnoteButton(bool isenable)
        {
            dreamNote.transform.Enable(isenable);
            dreamNoteBalloon.SetActive(isenable);
        }
        public void EnableInfoButton(bool isenable)
        {
            info.transform.Enable(isenable);
        }

        public void EnablePinterestButton(bool isenable)
        {
            pinterestMenu.transform.Enable(isenable);
        }
    }
}
