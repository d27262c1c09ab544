/*
 * Routes EasyTouch gestures to camera control and content selection, and leaves one-finger touch
 * handling to subclasses through OnTouchStart, OnTouchMove and OnTouchEnd. Two flags decide
 * whether gesture handlers are attached: `delegated` is set by Delegates/UnDelegates, and
 * `easyTouchDisabled` follows AbstractBlock.OnStackChanges from Start. Handlers are attached while
 * delegated and no block is stacked, and `easyTouchDelegated` keeps every += paired with a -= so
 * nothing is subscribed twice. Pinch zoom is scaled by a dpi value that tracks the
 * HighQualityGraphic option. A tap selects a character first, then the farthest grid content, and
 * otherwise clears the selection.
 */
using UnityEngine;
using Island.UI;
using Island.UI.Base;
using UniRx;
using System;
using System.Linq;

namespace Island.Base {
	/// <summary>
	/// 入力処理マネージャー
	/// </summary>
	public abstract class AbstractInputManager : MyMonoBehaviour {
		/// <summary>
		/// Screen dpi, halved when the high-quality graphics option is anything other than 1;
		/// divisor for pinch sensitivity.
		/// </summary>
		private float dpi;

		protected Grid grid {
			get;
			private set;
		}

		/// <summary>
		/// 選択中のコンテンツ
		/// </summary>
		protected GridContent selectedContent {
			get;
			private set;
		}

		/// <summary>
		/// The two Disappear hooks are invoked by HideGridContentMenu before the menu is hidden;
		/// all four are cleared in OnDestroy.
		/// </summary>
		public System.Action<GridContentMovingMenu> onMovingMenuAppear;
		public System.Action<GridContentMovingMenu> onMovingMenuDisappear;
		public System.Action<GridContentBuildingMenu> onBuildingMenuAppear;
		public System.Action<GridContentBuildingMenu> onBuildingMenuDisappear;

		protected GridContentBuildingMenu gridContentBuildingMenu;
		protected GridContentMovingMenu gridContentMovingMenu;


		/// <summary>
		/// True from a one-finger TouchStart until the next TouchUp, so subclasses never get a move
		/// or end without a matching start.
		/// </summary>
		protected bool touchStarted;
		/// <summary>
		/// When false, both SelectContent and UnselectContent return early, which freezes the
		/// current selection.
		/// </summary>
		private bool selectableContent = true;
		private bool delegated;
		private bool easyTouchDisabled;
		private bool easyTouchDelegated;
		private IDisposable easyTouchDisposable;

		/// <summary>
		/// Holds subscriptions that belong to the shown menu; HideGridContentMenu disposes and
		/// replaces it each time.
		/// </summary>
		protected CompositeDisposable onHideGridContentMenuDisposable = new CompositeDisposable();
		protected CompositeDisposable disposables = new CompositeDisposable();
		protected IDisposable dpiDisposable;


		protected override void Awake() {
			base.Awake();

			// Example: on a 326 dpi screen with value 1 the pinch sensitivity is 1; any other
			// value gives dpi 163, sensitivity 0.5, and twice the zoom per pinch pixel.
			dpiDisposable = OptionManager.Instance.HighQualityGraphic
				.Subscribe(value => {
					if (value == 1) {
						dpi = Screen.dpi;
					} else {
						dpi = Screen.dpi / 2f;
					}
				})
				.AddTo(disposables);
    
			// GetHitGridContentFar relies on this grid to map hit colliders to contents.
			grid = UnityEngine.Object.FindObjectOfType<Grid>();
		}

		protected virtual void Start() {
			// Any positive stack count detaches gesture handlers, and zero restores them; this
			// subscription lives until OnDestroy.
			easyTouchDisposable = AbstractBlock.OnStackChanges
				.Subscribe(
					stackCount => {
						if (0 < stackCount) {
							DisableEasyTouch();
						} else {
							EnableEasyTouch();
						}
					});
		}

		/// <summary>
		/// Returns false when already enabled; re-attaches handlers only if the owner had
		/// delegated, so enabling never starts input nobody asked for.
		/// </summary>
		protected bool EnableEasyTouch() {
			if (!easyTouchDisabled) {
				return false;
			}

			easyTouchDisabled = false;
			if (delegated) {
				DelegateEasyTouch();
			}
			return true;
		}

		/// <summary>
		/// Returns false when already disabled; `delegated` is left as it was so EnableEasyTouch
		/// can restore the handlers later.
		/// </summary>
		protected bool DisableEasyTouch() {
			if (easyTouchDisabled) {
				return false;
			}

			easyTouchDisabled = true;
			UnDelegateEasyTouch();
			return true;
		}

