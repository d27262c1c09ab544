/*
 * A draggable quest UI icon for one trash item, showing its name and the warehouse stock and
 * updating whenever stock changes. After a long press it lifts the icon under the finger. Dragging
 * it more than 150 local units right hands the drop to the parent DumpTrash component, which then
 * gets every later move. Releasing the touch shrinks the icon and slides it back to rest.
 */
using System;
using System.Collections;
using DG.Tweening;
using UniRx;
using UnityEngine;
using Island.Base;

namespace Island.UI.Quest
{
    public class TrashIcon : MyMonoBehaviour
    {
        private ItemPair trashItem;
        private DumpTrash parent;

        private bool dumpStarted = false;
        private Transform container;
        private Transform amountTrans;
        private UILabel amount;
        private UILabel categoryType;

        private CompositeDisposable disposables = new CompositeDisposable();
        private IDisposable amountSubscription;

        protected override void Awake()
        {
            base.Awake();

            container = cachedTransform.Find("Container");
            amount = container.Find("Amount").GetComponent<UILabel>();
            categoryType = container.Find("CategoryType").GetComponent<UILabel>();
            amountTrans = amount.transform;

            // Expects the DumpTrash component two levels up the hierarchy; that lookup runs once
            // in Awake.
            parent = myGameObject.transform.parent.parent.GetComponent<DumpTrash>();
        }

        /// <summary>
        /// Disposes the previous stock subscription before subscribing again, so calling Init more
        /// than once leaves only one Render subscription.
        /// </summary>
        public void Init(ItemPair trashItem)
        {
            this.trashItem = trashItem;

            if (amountSubscription != null) amountSubscription.Dispose();
            amountSubscription = GlobalObject.Instance.UserWarehouse.OnAmountChange.Subscribe(r => Render()).AddTo(this);

            Render();
        }

        // Unityの Start()を使用するため、遅延実行
        protected void Start()
		{
			// Runs the setup coroutine on the shared singleton instead of on this component.
			SingletonMonobehaviour.Instance.StartCoroutine (SetupCoroutine ());
		}

