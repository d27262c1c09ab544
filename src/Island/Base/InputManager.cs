/*
 * Routes touch gestures on the island base scene into one of four modes, chosen when a touch
 * starts: moving the selected grid content, harvesting farms, collecting trash or panning the
 * camera. A long tap on a movable facility, or a selection from the FacilityBuildDetailBlock,
 * makes a GridContent the single dragContent. It stays selected until a tap commits it, a cancel
 * drops it or a new drag replaces it. Committing adds it to the grid and then builds, restores or
 * ends the move according to its state; a failed add cancels it. Menu and popup events for rotate,
 * store, upgrade, yes and no lead back into these same drag methods.
 */
using System;
using UnityEngine;
using UniRx;
using System.Linq;
using Island.Model;
using Island.UI.Base;
using Island.UI;

namespace Island.Base {
    public class InputManager : AbstractInputManager {

        /// <summary>
        /// Invoked with the confirm popup right after OnUpgrade pushes it; cleared in OnDestroy.
        /// </summary>
        public Action<BuildConfirmPopup> onUpgradePopupAppear;

        /// <summary>
        /// Set on the first camera move of a touch so that UnselectContent runs at most once per
        /// gesture; reset in OnTouchStart.
        /// </summary>
        private bool dragged;
        /// <summary>
        /// Chosen in OnTouchStart and read by OnTouchMove and OnTouchEnd; DragGridContentStart also
        /// sets it to MoveContent, so a long tap switches the ongoing touch into content dragging.
        /// </summary>
        private DragMode dragMode = DragMode.None;
        /// <summary>
        /// Content tinted with the touching color for the current touch; only set while nothing is
        /// being dragged, and restored in OnTouchEnd.
        /// </summary>
        private GridContent touchContent;
        /// <summary>
        /// The one content being moved or placed, or null when none; touching it starts MoveContent
        /// mode and a tap commits it.
        /// </summary>
        private GridContent dragContent;
        private FacilityBuildDetailBlock facilityBuildDetailBlock;

        protected override void Awake() {
            base.Awake();
            // Looked up once here; Delegates subscribes to its OnSelect, so it must be in the
            // scene before Delegates reports success.
            facilityBuildDetailBlock = FindObjectOfType<FacilityBuildDetailBlock>();
        }

        protected override void Start() {
            base.Start();
            // Delegates runs again on every LoadProgress emission; the emitted tuple is ignored.
            FindObjectOfType<BaseEntryPoint>().LoadProgress.Subscribe(tuple => Delegates()).AddTo(disposables);
        }

        #region Delegates

        public override bool Delegates() {
            bool ret = base.Delegates();
            if (ret) {
                // Each selection is delayed by one second before the content is created; Item1 is
                // the store flag and Item2 the model.
                facilityBuildDetailBlock.OnSelect.Delay(TimeSpan.FromSeconds(1)).Subscribe(tuple => {
                    OnPrepareBuildingFacility(tuple.Item1, tuple.Item2);
                }).AddTo(disposables);
            }
            return ret;
        }

        protected override bool DelegateEasyTouch() {
            bool ret = base.DelegateEasyTouch();
            if (ret) {
                // The long-tap handler is added only when the base registration succeeds, matching
                // the removal in UnDelegateEasyTouch.
                EasyTouch.On_LongTapStart += OnFacilityLongTapStart;
            }
            return ret;
        }

        protected override bool UnDelegateEasyTouch() {
            bool ret = base.UnDelegateEasyTouch();
            if (ret) {
                EasyTouch.On_LongTapStart -= OnFacilityLongTapStart;
            }
            return ret;
        }

        #endregion

        #region Touch