		protected virtual bool DelegateEasyTouch() {
			if (easyTouchDisabled) {
				return false;
			}
			if (easyTouchDelegated) {
				return false;
			}

			easyTouchDelegated = true;

			// Two-finger twist rotates the camera and two-finger swipe or drag tilts it;
			// one-finger events pass through the TouchStart/TouchMove/TouchEnd wrappers.
			EasyTouch.On_Twist += OnTwist;
			EasyTouch.On_Swipe2Fingers += OnTilt;
			EasyTouch.On_Drag2Fingers += OnTilt;

			EasyTouch.On_SimpleTap += OnTap;
			EasyTouch.On_TouchStart += TouchStart;
			EasyTouch.On_Swipe += TouchMove;
			EasyTouch.On_Drag += TouchMove;
			EasyTouch.On_TouchUp += TouchEnd;
			EasyTouch.On_PinchIn += PinchIn;
			EasyTouch.On_PinchOut += PinchOut;


			return true;
		}

		protected virtual bool UnDelegateEasyTouch() {
			if (!easyTouchDelegated) {
				return false;
			}

			easyTouchDelegated = false;

			// Removes exactly the set added in DelegateEasyTouch.
			EasyTouch.On_Twist -= OnTwist;
			EasyTouch.On_Swipe2Fingers -= OnTilt;
			EasyTouch.On_Drag2Fingers -= OnTilt;

			EasyTouch.On_SimpleTap -= OnTap;
			EasyTouch.On_TouchStart -= TouchStart;
			EasyTouch.On_Swipe -= TouchMove;
			EasyTouch.On_Drag -= TouchMove;
			EasyTouch.On_TouchUp -= TouchEnd;
			EasyTouch.On_PinchIn -= PinchIn;
			EasyTouch.On_PinchOut -= PinchOut;

			return true;
		}

		/// <summary>
		/// Returns false when already delegated. Turns UI touch on and attaches handlers; the
		/// result of DelegateEasyTouch is ignored, so it returns true even when a block stack kept
		/// handlers detached.
		/// </summary>
		public virtual bool Delegates() {
			if (delegated) {
				return false;
			}
			delegated = true;

			disposables.Dispose();
			disposables = new CompositeDisposable();

			UITouchGuard.EnableTouch();

			var e = DelegateEasyTouch();

			return true;
		}

		/// <summary>
		/// Reverses Delegates: UI touch off, disposables disposed, handlers detached.
		/// </summary>
		public virtual bool UnDelegates() {
			if (!delegated) {
				return false;
			}
			delegated = false;

			UITouchGuard.DisableTouch();

			disposables.Dispose();

			var e = UnDelegateEasyTouch();

			return true;
		}

		/// <summary>
		/// The previous content gets Unselect before the new one gets Select; choosing the same
		/// content again unselects and reselects it. facility must be non-null because Select is
		/// called on it.
		/// </summary>
		public virtual void SelectContent(GridContent facility) {
			if (!selectableContent) {
				return;
			}

			SoundManager.Instance.PlaySE("Sounds/Base/SE/85");

			if (selectedContent != null) {
				UnselectContent();
			}
			selectedContent = facility;
			selectedContent.Select();
		}

		public virtual void UnselectContent() {
			if (!selectableContent) {
				return;
			}

			if (selectedContent != null) {
				selectedContent.Unselect();
				selectedContent = null;
			}
		}

		public void SelectableContent(bool selectable) {
			selectableContent = selectable;
		}

		/* key event */

		private void TouchStart(Gesture gesture) {
			// Multi-finger touches are left to the twist, tilt and pinch handlers.
			if (gesture.touchCount != 1) {
				return;
			}

			if (!touchStarted) {
				touchStarted = true;

				OnTouchStart(gesture);
			}
		}

		private void TouchMove(Gesture gesture) {
			if (gesture.touchCount != 1) {
				return;
			}
			
			if (touchStarted) {
				// Zero-delta move events are dropped, so subclasses only see real movement.
				if (gesture.deltaPosition == Vector2.zero) {
					return;
				}
				OnTouchMove(gesture);
			}
		}

		private void TouchEnd(Gesture gesture) {
			// No finger-count check here: any touch-up ends an active one-finger touch.
			if (touchStarted) {
				touchStarted = false;
				OnTouchEnd(gesture);
			}
		}

		protected abstract void OnTouchStart(Gesture gesture);
		protected abstract void OnTouchMove(Gesture gesture);
		protected abstract void OnTouchEnd(Gesture gesture);

