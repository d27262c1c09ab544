/*
 * Turns a resource icon into one the user can press, hold and drag. A press held for 100 ms
 * without release or movement starts a drag: the icon may be moved under OnDraggingParent and
 * grows to three times its size. Each drag event then places it just above the pointer. Release
 * puts it back under container, shrinks it and slides it home. Awake builds the three public
 * streams from NGUI press and drag events, and the start stream drives the other two.
 */
using System;
using UnityEngine;
using UniRx;
using DG.Tweening;
using System.Linq;
namespace Island.UI
{
    public class ResourceIconDraggable : ResourceIcon
    {
        protected UIEventListener eventListener;
        protected Transform iconTransform;
        protected Vector3 iconDefaultPosition;
        /// <summary>
        /// Checked on every press; a null delegate counts as allowed, and returning false ignores
        /// that press.
        /// </summary>
        public System.Func<ResourceIcon, bool> CanDragStart = (ResourceIcon icon) => true;

        /// <summary>
        /// When a parent is given, the icon is placed at its origin with unit scale, and it is
        /// stretched to the parent only if the parent has a UIWidget.
        /// </summary>
        public static ResourceIconDraggable Create(Transform parent = null, bool hideName = false, bool hideBackground = false, bool disableCollider = false)
        {

            var go = Util.Instantiate("Prefabs/NewUI/Common/ResourceIcon");
            var obj = go.AddComponent<ResourceIconDraggable>();

            if (parent != null)
            {
                obj.transform.parent = parent;
                obj.transform.localScale = Vector3.one;
                obj.transform.localPosition = Vector3.zero;
                var widget = parent.GetComponent<UIWidget>();
                if (widget != null)
                {
                    obj.SetStretchContainer(parent.gameObject);
                }
            }

            if (hideName)
            {
                obj.HideName();
            }

            if (hideBackground)
            {
                obj.HideBackground();
            }

            if (disableCollider)
            {
                obj.DisableCollider();
            }

            return obj;
        }

        public override IObservable<ResourceIcon> OnClick
        {
            get
            {
                return onClick.AsObservable();
            }
        }

        public Transform OnDraggingParent { get; set; }

        public IObservable<Tuple<Vector3, ResourceIcon>> OnLongTapDragStart { get; private set; }
        public IObservable<Tuple<Vector3, ResourceIcon>> OnLongTapDragMove { get; private set; }
        public IObservable<Tuple<Vector3, ResourceIcon>> OnLongTapDragEnd { get; private set; }


        /// <summary>
        /// Holds the three subscriptions made in Awake.
        /// </summary>
        protected CompositeDisposable disposables = new CompositeDisposable();

        protected override void Awake()
        {
            base.Awake();
            iconTransform = icon.transform;
            // Captured once here; every release, Hide and Reset return the icon to this local
            // position.
            iconDefaultPosition = iconTransform.localPosition;


            eventListener = myGameObject.AddComponent<UIEventListener>();

            // Converts the NGUI press delegate into a stream of bools, where true is a press and
            // false a release.
            var onPressAsObservable = Observable.FromEvent<UIEventListener.BoolDelegate, bool>(h => (go, isDown) => h(isDown),
                h => eventListener.onPress += h, h => eventListener.onPress -= h);



            var onDrag = Observable.FromEvent<UIEventListener.VectorDelegate, Vector2>(h => (go, delta) => h(delta),
                h => eventListener.onDrag += h, h => eventListener.onDrag -= h);

            var onTouchStart = onPressAsObservable.Where(a => a);
            var onTouchEnd = onPressAsObservable.Where(a => !a);

            // The offset below is 50 times this ratio, so at a ratio of 2 the icon sits 100 pixels
            // above the pointer.
            var ratio = Screen.height / UIManager.Instance.Height;
            Func<Vector3> getTouchPosition = () => Input.mousePosition + Vector3.up * 50 * ratio;


            // A press that passes CanDragStart waits 100 ms and then emits the pointer position.
            // Any release or drag ends the whole sequence, and Repeat subscribes again. So a press
            // followed by a drag at 60 ms emits nothing.
            OnLongTapDragStart =
                onTouchStart
                    .Where(_ => CanDragStart == null || CanDragStart(this))
                    .Delay(TimeSpan.FromMilliseconds(100))
                    .Select(_ => new Tuple<Vector3, ResourceIcon>(Input.mousePosition, this))
                    .TakeUntil(
                        Observable.Merge(onTouchEnd.Select(_ => Unit.Default),
                            onDrag.Select(_ => Unit.Default)))
                    .Repeat();

            // After each start, every drag event emits the current pointer position until release;
            // Repeat then waits for the next start.
            OnLongTapDragMove =
                OnLongTapDragStart
                    .SelectMany(_ => onDrag)
                    .Select(_ => new Tuple<Vector3, ResourceIcon>(Input.mousePosition, this))
                    .TakeUntil(
                        onTouchEnd)
                    .Repeat();

            // Emits only the first release after each start.
            OnLongTapDragEnd =
                OnLongTapDragStart
                    .SelectMany(_ => onTouchEnd)
                    .Select(_ => new Tuple<Vector3, ResourceIcon>(Input.mousePosition, this))
                    .Take(1)
                    .Repeat();


            OnLongTapDragStart
                .Subscribe(_ =>
                {
                    if (OnDraggingParent != null)
                    {
                        iconTransform.parent = OnDraggingParent;

                        // Re-runs OnEnable on the icon and its children so components that set up
                        // against their parent do so again.
                        iconTransform.BroadcastMessage("OnEnable", SendMessageOptions.DontRequireReceiver);
                    }

                    ToLarge();
                })
                .AddTo(disposables);

            OnLongTapDragMove
                .Subscribe(_ =>
                {
                    iconTransform.position = UICamera.mainCamera.ScreenToWorldPoint(getTouchPosition());
                })
                .AddTo(disposables);

            OnLongTapDragEnd
                .Subscribe(_ =>
                {
                    // Only reparents when the drag moved the icon away from container.
                    if (iconTransform.parent != container)
                    {
                        iconTransform.parent = container;
                        iconTransform.BroadcastMessage("OnEnable", SendMessageOptions.DontRequireReceiver);
                    }

                    ToSmall();
                    iconTransform.DOLocalMove(iconDefaultPosition, 0.3f);
                })
                .AddTo(disposables);

        }

        public void ToLarge()
        {
            // DOKill stops every tween on the transform, including a return move still running
            // from an earlier release.
            iconTransform.DOKill();
            iconTransform.DOScale(Vector3.one * 3, 0.2f);
        }

        public void ToSmall()
        {
            iconTransform.DOKill();
            iconTransform.DOScale(Vector3.one, 0.2f);
        }

        public override void Hide()
        {
            base.Hide();

            // Scale is not reset here, only the parent and position after a drag.
            if (iconTransform.parent != container)
            {
                iconTransform.parent = container;
                iconTransform.localPosition = iconDefaultPosition;
            }
        }

        /// <summary>
        /// Unlike Hide, this restores parent, rotation, scale and position unconditionally.
        /// </summary>
        protected override void Reset()
        {
            base.Reset();

            iconTransform.parent = container;
            iconTransform.localRotation = Quaternion.identity;
            iconTransform.localScale = Vector3.one;
            iconTransform.localPosition = iconDefaultPosition;
        }

    }
}
