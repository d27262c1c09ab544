/*
 * A NGUI fan-menu button that displays one FanMenuEntity, turns raw press and drag events into
 * click and long-tap-drag streams, and places itself on a circular arc. Create instantiates it,
 * Awake caches its children, and Start hides it and wires the event streams on a separate
 * coroutine runner. Init must run before any input arrives, because every handler reads Parent,
 * Parent.Parent and Model. The owning menu then calls UpdatePosition each time the fan turns, and
 * Reuse and Release reset and hide the icon between uses.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Linq;
using UniRx;
using Island.Model.Quest;
using DG.Tweening;
using Island.Master;

namespace Island.UI.Quest
{
	public class FanIcon : MyMonoBehaviour {

		protected override void Awake ()
		{
			base.Awake ();
			// It sits under the first UIRoot until Init moves it under its FanLine.
			uiRoot = UIRoot.list.First();
			backgroundSprite = myGameObject.GetComponent<UISprite>();
			container = cachedTransform.Find ("Container");
			category = container.Find ("CategoryType").GetComponent<UILabel> ();
			coolTimeSprite = container.Find ("CoolTime").GetComponent<UISprite> ();
			icon = container.Find ("Icon").GetComponent<Icon>();
			amount = container.Find ("Amount").GetComponent<UILabel> ();
			amountTrans = amount.transform;
			arrow = cachedTransform.FindChild ("Arrow").gameObject;
			cachedTransform.parent = uiRoot.transform;
		}
		
		public static FanIcon Create()
		{
			GameObject ga = Util.Instantiate("Prefabs/NewUI/Common/FanIcon");
			var cs = ga.GetComponent<FanIcon>();

			return cs;
		}

		public System.Action OnClicked;
		
		protected UIRoot uiRoot;
		protected UISprite backgroundSprite;
		protected Transform container;
		protected UILabel category;
		protected UISprite coolTimeSprite;
		protected Icon icon;
		protected Transform amountTrans;
		protected UILabel amount;
		protected GameObject arrow;
		
		/// <summary>
		/// Release raises this stream, while OnClick fires after the menu has handled a click.
		/// </summary>
		protected Subject<FanIcon> onRelease = new Subject<FanIcon>();
		protected Subject<FanIcon> onClickSubject = new Subject<FanIcon>();
		
		public IObservable<FanIcon> OnRelease { get { return onRelease.AsObservable(); } }
		public IObservable<FanIcon> OnClick { get { return onClickSubject.AsObservable(); } }
		
		public FanLine Parent { get; private set; }
		public Island.Model.Quest.FanMenuEntity Model { get; private set; }
		
		protected bool isEnabled = true;
		public bool IsEnabled
		{
			get { return isEnabled; }
			set { isEnabled = value; }
		}

		protected CompositeDisposable disposables = new CompositeDisposable();
		
		/// <summary>
		/// The setup coroutine runs on the singleton, because Unity coroutines stop when their
		/// GameObject is deactivated, and the next line does that.
		/// </summary>
		protected void Start() {
			myGameObject.SetActive(false);
			SingletonMonobehaviour.Instance.StartCoroutine(SetupCoroutine());
		}
		
		protected IEnumerator SetupCoroutine()
		{
			var box = container.gameObject.AddComponent<BoxCollider>();
			box.size = new Vector3(99f, 99f, 0f);
			var eventListener = container.GetComponent<UIEventListener>();
			
			IObservable<bool> onPress = Observable.FromEvent<UIEventListener.BoolDelegate, bool>(
				h => (go, isDown) => h(isDown),
				h => eventListener.onPress += h,
				h => eventListener.onPress -= h)
				.Where(_ => isEnabled);
			IObservable<Vector2> onDrag = Observable.FromEvent<UIEventListener.VectorDelegate, Vector2>(
				h => (go, delta) => h(delta),
				h => eventListener.onDrag += h,
				h => eventListener.onDrag -= h)
				.Where(_ => isEnabled);
			IObservable<bool> onTouchStart = onPress.Where(a => a);
			IObservable<bool> onTouchEnd = onPress.Where(a => !a);
			// A click is a press-down followed by a press-up with no drag event between them.
			// Take(1).Repeat restarts the pattern after every click or cancelled attempt.
			IObservable<bool> onClick = onTouchStart
				.SelectMany(_ => onTouchEnd)
				.TakeUntil(onDrag)
				.Take(1)
				.Repeat();
			onClick
				.Subscribe(_ => {
					if (!Parent.IsEnable)
						return;

					// Entries with children open a sub-fan, and every other entry type goes to the
					// menu's OnClick.
					if (Model.Type == FanMenuEntity.EntityType.HasChildren)
						Parent.Parent.ShowAsChildren(Model.Children);
					else
						Parent.Parent.OnClick(Model);
					
					OnClicked.Call();
					onClickSubject.OnNext(this);
				})
				.AddTo(disposables);

			// A long tap fires 130 ms after touch-down only if neither release nor drag comes
			// first. TakeUntil cuts the delayed value, and Repeat re-arms the stream for the next
			// touch.
			IObservable<Tuple<Vector3, FanIcon>> OnLongTapDragStart = onTouchStart.Where(_ => isEnabled)
				.Where(_ => IsDragEnabled)
				.Delay(System.TimeSpan.FromMilliseconds(130))
				.Select(_ => Tuple.Create(Input.mousePosition, this))
				.TakeUntil(Observable.Merge(onTouchEnd.Select(_ => Unit.Default), onDrag.Select(_ => Unit.Default)))
				.Repeat();
				
			IObservable<Tuple<Vector3, FanIcon>> OnLongTapDragMove = OnLongTapDragStart.SelectMany(_ => onDrag)
				.Select(_ => Tuple.Create(Input.mousePosition, this))
				.TakeUntil(onTouchEnd)
				.Repeat();

			IObservable<Tuple<Vector3, FanIcon>> OnLongTapDragEnd = OnLongTapDragStart.SelectMany(_ => onTouchEnd)
				.Select(_ => Tuple.Create(Input.mousePosition, this))
				.Take(1)
				.Repeat();
			
			yield return null;
			// The container is lifted 50 units, scaled by this screen ratio, above the pointer so
			// the finger does not cover the dragged icon.
			var ratio = Screen.height / UIManager.Instance.Height;
			Func<Vector3> getTouchPosition = () => Input.mousePosition + Vector3.up * 50f * ratio;

			OnLongTapDragStart
				.Subscribe(_ => {
					if (Parent.Parent.DraggingPanel != null)
					{
						// The container moves to the menu's dragging panel so it can move freely.
						// Broadcasting OnEnable lets child widgets re-run their enable handling
						// under the new parent.
						container.parent = Parent.Parent.DraggingPanel;
						container.BroadcastMessage("OnEnable", SendMessageOptions.DontRequireReceiver);	
					}
					
					container.position = UICamera.mainCamera.ScreenToWorldPoint(getTouchPosition());
					ToLarge();
					Pop();
					MoveAmountLabelToTop();
				})
				.AddTo(disposables);
			
			OnLongTapDragMove
				.Subscribe(_ => container.position = UICamera.mainCamera.ScreenToWorldPoint(getTouchPosition()))
				.AddTo(disposables);
				
			OnLongTapDragEnd
				.Subscribe(_ => {
					// The container is returned to this icon only if the start handler moved it
					// elsewhere.
					if (container.parent != cachedTransform)
					{
						container.parent = cachedTransform;
						container.BroadcastMessage("OnEnable", SendMessageOptions.DontRequireReceiver);
					}
					
					ToSmall();
					MoveAmountLabelToBottom();
					container.DOLocalMove(Vector3.zero, 0.3f);
				})
				.AddTo(disposables);
			
			OnLongTapDragStart
				.Subscribe(_ => Parent.Parent.LongTapDragStart(Input.mousePosition, this))
				.AddTo(disposables);
			OnLongTapDragMove
				.Subscribe(_ => Parent.Parent.LongTapDragMove(Input.mousePosition, this))
				.AddTo(disposables);
			OnLongTapDragEnd
				.Subscribe(_ => Parent.Parent.LongTapDragEnd(Input.mousePosition, this))
				.AddTo(disposables);
			
			onPress
				.Subscribe(isDown => Parent.SendMessage("OnPress", isDown))
				.AddTo(disposables);

			// This starts false, turns true on long-tap start and turns false again on drag end.
			ReactiveProperty<bool> isDragging = Observable.Merge(
					OnLongTapDragStart.Select(_ => true),
					OnLongTapDragEnd.Select(_ => false))
				.ToReactiveProperty(false);
			// Drags go to the FanLine, so the fan scrolls, except while this icon is itself being
			// dragged.
			onDrag
				.Where(_ => !isDragging.Value)
				.Subscribe(delta => Parent.SendMessage("OnDrag", delta))
				.AddTo(disposables);
		}
		
		public void Scaling()
		{
			// DOKill stops running tweens first. The container then grows to 1.1 and shrinks back
			// over 0.2 s in total.
			container.DOKill();
			container.DOScale(Vector3.one * 1.1f, 0.1f);
			container.DOScale(Vector3.one, 0.1f).SetDelay(0.1f);
		}
		
		public void Pop()
		{
			var ratio = Screen.height / UIManager.Instance.Height;
			// The starting Y is captured so the second tween, delayed 0.15 s, returns exactly to
			// it after the hop.
			var currentPositionY = container.localPosition.y;
			
			container.DOLocalMoveY(currentPositionY + 50 * ratio, 0.15f).SetEase(Ease.InCirc);
			container.DOLocalMoveY(currentPositionY, 0.15f).SetDelay(0.15f).SetEase(Ease.InOutExpo);
		}
		
		public void ToLarge()
		{
			container.DOKill();
			container.DOScale(Vector3.one * 2f, 0.3f);
		}
		
		public void ToSmall()
		{
			container.DOKill();
			container.DOScale(Vector3.one, 0.3f);
		}
		
		protected bool enableLongTapDrag = false;
		
		/// <summary>
		/// A null CanDragStart lets every model be dragged.
		/// </summary>
		protected bool IsDragEnabled { get { return enableLongTapDrag && (Parent.Parent.CanDragStart == null || Parent.Parent.CanDragStart(Model)); } }
		
		public void EnableLongTapDrag()
		{
			// The arrow is shown only when the menu allows this model to be dragged, but the flag
			// is set either way.
			arrow.SetActive(Parent.Parent.CanDragStart == null || Parent.Parent.CanDragStart(Model));
			enableLongTapDrag = true;
		}
		
		public void DisableLongTapDrag()
		{
			arrow.SetActive(false);
			enableLongTapDrag = false;
		}
		
		void Update()
		{
			if (Model == null)
				return;
			// The sprite covers the part of the cooldown still left. For example, a progress of
			// 0.25 gives a fill of 0.75.
			if (Parent.Parent.IsCoolTime)
				coolTimeSprite.fillAmount = 1f - Parent.Parent.CoolTimeProgress;
			else
				coolTimeSprite.fillAmount = 0f;
		}
		
		public void Init(FanLine parent, FanMenuEntity model, bool isAdditional = false)
		{
			Parent = parent;
			Model = model;
			
			cachedTransform.parent = Parent.transform;
			cachedTransform.localScale = Vector3.one;
			cachedTransform.localPosition = Vector3.zero;
			switch (model.Type)
			{
				case FanMenuEntity.EntityType.Item:
					// Items added later pop in by scaling from zero up to full size over 0.3 s.
					if (isAdditional)
					{
						container.localScale = Vector3.zero;
						AnimateVector3<AnimateScale>.Instance.Animate(container, Vector3.one, true, 0.3f);
					}

					// Render runs again whenever the item's amount changes, so the count label
					// stays current.
					model.Item.OnAmountChange
						.Subscribe(info => Render())
						.AddTo(disposables);
					break;
			}
			
			Render ();
		}

		public void Render()
		{
			if (Model == null)
				return;

			// The category is cleared first, so item, emotion and recipe icons show no category
			// text.
			category.text = null;

			switch (Model.Type)
			{
				case FanMenuEntity.EntityType.HasChildren:
					icon.Reset();
					category.text = Model.Children.AdapterName;
					amount.text = null;
					backgroundSprite.spriteName = Normal;
					break;
				case FanMenuEntity.EntityType.Single:
					icon.Reset();
					category.text = Model.Single.name;
					amount.text = null;
					backgroundSprite.spriteName = Normal;
					break;
				case FanMenuEntity.EntityType.Item:
					icon.Render(Master.Item.Get(Model.Item.item_id));
					amount.text = Model.Item.amount.ToString();
					backgroundSprite.spriteName = GetBackgroundColor(Master.Item.Get(Model.Item.item_id));
					break;
				case FanMenuEntity.EntityType.Emotion:
					icon.Render(Model.Emotion);
					amount.text = null;
					backgroundSprite.spriteName = Normal;
					break;
				case FanMenuEntity.EntityType.Recipe:
					icon.Render(Model.Recipe);
					amount.text = null;
					// Recipes are coloured by their first output item. First throws if
					// out_item_pairs is empty.
					backgroundSprite.spriteName = GetBackgroundColor(Master.Item.Get(Model.Recipe.out_item_pairs.First().item_id));
					break;
			}

			// The drag state is applied again so the arrow follows CanDragStart for the new model.
			if (enableLongTapDrag)
				EnableLongTapDrag();
		}

		private string GetBackgroundColor (Master.Item master)
		{
			// Food values take precedence over the gather type. For example, a fishing item with
			// nonzero stamina gets green rather than blue.
			if (master.stamina != 0 || master.tension != 0)
				return Green;
			if (master.gather_type == GatherType.None)
				return Normal;

			switch (master.gather_type)
			{
			case GatherType.Tree: return Brown;
			case GatherType.Mine: return Gray;
			case GatherType.Fishing: return Blue;
			case GatherType.Hunting: return Red;
			default: return Normal;
			}
		}

		private void MoveAmountLabelToTop ()
		{
			amountTrans.DOKill();
			// Y moves to +42 over 0.3 s, while X swings out to -42 and back to 0, so the label
			// follows a curved path.
			amountTrans.DOLocalMoveY(42f, 0.3f).SetEase(Ease.OutCirc);
			amountTrans.DOLocalMoveX(-42f, 0.15f).SetEase(Ease.InCirc);
			amountTrans.DOLocalMoveX(0f, 0.15f).SetDelay(0.15f).SetEase(Ease.InOutExpo);
		}
		
		private void MoveAmountLabelToBottom ()
		{
			amountTrans.DOKill();
			amountTrans.DOLocalMoveY(-42f, 0.3f).SetEase(Ease.OutCirc);
			amountTrans.DOLocalMoveX(-42f, 0.15f).SetEase(Ease.InCirc);
			amountTrans.DOLocalMoveX(0f, 0.15f).SetDelay(0.15f).SetEase(Ease.InOutExpo);
		}

		private const string Green = "bg_item_list_green";
		private const string Brown = "bg_item_list_brown";
		private const string Gray = "bg_item_list_gray";
		private const string Blue = "bg_item_list_blue";
		private const string Red = "bg_item_list_red";
		private const string Normal = "bg_item_list_normal";
		
		public void UpdatePosition(int index, float baseDegree)
		{
			var newIndex = (float)index;
			
			// The first call after Reuse snaps to the given index. Later calls ease the index 10%
			// toward the target per call. For example, going from 0 to 3 gives 0.3, then 0.57, and
			// so on. A call changes nothing when neither the index nor baseDegree has moved.
			if (!isFirstUpdated)
			{
				isFirstUpdated = true;
				previousIndex = newIndex;
				previousBaseDegree = baseDegree;
			}
			else
			{
				var currentIndexGap = newIndex - previousIndex;
				
				var currentBaseDegreeGap = baseDegree - previousBaseDegree;
				
				if (Mathf.Abs(currentIndexGap) > 0.01f)
				{
					newIndex = Mathf.Lerp(previousIndex, newIndex, 0.1f);
					previousIndex = newIndex;
				}
				else if (Mathf.Abs(currentBaseDegreeGap) < 0.01f)
					return;
			}

			var radius = uiRoot.manualHeight * FanMenu.DiameterRatioOfScreenHeight / 2f;
			// The visible window is ±asin(0.4), about ±23.58°, around 180°.
			var limitDegree = Mathf.Asin(0.4f) * Mathf.Rad2Deg;
			// This is the angular step per index. For example, a radius of 500 gives 46800 /
			// 3141.6, about 14.9° per step. Index 0 sits at 180°, the left side of the circle.
			var arcLength = 312f * 150f / (2 * Mathf.PI * radius);
			var degree = newIndex * arcLength + 180f;
			var radian = (baseDegree + degree) * Mathf.Deg2Rad;
			cachedTransform.localPosition = (Mathf.Cos(radian) * Vector3.right + Mathf.Sin(radian) * Vector3.up) * radius;
			
			var currentDegree = radian * Mathf.Rad2Deg;
			if (180f - limitDegree < currentDegree && currentDegree < 180f + limitDegree)
			{
				myGameObject.SetActive(true);

				var zeroDegree = currentDegree - 180f;
				// u is 1 at the centre of the window and falls to 0 at its edge, so the scale runs
				// from 1.2 down to 0.8. For example, an offset of 11.8° gives u = 0.5 and a scale
				// of 1.0.
				var u = 1 - Mathf.Abs(zeroDegree) / limitDegree;
				cachedTransform.localScale = Vector3.one * Mathf.Lerp(0.8f, 1.2f, u);
			}
			else
				myGameObject.SetActive(false);

			previousBaseDegree = baseDegree;
		}
		
		public void Reuse()
		{
			isEnabled = true;
			myGameObject.SetActive(true);
			category.text = null;
			coolTimeSprite.fillAmount = 0f;
			cachedTransform.localPosition = Vector3.zero;
			cachedTransform.localScale = Vector3.one;
			cachedTransform.localRotation = Quaternion.identity;
			container.localPosition = Vector3.zero;
			container.localScale = Vector3.one;
			backgroundSprite.enabled = true;
			
			// Clearing this flag makes the next UpdatePosition snap into place instead of sliding
			// in from the old index.
			isFirstUpdated = false;
			previousIndex = 0f;
			previousBaseDegree = 0f;
			// This matches the resting position that MoveAmountLabelToBottom animates to.
			amountTrans.localPosition = new Vector3(0f, -42f, 0f);
		}

		public void Release()
		{
			myGameObject.SetActive(false);
			// The icon is hidden before OnRelease subscribers are notified.
			onRelease.OnNext(this);
		}
		
		protected bool isFirstUpdated = false;
		/// <summary>
		/// These hold the smoothed index and the last base angle that UpdatePosition uses to ease
		/// movement and skip calls that change nothing.
		/// </summary>
		protected float previousIndex;
		protected float previousBaseDegree;
	}
}