        /// <summary>
        /// Modes are tried in priority order: touching the dragged content, then a harvestable
        /// farm, then trash, otherwise the camera. For example, with nothing dragged, touching a
        /// farm that has a recipe in status 2 selects HarvestFarm and harvests at once.
        /// </summary>
        protected override void OnTouchStart(Gesture gesture) {
            touchContent = null;
            dragged = false;
            dragMode = DragMode.None;

            GridContent target = GetHitGridContentFar(gesture.position);
            // Every hit on the Object layer is checked, so the dragged content counts even when
            // GetHitGridContentFar returns some other content at that point.
            var selectedContentTouched = dragContent != null && BaseCamera.Instance.RaycastAll("Object", gesture.position).Any((hit) => hit.collider.gameObject == dragContent.gameObject);
            // A farm is harvestable when any user recipe whose user_obj_id equals its id has
            // status 2.
            var harvestTarget = !selectedContentTouched && target != null && target.Model.Type == Content.FacilityType.Farm && GlobalObject.Instance.UserRecipeModel
                .Where((Recipe r) => r.user_obj_id == target.Model.id).Any((Recipe r) => r.status == 2);
            var checkForCollectTrash = !selectedContentTouched && !harvestTarget && target != null && target.Model.Type == Content.FacilityType.Trash;
            if (dragContent == null && target != null) {
                touchContent = target;
                touchContent.ChangeToTouchingColor();
            }
            if (selectedContentTouched) {
                dragMode = DragMode.MoveContent;
            } else if (harvestTarget) {
                dragMode = DragMode.HarvestFarm;
                // Harvesting on touch start covers a plain tap; OnTouchMove then harvests each
                // farm the finger passes over.
                Harvest(gesture.position);

            } else if (checkForCollectTrash) {
                dragMode = DragMode.CollectTrash;
            } else {
                dragMode = DragMode.MoveCamera;
                BaseCamera.Instance.DragStart(gesture);
            }
        }

        protected override void OnTouchMove(Gesture gesture) {
            switch (dragMode) {
            case DragMode.MoveContent:
                DragGridContentMove(gesture.position);
                break;
            case DragMode.HarvestFarm:
                Harvest(gesture.position);
                break;
			case DragMode.CollectTrash:
				CollectTrash(gesture);
				break;
            case DragMode.MoveCamera:
                BaseCamera.Instance.Drag(gesture);
                // Only the first camera move of a touch unselects content, and only when no drag
                // is active, so panning leaves a dragged content selected.
                if (!dragged) {
                    dragged = true;
                    if (dragContent == null) {
                        UnselectContent();
                    }
                }
                break;
            }
        }

        protected override void OnTouchEnd(Gesture gesture) {
            if (touchContent != null) {
                touchContent.ChangeToDefaultColor();
            }
            // Only camera mode needs an end call; the other modes act on each move.
            switch (dragMode) {
            case DragMode.MoveCamera:
                BaseCamera.Instance.DragEnd(gesture);
                break;
            }
        }

        /// <summary>
        /// With a drag active, a tap commits it only in the Default, Building, Upgrading or Moving
        /// states; in other states, such as the prepare states, the tap is ignored and the menu
        /// decides. Base tap handling runs only when nothing is dragged.
        /// </summary>
        protected override void OnTap(Gesture gesture) {
            if (dragContent != null) {
                switch (dragContent.Model.State) {
                case Content.FacilityState.Default:
                case Content.FacilityState.Building:
                case Content.FacilityState.Upgrading:
                case Content.FacilityState.Moving:
                    DragGridContentEnd(dragContent);
                    break;
                default:
                    break;
                }
            } else {
                base.OnTap(gesture);
            }
        }

        private void Harvest(Vector2 screenPosition) {

            GridContent target = GetHitGridContentFar(screenPosition);
            if (target != null && target.Model.Type == Content.FacilityType.Farm) {
                // A content of type Farm is cast directly to GridContentFarm.
                GridContentFarm farm = target as GridContentFarm;
                farm.Harvest();
            }
        }

        private void CollectTrash(Gesture gesture) {
            var target = GetHitGridContentFar(gesture.position);
            // The as-cast gives null for any content that is not a GridContentTrash, so those are
            // skipped.
            var trash = target as GridContentTrash;
            if (trash != null) {
                trash.RemoveTrashEvent(gesture);
            }
        }

        #endregion Touch

        #region Drag Grid

        /// <summary>
        /// An existing drag is resolved first: a pending build or restore placement is cancelled
        /// rather than committed, while any other state is committed through DragGridContentEnd.
        /// </summary>
        private void DragGridContentStart(GridContent content) {
            if (dragContent != null) {
                switch (dragContent.Model.State) {
                case Content.FacilityState.PrepareForBuilding:
                case Content.FacilityState.PrepareForRestore:
                    DragGridContentCancel(dragContent);
                    break;
                default:
                    DragGridContentEnd(dragContent);
                    break;
                }
            }
            dragMode = DragMode.MoveContent;
            
            dragContent = content;
            dragContent.DragStart();
            SelectContent(dragContent);
        }