        protected IEnumerator SetupCoroutine()
        {
            //ドラッグ周りの処理
            var box = container.gameObject.AddComponent<BoxCollider>();
            // Adds a 99 by 99 collider to the container so the UI event system can send it press
            // and drag events.
            box.size = new Vector3(99, 99, 0);

            var eventListener = container.GetComponent<UIEventListener>();

            var onPress = Observable.FromEvent<UIEventListener.BoolDelegate, bool>(
                                h => (go, isDown) => h(isDown),
                                h => eventListener.onPress += h,
                                h => eventListener.onPress -= h);
            var onDrag = Observable.FromEvent<UIEventListener.VectorDelegate, Vector2>(
                                h => (go, delta) => h(delta),
                                h => eventListener.onDrag += h,
                                h => eventListener.onDrag -= h);

            // onPress carries true on press and false on release. The long-tap start stream below
            // fires when a press lasts 130 ms with stock above zero and no drag or release in
            // between. It ends when a drag or release comes first, and Repeat re-arms it. The end
            // stream takes the first release after each start, and the move stream passes every
            // drag from a start until release.
            var onTouchStart = onPress.Where(a => a);
            var onTouchEnd = onPress.Where(a => a == false);

            //①LongTapしてからドラッグをスタートしたのか
            var OnLongTapDragStart = onTouchStart
                                        .Delay(TimeSpan.FromMilliseconds(130))
                                        .Where( _ => GlobalObject.Instance.UserWarehouse.GetItemAmount(trashItem.item_id) > 0)
                                        .Select(_ => new Tuple<Vector3, TrashIcon>(Input.mousePosition, this))
                                        .TakeUntil(onDrag
                                                    .Select(_ => Unit.Default)
                                                    .Merge(onTouchEnd.Select(_ => Unit.Default)))
                                        .Repeat();

            //②ドラッグスタート後にタップが離された
            var OnLongTapDragEnd = OnLongTapDragStart
                                    .SelectMany(_ => onTouchEnd)
                                    .Select(_ => new Tuple<Vector3, TrashIcon>(Input.mousePosition, this))
                                    .Take(1)
                                    .Repeat();

            //③ドラッグスタート後にドラッグ移動中
            var OnLongTapDragMove = OnLongTapDragStart
                                        .SelectMany(_ => onDrag)
                                        .Select(_ => new Tuple<Vector3, TrashIcon>(Input.mousePosition, this))
                                        .TakeUntil(onTouchEnd)
                                        .Repeat();

            // Waits one frame before reading Screen.height and subscribing.
            yield return null;
            // Converts the UI's 50-unit lift into screen pixels. With Screen.height 1280 and
            // UIManager Height 640, ratio is 2 and the icon sits 100 pixels above the finger.
            var ratio = Screen.height / UIManager.Instance.Height;
            Func<Vector3> getTouchPosition = () => Input.mousePosition + Vector3.up * 50 * ratio;

            // Resets dumpStarted on each long-tap start, so a new drag can hand over to the parent
            // again.
            OnLongTapDragStart.Subscribe(_ =>
            {
                container.position = UICamera.mainCamera.ScreenToWorldPoint(getTouchPosition());
                ToLarge();
                Pop();
                dumpStarted = false;
            }).AddTo(disposables);

             OnLongTapDragMove.Subscribe(_ =>
             {
                 if (!dumpStarted)
                 {
                     container.position = UICamera.mainCamera.ScreenToWorldPoint(getTouchPosition());
                     // The handover happens once per drag. After it, dumpStarted sends every later
                     // move to parent.DumpTrashMove, and the icon stops following the finger.
                     if (container.localPosition.x > 150)
                     {
                         if (container.parent != this.cachedTransform)
                         {
                             container.parent = this.cachedTransform;
                             container.BroadcastMessage("OnEnable", SendMessageOptions.DontRequireReceiver);
                         }
                         dumpStarted = true;
                         // ToSmall's DOKill also stops any unfinished Pop tweens before the icon
                         // slides back.
                         ToSmall();
                         container.DOLocalMove(Vector3.zero, 0.3f); //(戻る)
                         parent.DumpTrashStart(trashItem);
                     }
                 }
                 else
                 {
                     parent.DumpTrashMove(Input.mousePosition);
                 }

             }).AddTo(disposables);

            // Runs on every release after a long-tap start, whether or not the drop was handed to
            // the parent.
            OnLongTapDragEnd.Subscribe(_ =>
            {
                if (container.parent != this.cachedTransform)
                {
                    container.parent = this.cachedTransform;
                    container.BroadcastMessage("OnEnable", SendMessageOptions.DontRequireReceiver);
                }
                ToSmall();
                container.DOLocalMove(Vector3.zero, 0.3f); //(戻る)
            }).AddTo(disposables);
		}

		/// <summary>
		/// Reads the resting y before tweening, so the second tween, delayed 0.15 s, brings the
		/// icon back to where it started after a 0.15 s rise of 50 * ratio.
		/// </summary>
		private void Pop()
		{
            var ratio = Screen.height / UIManager.Instance.Height;
            var defalutY = container.localPosition.y;
            container.DOLocalMoveY(defalutY + 50 * ratio, 0.15f).SetEase(Ease.InCirc);
            container.DOLocalMoveY(defalutY, 0.15f)
		             .SetDelay(0.15f).SetEase(Ease.InOutExpo);
		}

        private void ToLarge()
        {
            SoundManager.Instance.PlaySE("Sounds/Common/SE/3");
            // Kills running tweens so the new scale doesn't fight one already in flight. ToLarge
            // is called just before Pop, so Pop's tweens aren't affected.
            container.DOKill();
            container.DOScale(Vector3.one * 1.5f, 0.3f);
        }

        private void ToSmall()
        {
            container.DOKill();
            container.DOScale(Vector3.one, 0.3f);
        }

        /// <summary>
        /// Amount(所持量)Catetory(カテゴリー)のString等を代入
        /// </summary>
        private void Render()
        {
            // Reads the item's name from master data and its current stock from the user's
            // warehouse.
            categoryType.text = Master.Item.Get(trashItem.item_id).name;
            amount.text = GlobalObject.Instance.UserWarehouse.GetItemAmount(trashItem.item_id).ToString();
        }
    }
}
