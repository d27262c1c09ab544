/*
 * A pooled UI icon that shows a fan menu entity through a ResourceIcon and turns raw press and
 * drag events into click and long-tap drag streams. Awake builds these streams once, and they
 * serve every later use of the icon. Reuse must run before SetEntity, because Reuse creates the
 * per-use disposable set that SetEntity adds its item subscription to. Release disposes that set,
 * disables input, hides the object and emits OnRelease so an owner can take the icon back. While a
 * drag is possible, a press scales the container up, and a drag start or release scales it back;
 * during a drag the container follows the pointer.
 */
using UnityEngine;
using UniRx;
using System;
using DG.Tweening;
using Island.Model.Quest;

namespace Island.UI
{
    public class EntityIcon : MyMonoBehaviour
    {
        /// <summary>
        /// Pairs the pointer's screen position at the moment of the event with the entity the icon
        /// shows.
        /// </summary>
        public struct DragInfo
        {
            public readonly Vector3 position;
            public readonly FanMenuEntity entity;

            public DragInfo(Vector3 position, FanMenuEntity entity)
            {
                this.position = position;
                this.entity = entity;
            }
        }

        protected FanMenuEntity model;
		protected UIButton button;
		protected Transform container;
		protected UIEventListener eventListener;
		protected ResourceIcon resourceIcon;
        protected UIWidget widget;
        protected UIStretch[] stretches;
        protected UIAnchor[] anchors;

        protected Subject<EntityIcon> onRelease = new Subject<EntityIcon>();
		protected CompositeDisposable disposables = new CompositeDisposable();
		/// <summary>
		/// Holds subscriptions for one use of the icon. Reuse recreates it and adds it to
		/// disposables so OnDestroy also covers it; Release disposes it.
		/// </summary>
		protected CompositeDisposable onReleaseDisposables;

		public IObservable<EntityIcon> OnRelease { get { return onRelease.AsObservable(); } }

        public bool DragEnabled { get; set; }
		public IObservable<EntityIcon> Click { get; private set; }
		public IObservable<DragInfo> LongTapDragStart { get; private set; }
		public IObservable<DragInfo> LongTapDragMove { get; private set; }
		public IObservable<DragInfo> LongTapDragEnd { get; private set; }
		public ResourceIcon ResourceIcon { get { return resourceIcon; } }
		public FanMenuEntity Model { get { return model; } }
		public Transform Container { get { return container; } }

		protected override void Awake()
		{
			base.Awake();

            stretches = myGameObject.GetComponentsInChildren<UIStretch>();
            anchors = myGameObject.GetComponentsInChildren<UIAnchor>();

            widget = GetComponent<UIWidget>();
            container = transform.Find("Container");
			button = container.GetComponent<UIButton>();
			resourceIcon = ResourceIcon.Create(transform.Find("Container/ResourceIconContainer"), false, false, false, false);
			resourceIcon.DisableCollider();
			eventListener = container.GetComponent<UIEventListener>();

			var onPress = Observable.FromEvent<UIEventListener.BoolDelegate, bool>(
				h => (go, isDown) => { h(isDown); },
				h => eventListener.onPress += h,
				h => eventListener.onPress -= h);

			var onDrag = Observable.FromEvent<UIEventListener.VectorDelegate, Vector2>(
				h => (go, delta) => { h(delta); },
				h => eventListener.onDrag += h,
				h => eventListener.onDrag -= h);

            var pressed = onPress.Where(a => a);
            // Each subscription to this stream ignores the first press event it receives, whatever
            // its value, and then passes on only releases.
            var released = onPress.Skip(1).Where(a => !a);

            DG.Tweening.Tween scaleTween = null;

            // While dragging is enabled, a press starts the scale-up and, after 400 ms, emits the
            // pointer position. A release or any drag before the delay ends completes the stream
            // first, so nothing is emitted. Repeat then resubscribes for the next press.
            LongTapDragStart = pressed
                    .Where(_ => DragEnabled)
                    .Do(_ => {
                        scaleTween.Kill();
                        scaleTween = container.DOScale(Vector3.one * 1.45f, 0.4f).SetEase(DG.Tweening.Ease.InQuad);
                    })
                    .Delay(TimeSpan.FromMilliseconds(400))
					.Select(_ => new DragInfo(Input.mousePosition, model))
					.TakeUntil(
						Observable.Merge(
							released.Select(_ => Unit.Default),
							onDrag.Select(_ => Unit.Default)
						)
					)
					.Repeat();
			
			// After each drag start, every drag event becomes a DragInfo with the current pointer
			// position until a release; Repeat then waits for the next drag start.
			LongTapDragMove = LongTapDragStart
                .SelectMany(_ => onDrag)
				.Select(_ => new DragInfo(Input.mousePosition, model))
				.TakeUntil(released)
				.Repeat();

			// Emits only the first release that follows a drag start, then repeats, so one drag
			// produces exactly one end event.
			LongTapDragEnd = released
                .Where(_ => DragEnabled)
                .Select(_ => new DragInfo(Input.mousePosition, model))
				.SkipUntil(LongTapDragStart)
				.Take(1)
				.Repeat();

			// Zip pairs each press with the following release. A long-tap start or any drag ends
			// the pairing, and Repeat restarts it, so a press that turned into a drag never yields
			// a click.
			Click = pressed.Zip(released, (a, b) => Unit.Default)
                .Select(_ => this)
				.TakeUntil(
					Observable.Merge(
						LongTapDragStart.Select(_ => Unit.Default),
						onDrag.Select(_ => Unit.Default)
					)
				)
				.Repeat();

            // Every release while dragging is enabled shrinks the container back to normal scale
            // over 0.15 s.
            onPress.Where(isDown => !isDown).Where(_ => DragEnabled).Subscribe(isDown => {
                scaleTween.Kill();
                scaleTween = container.DOScale(Vector3.one, 0.15f);
            });

            LongTapDragStart.Subscribe(_ => {
                scaleTween.Kill();
                scaleTween = container.DOScale(Vector3.one, 0.15f);
                resourceIcon.HideBackground();
            }).AddTo(disposables);
			
			LongTapDragMove.Subscribe(delta => {
                var mousePosition = Input.mousePosition;
                // Only the container moves, and the icon root stays in place. The pointer is
                // converted through the UI camera into world space, and Reuse later resets the
                // container to zero.
                container.position =  UICamera.mainCamera.ScreenToWorldPoint(mousePosition);
            }).AddTo(disposables);

            LongTapDragEnd.Subscribe(_ => {
                resourceIcon.ShowBackground();
            }).AddTo(disposables);
		}