        private void DragGridContentMove(Vector2 screenPosition) {
            if (dragContent == null) {
                return;
            }
            // The content follows the point where the ray meets the Ground layer; with no ground
            // hit it stays where it is.
            RaycastHit hit = new RaycastHit();
            if (!BaseCamera.Instance.RaycastThrough("Ground", screenPosition, out hit)) {
                return;
            }
            grid.MoveContentToPosition(dragContent, hit.point);
        }

        /// <summary>
        /// Works on dragContent; the content argument is only passed to the grid removal and the
        /// cancel.
        /// </summary>
        private void DragGridContentEnd(GridContent content) {
            if (dragContent != null) {
                Reason.CanNotAddContent reason = Reason.CanNotAddContent.None;
                // On failure AddToGrid gives the reason, which is shown before the drag is
                // cancelled.
                if (dragContent.AddToGrid(out reason)) {
                    switch (dragContent.Model.State) {
                    case Content.FacilityState.PrepareForBuilding:
                        // If the build cannot start, a notice is shown, the grid reference is
                        // removed and the drag is cancelled.
                        if (!dragContent.BuildStart()) {
                            MessageNotice.Instance.Show("建設できません");
                            grid.RemoveContentReference(content);
                            DragGridContentCancel(content);
                        }
                        break;
                    case Content.FacilityState.PrepareForRestore:
                        dragContent.Restore();
                        break;
                    default:
                        dragContent.DragEnd();
                        break;
                    }
                    HideGridContentMenu();
                    // Cleared only on success; on failure DragGridContentCancel clears it.
                    dragContent = null;
                } else {
                    MessageNotice.Instance.Show(Reason.ToDisplayString(reason));
                    DragGridContentCancel(content);
                }
            }
        }

        /// <summary>
        /// A content already on the grid returns to its earlier position, while one that was never
        /// added has its GameObject destroyed at once. The argument is not read.
        /// </summary>
        private void DragGridContentCancel(GridContent content) {
            if (dragContent != null) {
                dragContent.Unselect();
                HideGridContentMenu();
                if (grid.ContentExist(dragContent)) {
                    dragContent.RevertMove();
                    dragContent.DragEnd();
                } else {
                    DestroyImmediate(dragContent.gameObject);
                }
                dragContent = null;
            }
        }

        #endregion Drag Grid

        #region LongTap

        /// <summary>
        /// A long tap starts a drag only with one finger on a movable content that is not already
        /// dragged and is not building, upgrading or awaiting either completion.
        /// </summary>
        private void OnFacilityLongTapStart(Gesture gesture) {
            if (gesture.touchCount != 1) {
                return;
            }
            GridContent content = GetHitGridContentFar(gesture.position);
            if (content == null) {
                return;
            }
            if (content.Model.Master.movable == 0 ||
                content == dragContent ||
                content.Model.State == Content.FacilityState.Building ||
                content.Model.State == Content.FacilityState.Upgrading ||
                content.Model.State == Content.FacilityState.Completion ||
                content.Model.State == Content.FacilityState.UpgradeCompletion) {
                return;
            }
            DragGridContentStart(content);
            // The moving menu returned by the content has its rotate, store and upgrade events
            // wired to this class.
            gridContentMovingMenu = content.PrepareForMoving();
            gridContentMovingMenu.OnRotation += OnRotation;
            gridContentMovingMenu.OnStore += OnStore;
            gridContentMovingMenu.OnUpgrade += OnUpgrade;

            // The back button cancels this drag; the pushed operation is tied to
            // onHideGridContentMenuDisposable.
            BackButton.Instance.PushOperation(new BackButton.Operation(() => {
                DragGridContentCancel(content);
                return Observable.Return(true);
            })).AddTo(onHideGridContentMenuDisposable);
            onMovingMenuAppear.Call(gridContentMovingMenu);
        }

