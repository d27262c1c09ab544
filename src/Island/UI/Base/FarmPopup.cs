/*
 * Shows a popup above a grid obstacle with the item that clears it, and removes the obstacle when
 * that item is dragged onto it. ShowObstacle stores the target, plays a sound and reads the first
 * removal item and its warehouse count. It then creates a draggable icon and a count icon wired to
 * the drag handlers. Each frame Update keeps the popup over the target and, while the button is
 * held during a drag, raycasts under the pointer. Hitting the same obstacle removes it and calls
 * Hide, which destroys both icons and plays the tweens back.
 */
using UnityEngine;
using UniRx;
using System;
using System.Collections.Generic;
using Island.Base;
using Island.Master;
using Island.Model;

namespace Island.UI.Base
{
	public class FarmPopup : MonoBehaviour
	{
		public delegate void OnExecuteHandler(bool store, int facilityId);
		public event OnExecuteHandler OnExecute;
		
		protected Transform myTransform;
		protected GameObject myGameObject;

		protected Camera uiCamera;
		
		protected Transform itemParent;
		
		protected ResourceIcon viewIcon;
		protected ResourceIconDraggable dragIcon;
		
		protected TweenAlpha tweenAlpha;
		protected TweenScale tweenScale;
		
		protected Island.Base.InputManager InputManager;

		protected ItemPair currentItemPair;
		
		protected GridContent target;
		
		protected int item_id;
		protected Vector3 lastInputPosition;
		protected Transform draggingPanel;
		private RaycastHit hit;
		protected CompositeDisposable disposables = new CompositeDisposable();

		public GridContent Target
		{
			get { return target; }
		}

		protected void Awake()
		{
			myTransform = transform;
			myGameObject = gameObject;
			tweenAlpha = GetComponent<TweenAlpha>();
			tweenScale = GetComponent<TweenScale>();
			uiCamera = GameObject.Find("UI Root/Camera").GetComponent<Camera>();

			itemParent = myTransform.Find("Items");
			draggingPanel = myTransform.Find("DraggingPanel").transform;
			
			InputManager = GameObject.FindObjectOfType<InputManager>();
			
			// Starts at the scale tween's start value until ShowObstacle plays it forward.
			myTransform.localScale = tweenScale.from;
		}
		
		protected void Start()
		{
		}

		protected void Update()
		{
			if (target != null && !target.Grid.IsDisposed)
			{
				// Projects a point 2.5 units above the obstacle's centre cell through the base
				// camera to screen space, then back into UI world space with z set to 0.
				Vector3 posObj = target.GetCenterCell().GetPosition();
				posObj.y += 2.5f;
				Vector3 screenPos = BaseCamera.Instance.Camera.WorldToScreenPoint(posObj);
                screenPos.z = 0f;
				Vector3 uiPos = uiCamera.ScreenToWorldPoint(screenPos);
				
				myTransform.position = uiPos;
			}
			
			if (Input.GetMouseButton (0))
			{
				Vector3 posInput = Input.mousePosition;
				// Skips the raycast when the pointer has not moved since the last frame or no drag
				// icon exists.
				if (lastInputPosition == posInput || dragIcon == null)
				{
					return;
				}
				lastInputPosition = posInput;
				
				RaycastHit hit;
				if (BaseCamera.Instance.RaycastThrough("Object", posInput, out hit))
				{
					GridContent target = hit.collider.GetComponent<GridContent>();
					if (target.Model.Type == Content.FacilityType.Obstacle)
					{
						Island.Base.GridContentObstacle obstacle = target as Island.Base.GridContentObstacle;
						// Only the obstacle this popup was opened for is removed; target is
						// cleared first so Update stops following it.
						if (obstacle == this.target)
						{
							this.target = null;
							obstacle.RemoveFromGrid();
							Hide();
							TouchManager.SetEnableEasyTouch(true);
						}
					}
				}
			}
			else if (Input.GetMouseButtonUp(0))
			{
				TouchManager.SetEnableEasyTouch(true);
			}
		}

		public bool ShowObstacle(Island.Base.GridContentObstacle target)
		{
			this.target = target;
			// Two groups of obstacle ids each pick a sound effect; any other id plays none.
			switch (target.Model.obj_id) {
			case 4010001:
			case 4010002:
			case 4010003:
				SoundManager.Instance.PlaySE("Sounds/Base/SE/18");
				break;
			case 4010005:
			case 4010006:
			case 4010007:
			case 4010008:
			case 4010009:
				SoundManager.Instance.PlaySE("Sounds/Base/SE/19");
				break;
			}
			List<ItemPair> delList = target.Model.Master.del_item_pairs;
			// Returns false without showing anything when the obstacle lists no removal item or
			// the player holds none of it.
			if (delList.Count == 0)
			{
				return false;
			}
			
			currentItemPair = new ItemPair(delList[0].item_id, GlobalObject.Instance.UserWarehouse.GetItemAmount(delList[0].item_id));
			
			if (currentItemPair.amount == 0)
			{
				return false;
			}
			
			dragIcon = ResourceIconDraggable.Create(itemParent, true, true, false);
			dragIcon.Render(currentItemPair, 0, ResourceIcon.AmountType.None, false);
			
			viewIcon = ResourceIcon.Create(itemParent, false, false, false, false);
			viewIcon.Render(currentItemPair, 0, ResourceIcon.AmountType.Default, false);
			
			dragIcon.OnLongTapDragStart.Subscribe(i => OnDragStart(i.Item2)).AddTo(disposables);
			dragIcon.OnLongTapDragMove.Subscribe(c => OnDragMove(c.Item2)).AddTo(disposables);
			dragIcon.OnLongTapDragEnd.Subscribe(n => OnDragEnd(n.Item2)).AddTo(disposables);
			
			tweenAlpha.PlayForward();
			tweenScale.PlayForward();

			return true;
		}

		private void OnDragStart(ResourceIcon itemIcon)
		{
			TouchManager.SetEnableEasyTouch(false);
			if (viewIcon != null)
			{
				// While one item is dragged the count icon shows what is left, so 3 becomes 2 and
				// the icon hides at 0; OnDragEnd adds it back and shows the icon again when the
				// count returns to 1.
				currentItemPair.amount--;
				viewIcon.Render(currentItemPair, 0, ResourceIcon.AmountType.Default, false);
				if (currentItemPair.amount == 0)
				{
					viewIcon.gameObject.SetActive(false);
				}
			}
		}
		
		private void OnDragMove(ResourceIcon itemIcon)
		{
		}

		private bool OnDragEnd(ResourceIcon itemIcon)
		{
			TouchManager.SetEnableEasyTouch(true);
			if (viewIcon != null)
			{
				currentItemPair.amount++;
				viewIcon.Render(currentItemPair, 0, ResourceIcon.AmountType.Default, false);
				if (currentItemPair.amount == 1)
				{
					viewIcon.gameObject.SetActive(true);
				}
			}
			return true;
		}
		
		public void Hide()
		{
			target = null;
			
			// With no icons created, only the target is cleared and the tweens are not reversed.
			if (viewIcon == null)
			{
				return;
			}
			
			viewIcon.transform.parent = null;
			dragIcon.transform.parent = null;
			GameObject.Destroy(viewIcon.gameObject);
			GameObject.Destroy(dragIcon.gameObject);
			
			tweenAlpha.PlayReverse();
			tweenScale.PlayReverse();
		}
	}
}
