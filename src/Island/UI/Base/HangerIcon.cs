/*
 * An avatar item icon on a hanger rack. Awake turns the listener's press and drag events into Rx
 * streams and builds a Click stream of press-release pairs that a 400 ms hold or any drag cancels.
 * On each click the icon equips the item on the avatar model and plays a swing and shake
 * animation. SetAvatarModel must run before Init and before any click, since both use the avatar.
 * The equipped mark is refreshed on Init and on avatar changes while the icon is active.
 */
using System;
using DG.Tweening;
using Island.Master;
using Island.Model;
using UniRx;
using UnityEngine;


namespace Island.UI.Base
{
	/// <summary>
	/// ハンガーラックの中のアバターのアイコン
	/// </summary>
	public class HangerIcon : MyMonoBehaviour 
	{
        public static HangerIcon Create(Transform parent)
        {
            var obj = Util.Instantiate("Prefabs/NewUI/Base/HangerIcon");
            obj.transform.parent = parent;
            obj.transform.localScale = Vector3.one;
            
            return obj.GetComponent<HangerIcon>();
        }
        
        protected Transform pivot;
	    protected Icon icon;
	    protected UIEventListener eventListener;		

        /// <summary>
        /// Set by Init; read by the click handler and by the equipped mark.
        /// </summary>
        protected int item_id;

        
        // 装備中を示すグラフィック
        protected GameObject equipped;

        protected EquippedAvatar avatar;

        // ハンガーアイコンのアニメーション参照用
	    protected Sequence sequence;
	    protected Tweener scale;
	    
	    /// <summary>
	    /// Holds the click and avatar-change subscriptions; disposed in OnDestroy.
	    /// </summary>
	    protected CompositeDisposable disposables = new CompositeDisposable();
        
        public IObservable<HangerIcon> Click{get; private set; }

	    
	    protected override void Awake ()
        {
            base.Awake();
            
	        pivot = myTransform.Find("Pivot");
	        icon = myTransform.Find("Pivot/Container/Icon").GetComponent<Icon>();
	        equipped = myTransform.Find("Pivot/Container/Equipped").gameObject;
	        eventListener = myTransform.GetComponent<UIEventListener>();

	        var onPress = Observable.FromEvent<UIEventListener.BoolDelegate, bool>(
                h => new UIEventListener.BoolDelegate((GameObject go, bool isDown) => h(isDown)),
                h => eventListener.onPress += h, h => eventListener.onPress -= h);
	        var onDrag = Observable.FromEvent<UIEventListener.VectorDelegate, Vector2>(
                h => new UIEventListener.VectorDelegate((GameObject go, Vector2 delta) => h(delta)),
                h => eventListener.onDrag += h, h => eventListener.onDrag -= h);
	        
	        var pressed = onPress.Where(a => a);
	        // Skip(1) drops the first press event each subscription sees. So after the click chain
	        // restarts because of a long press or drag, the release of that same touch is not
	        // paired with the next press.
	        var released = onPress.Skip(1).Where(a => !a);
	        
	        // Emits the pointer position and item_id if a press lasts 400 ms without a release or
	        // drag; Repeat resubscribes after each cancel.
	        var longPress = Observable.Repeat(pressed.Delay(TimeSpan.FromMilliseconds(400))
                                         .Select(_ => new Tuple<Vector3, int>(Input.mousePosition, item_id))
                                         .TakeUntil(Observable.Merge(released.Select(_ => Unit.Default), onDrag.Select(_ => Unit.Default))));

	        // Pairs each press with its release; once a long press or drag ends the chain, Repeat
	        // restarts it so the next tap counts again.
	        Click = Observable.Repeat(
                pressed.Zip(released, (a, b) => Unit.Default)
	                .Select(_ => this)
	                .TakeUntil(Observable.Merge(longPress.Select(_ => Unit.Default), onDrag.Select(_ => Unit.Default))));

	        // Click is cold, so this subscription and the next each build their own press and
	        // release chain.
	        Click.Subscribe(_ => avatar.Equip(item_id)).AddTo(disposables);
	        Click.Subscribe(_ =>
            {
                // Kills any running animation first so repeated clicks restart it from rest.
                StopAnimation();
                // Swings the pivot with shrinking amplitude, 14, -14, 7, -7 then 0 degrees, over
                // 3.8 seconds in all.
                sequence = DOTween.Sequence()
                                  .Append(pivot.DOLocalRotate(new Vector3(0, 0, 14), 0.5f).SetEase(Ease.InQuart))
                                  .Append(pivot.DOLocalRotate(new Vector3(0, 0, -14), 1f).SetEase(Ease.OutQuad))
                                  .Append(pivot.DOLocalRotate(new Vector3(0, 0, 7), 0.9f).SetEase(Ease.OutQuad))
                                  .Append(pivot.DOLocalRotate(new Vector3(0, 0, -7), 0.8f).SetEase(Ease.OutQuad))
                                  .Append(pivot.DOLocalRotate(Vector3.zero, 0.6f).SetEase(Ease.InOutSine))
                                  .Play();

                // Shakes the scale for one second alongside the swing.
                scale = pivot.DOShakeScale(1, new Vector3(0.14f, 0.14f), 10, 90);            
            })
	        .AddTo(disposables);
	        
        }
	    
	    void UpdateEquippedMark()
        {
            var master = Item.Get(item_id);
            // The mark shows when the avatar's item for this item's avatar type is this item.
            equipped.SetActive(avatar.GetItemIdByType(master.Avatar.avatar_type) == item_id);
        }

        
        public void SetAvatarModel(EquippedAvatar avatar)
        {
            this.avatar = avatar;

            // Changes that arrive while the icon is inactive are skipped; Init refreshes the mark
            // again.
            this.avatar.Changes.Where(_ => myGameObject.activeSelf).Subscribe(change => UpdateEquippedMark()).AddTo(disposables);
        }
		
		
		public void Init(int item_id)
        {
            this.item_id = item_id;
            
            var master = Item.Get(item_id);

            icon.Render(master);

            UpdateEquippedMark();
        }
        
        
        public void Show()
        {
            myGameObject.SetActive(true);
        }


        public void StopAnimation()
        {
            if (scale != null)
            {
                scale.Kill();
                // Killing a tween leaves the pivot where it stopped, so scale and rotation are
                // reset by hand.
                pivot.localScale = Vector3.one;
            }

            if (sequence != null)
            {
                sequence.Kill();
                pivot.localRotation = Quaternion.identity;
            }
        }

		
        public void Hide()
        {
            myGameObject.SetActive(false);
        }

	    protected void OnDestroy()
	    {
            disposables.Dispose();
	    }
	}
}