        /// <summary>
        /// The new content is placed where the screen centre meets the y = 0 plane, e.g. pixel
        /// (540, 960) on a 1080×1920 screen (integer division), and then dragged.
        /// </summary>
        private void OnPrepareBuildingFacility(bool store, Content model) {
            GridContent content = grid.CreateGridContent(model);
            Vector3 pos = BaseCamera.Instance.ScreenPositionToYZeroPosition(new Vector2(Screen.width/2, Screen.height/2));
            grid.MoveContentToPosition(content, pos);
            DragGridContentStart(content);
            gridContentBuildingMenu = content.PrepareForBuilding(store);
            // The store flag picks restore or build for Yes; No always cancels.
            if (store) {
                gridContentBuildingMenu.OnYes += OnRestore;
            } else {
                gridContentBuildingMenu.OnYes += OnBuilding;
            }
            gridContentBuildingMenu.OnNo += DragGridContentCancel;
            onBuildingMenuAppear.Call(gridContentBuildingMenu);
        }

		private void OnRotation(GridContent content) {
            content.Rotate();
        }

        private void OnStore(GridContent content) {
            Reason.CanNotStore reason = Reason.CanNotStore.None;
            // CanStore is checked before Store, and the menu is hidden only when Store returns
            // true.
            if (!content.Model.CanStore(out reason)) {
                MessageNotice.Instance.Show(Reason.ToDisplayString(reason));
            } else if (content.Store()) {
                HideGridContentMenu();
            }
        }

        private void OnRestore(GridContent content) {
            DragGridContentEnd(content);
        }

        private void OnBuilding(GridContent content) {
            Reason.CanNotBuildContent reason = Reason.CanNotBuildContent.None;
            if (content.Model.CanBuild(out reason)) {
                DragGridContentEnd(content);
            } else if (reason == Reason.CanNotBuildContent.ShortCoin || reason == Reason.CanNotBuildContent.ShortItem) {
                Island.UI.SubstitutePopup
                .Create()
                .SetTitle("素材がたりません")
                .SetTopText("必要な素材がたりないよ")
                .SetNeedCoin(content.Model.Master.need_coin)
                .SetNeedItems(content.Model.Master.item_pairs)
                .SetBottomText("ダイヤを使って　すぐにつくりはじめる？")
                .SetItemSubstituteFactor(4)
                .SetPositive(() => {
                    Island.UI.Fragments.Pop();
                    DragGridContentEnd(content);
                })
                .PushTo(queuing: true);
            } else {
                MessageNotice.Instance.Show(Reason.ToDisplayString(reason));
            }
        }

        private void OnUpgrade(GridContent content) {
            Reason.CanNotUpgrade reason = Reason.CanNotUpgrade.None;
            var result = content.Model.CanUpgrade(out reason);
            // The confirm popup is offered even when short of items or coin; its positive action
            // pops it, commits the current drag and then starts the upgrade.
            if (result || reason == Reason.CanNotUpgrade.ShortItem || reason == Reason.CanNotUpgrade.ShortCoin) {
                var popup = BuildConfirmPopup.Create().SetContent(content.Model).SetPositive("アップグレードする", () => {
                    Island.UI.Fragments.Pop();
                    DragGridContentEnd(content);
                    if (!content.UpgradeStart()) {
                        MessageNotice.Instance.Show("アップグレードできません");
                    }
                });
                Island.UI.Fragments.Push(popup, queuing: true);
                onUpgradePopupAppear.Call(popup);
            } else if (reason == Reason.CanNotUpgrade.ShortUserLv) {
                // For a level shortage, the reason text is formatted with the next level's
                // need_user_lv.
                MessageNotice.Instance.Show(string.Format(Reason.ToDisplayString(reason), content.Model.Next.need_user_lv));
            } else {
                MessageNotice.Instance.Show(Reason.ToDisplayString(reason));
            }
        }

        #endregion LongTap

        /// <summary>
        /// Clears the upgrade popup handler once the base teardown has run.
        /// </summary>
        protected override void OnDestroy() {
            base.OnDestroy();
            onUpgradePopupAppear = null;
        }

        /// <summary>
        /// None holds only until the first touch, since OnTouchStart always picks one of the other
        /// modes.
        /// </summary>
        private enum DragMode {
            None = 0,
            MoveContent = 1,
            HarvestFarm = 2,
            CollectTrash = 3,
            MoveCamera = 4,
        }

    }
}