		/// <summary>
		/// For Item entities, an additional icon grows in from zero scale. The icon then tracks the
		/// item's amount until Release disposes the subscription. Other types are only rendered
		/// once.
		/// </summary>
		public void SetEntity(FanMenuEntity model, bool isAdditional)
		{
            this.model = model;
            switch(model.Type)
            {
            case FanMenuEntity.EntityType.Item:
                if(isAdditional)
                {
                    container.localScale = Vector3.zero;
                    AnimateVector3<AnimateScale>.Instance.Animate(container, Vector3.one, true, 0.3f);
                }

                model.Item.OnAmountChange.Subscribe(info => {
                    // Example: an amount going from 3 to 0 releases the icon, while 0 to 2 or 5 to
                    // 4 only re-renders it.
                    if(info.Before != 0 && info.After == 0)
                    {
                        Release();
                    }
                    else
                    {
                        Render();
                    }
                }).AddTo(onReleaseDisposables);
                break;
                
            }
            Render();
		}

        /// <summary>
        /// Draws the entity according to its type; any type not listed here is left undrawn.
        /// </summary>
        protected void Render()
        {
            switch(model.Type)
            {
            case FanMenuEntity.EntityType.Item:
                resourceIcon.Render(model.Item.ToItemPair());
                break;
            case FanMenuEntity.EntityType.Emotion:
                resourceIcon.Render(model.Emotion);
                break;
            case FanMenuEntity.EntityType.Recipe:
                resourceIcon.Render(model.Recipe);
                break;
            }
        }

        public void Release()
        {
            // Disposing first means a pooled icon stops reacting to its old item before its owner
            // can hand it out again.
            onReleaseDisposables.Dispose();
            eventListener.enabled = false;
            myGameObject.SetActive(false);
            onRelease.OnNext(this);
        }

        /// <summary>
        /// Restores the transforms that dragging and SetEntity's scale animation may have changed,
        /// and re-enables input, so a recycled icon starts out like a new one.
        /// </summary>
        public EntityIcon Reuse()
        {
			onReleaseDisposables = new CompositeDisposable();
			onReleaseDisposables.AddTo(disposables);
            eventListener.enabled = true;
            myGameObject.SetActive(true);

            resourceIcon.Reuse();
            myTransform.localPosition = Vector3.zero;
            myTransform.localScale = Vector3.one;
            myTransform.localRotation = Quaternion.identity;
			
			container.localPosition = Vector3.zero;
			container.localScale = Vector3.one;
			
			return this;
        }

        public void SetWidth(int width)
        {
            widget.width = width;

            // stretchesとanchorsの有効にしないといけない
            // 理由は不明　そうしないと正しいサイズにならない
            stretches.Do(stretch => stretch.enabled = true);
            anchors.Do(anchor => anchor.enabled = true);

            // Passes the width on so the inner resource icon matches the widget.
            resourceIcon.SetWidth(width);
        }

		protected virtual void OnDestroy()
		{
			// Disposes the stream subscriptions and any current per-use set with them.
			disposables.Dispose();
		}
    }
}