		protected virtual void OnTap(Gesture gesture) {
			// 1.プレイヤーのタップ判定
			Character character = GetHitCharacter(gesture.position);
			// A character hit wins over buildings and leaves the content selection unchanged.
			if (character != null) {
				character.Select();
				return;
			}

			// 2.建物のタップ判定
			GridContent hit = GetHitGridContentFar(gesture.position);
			if (hit != null) {
				SelectContent(hit);
				// Also pans the camera onto the tapped content over one second.
				BaseCamera.Instance.MoveToAnimate(hit.Transform.position, 1f);
				return;
			}
			
			// A tap on nothing clears the selection, unless selection is locked.
			UnselectContent();
		}

		private void OnTwist(Gesture gesture) {
			// Camera gestures are ignored while WorldMapManager.disp is set.
			if (WorldMapManager.disp) {
				return;
			}	
			BaseCamera.Instance.Rotate(gesture);
		}

		private void OnTilt(Gesture gesture) {
			if (WorldMapManager.disp) {
				return;
			}
			BaseCamera.Instance.Tilt(gesture);
		}

		private void PinchIn(Gesture gesture) {
			if (WorldMapManager.disp) {
				return;
			}
			// Example: dpi 163 gives sensitivity 0.5, so deltaPinch 10 becomes 20, and BaseCamera
			// then moves the zoom ratio by 20 × 0.001 = 0.02.
			var inputSensitivity = dpi / 326f; // 1ピクセルの1感度
			var deltaCameraSize = gesture.deltaPinch / inputSensitivity;
			BaseCamera.Instance.ZoomOut(deltaCameraSize, gesture);
		}

		private void PinchOut(Gesture gesture) {
			if (WorldMapManager.disp) {
				return;
			}
			var inputSensitivity = dpi / 326f; // 1ピクセルの1感度
			var deltaCameraSize = gesture.deltaPinch / inputSensitivity;
			BaseCamera.Instance.ZoomIn(deltaCameraSize, gesture);
		}

		/* Hide menu */

		protected void HideGridContentMenu() {
			if (gridContentMovingMenu != null) {
				// Each disappear callback fires before Hide and before the field is cleared, so
				// listeners still get the live menu.
				onMovingMenuDisappear.Call(gridContentMovingMenu);
				gridContentMovingMenu.Hide();
				gridContentMovingMenu = null;
			}
			if (gridContentBuildingMenu != null) {
				onBuildingMenuDisappear.Call(gridContentBuildingMenu);
				gridContentBuildingMenu.Hide();
				gridContentBuildingMenu = null;
			}
			// Replaced after disposal so menus shown later can add subscriptions again.
			if (onHideGridContentMenuDisposable != null) {
				onHideGridContentMenuDisposable.Dispose();
				onHideGridContentMenuDisposable = new CompositeDisposable();
			}
			
		}

		/// <summary>
		/// カメラから最も遠いレイヤーコンテンツを探して返す
		/// </summary>
		/// <returns>The hit GridContent far from the camera.</returns>
		/// <param name="screenPosition">Screen position.</param>
		protected GridContent GetHitGridContentFar(Vector2 screenPosition) {
			// Hits across all layers, kept only when the collider is tagged "Object".
			var hits = BaseCamera.Instance.RaycastAll("Object", screenPosition);
			if (hits.Length == 0) {
				return null;
			}
			// Farthest hit wins; with hits at distances 5 and 12 the one at 12 is used.
			var hit = hits.OrderByDescending(h => h.distance).FirstOrDefault();

			// The grid mapping is tried first, then a GridContent component on the collider's
			// object; null if neither matches.
			var content = grid.GetContentByGameObject(hit.collider.gameObject);
			if (content != null) {
				return content;
			}

			return hit.collider.gameObject.GetComponent<GridContent>();
		}


		protected Character GetHitCharacter(Vector2 screenPosition) {
			RaycastHit hit = new RaycastHit();
			// RaycastThrough skips nearer colliders with other tags and returns the nearest
			// "Character".
			if (BaseCamera.Instance.RaycastThrough("Character", screenPosition, out hit)) {
				return hit.collider.gameObject.GetComponent<Character>();
			}

			return null;
		}

		/// <summary>
		/// Calling UnDelegateEasyTouch directly also detaches handlers when UnDelegates returns
		/// early, and its flag check makes a second detach harmless; the hooks are nulled so no
		/// listener outlives this object.
		/// </summary>
		protected virtual void OnDestroy() {
			UnDelegates();
			UnDelegateEasyTouch();
			disposables.Dispose();
			easyTouchDisposable.Dispose();
			onMovingMenuAppear = null;
			onMovingMenuDisappear = null;
			onBuildingMenuAppear = null;
			onBuildingMenuDisappear = null;

			if (dpiDisposable != null) {
				dpiDisposable.Dispose();
			}
		}
	}
}
