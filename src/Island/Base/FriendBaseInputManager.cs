/*
 * Handles touch input in a friend's camp, where only trash content can be selected. A touch picks
 * a drag mode: a touch on the trash being dumped drags that trash, and anything else pans the
 * camera. A trash drop begins with DumpTrashStart, follows the finger through DumpTrashMove, and
 * ends when the building menu's yes or no button calls DumpTrashEnd or DumpTrashCancel.
 * trashContent holds the trash being placed and is null when none is.
 */
using System.Linq;
using UniRx;
using UnityEngine;

namespace Island.Base
{
    public class FriendBaseInputManager : AbstractInputManager
    {
        /// <summary>
        /// Set on each touch start and read by the move and end handlers to route the gesture.
        /// </summary>
        private enum DragMode
        {
            None,
            MoveTrash,
            MoveCamera
        }

        private bool dragged;
        private DragMode dragMode;

        private GridContent touchContent = null;

        private GridContentTrash trashContent;

		protected override void Start ()
		{
		    base.Start();
            Delegates();
		}

        /// <summary>
        /// Ignores every content type except trash, so tapping another facility selects nothing.
        /// </summary>
        public override void SelectContent(GridContent facility)
        {
            if (facility.Model.Type != Island.Model.Content.FacilityType.Trash)
                return;

            base.SelectContent(facility);
        }

        /// <summary>
        /// Resets the per-touch state first, so a new touch never inherits the previous gesture's
        /// mode or highlight.
        /// </summary>
        protected override void OnTouchStart(Gesture gesture)
        {
            Debug.Log("OnTouchStart");
            touchContent = null;
            dragged = false;
            dragMode = DragMode.None;
            GridContent touchingContent = GetHitGridContentFar(gesture.position);

            // Raycasts against the "Object" layer and checks whether any hit is the trash object
            // now being placed.
            bool touchTrash = trashContent != null &&
                      BaseCamera.Instance.RaycastAll("Object", gesture.position)
                      .Any(hit => hit.collider.gameObject == trashContent.gameObject);

            //Trashをドラッグ中の時はハイライトしないため
            if (trashContent == null && touchingContent != null)
            {
                touchContent = touchingContent;
                touchContent.ChangeToTouchingColor(false);
            }

            if (touchTrash)
            {
                dragMode = DragMode.MoveTrash;
            }
            else
            {
                dragMode = DragMode.MoveCamera;
                BaseCamera.Instance.DragStart(gesture);
            }
        }

        protected override void OnTouchMove(Gesture gesture)
        {
            switch (dragMode)
            {
                case DragMode.MoveTrash:
                    DumpTrashMove(gesture.position);
                    break;
                case DragMode.MoveCamera:
                    BaseCamera.Instance.Drag(gesture);
                    // The first camera move of a touch clears the selection, unless a trash drop
                    // is in progress, so its building menu stays up.
                    if (!dragged)
                    {
                        dragged = true;
                        if (trashContent == null)
                            UnselectContent();
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// In MoveTrash mode a release places nothing. The trash stays where DumpTrashMove left it
        /// until the menu's yes or no is pressed.
        /// </summary>
        protected override void OnTouchEnd(Gesture gesture)
        {
            if (touchContent != null)
            {
                // ハイライト表示解除する
                touchContent.ChangeToDefaultColor(false);
            }
            switch (dragMode)
            {
                case DragMode.MoveTrash:
                    break;
                case DragMode.MoveCamera:
                    BaseCamera.Instance.DragEnd(gesture);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Moves the camera over 1 unit of duration (the call's second argument) toward a tapped
        /// piece of content. A tap on empty ground clears the selection.
        /// </summary>
        protected override void OnTap(Gesture gesture)
        {
            GridContent selectedFacility = GetHitGridContentFar(gesture.position);
            if (selectedFacility != null)
            {
                SelectContent(selectedFacility);
                BaseCamera.Instance.MoveToAnimate(selectedFacility.Transform.position, 1f);
            }
            else
            {
                UnselectContent();
            }
        }

        /// <summary>
        /// Cancels any drop already in progress first, so only one trash object is ever being
        /// placed.
        /// </summary>
        public void DumpTrashStart(GridContentTrash trashContent, ItemPair tempTrashItem)
        {
            DumpTrashCancel(this.trashContent);

            this.touchStarted = true;
            this.trashContent = trashContent;
            dragMode = DragMode.MoveTrash;
            // The building menu's yes and no buttons are the only routes to DumpTrashEnd and
            // DumpTrashCancel.
            gridContentBuildingMenu = trashContent.PrepareForBuilding(false);
            gridContentBuildingMenu.OnYes += DumpTrashEnd;
            gridContentBuildingMenu.OnNo += DumpTrashCancel;
            this.trashContent.DumpStart(tempTrashItem);
            // Snaps the new trash under the current pointer at once, before any touch move
            // arrives.
            DumpTrashMove(Input.mousePosition);
        }

        public void DumpTrashMove(Vector2 screenPosition)
        {
            if (trashContent != null)
            {
                RaycastHit hit = new RaycastHit();
                // Screen positions that don't hit the "Ground" layer are ignored, and the trash
                // keeps its last grid position.
                if (!BaseCamera.Instance.RaycastThrough("Ground", screenPosition, out hit))
                    return;

                grid.MoveContentToPosition(trashContent, hit.point);
            }
        }

        private void DumpTrashEnd(GridContent content)
        {
            if (trashContent != null)
            {
                Reason.CanNotAddContent reason = Reason.CanNotAddContent.None;
                // If the grid refuses the trash, trashContent is kept and the reason is shown, so
                // the user can move it and press yes again.
                if (trashContent.AddToGrid(out reason))
                {
                    trashContent.DumpEnd();
                    trashContent = null;
                    HideGridContentMenu();

                }
                else
                {
                    Island.UI.MessageNotice.Instance.Show(Reason.ToDisplayString(reason));
                }

            }
        }

        /// <summary>
        /// Does nothing if no drop is in progress, which is why DumpTrashStart can call it without
        /// checking first.
        /// </summary>
        private void DumpTrashCancel(GridContent content)
        {
            if (trashContent != null)
            {
                trashContent.DumpCancel();
                trashContent = null;
                HideGridContentMenu();
            }
        }
    }
}
