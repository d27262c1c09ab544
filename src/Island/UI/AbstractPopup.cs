/*
 * Builds popups that are placed under the UI camera, grow and fade in and out, and share one
 * static stack of open popups. The stack sets each new panel's depth and decides which popup is in
 * front. Each public transition method first runs an overridable Prepare observable and then Show
 * or Hide. FromBeforeShow pushes the popup onto the stack and ToBeforeHide removes it. The close
 * button is wired only once the show animation ends and unwired as soon as Hide starts. Setters
 * return the popup so calls can be chained.
 */
using DG.Tweening;
using UniRx;
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

namespace Island.UI
{
    /// <summary>
    /// UIのタッチを阻害しないでウィンドウを表示する、すべてのポップアップの基底
    /// </summary>
    /// <remarks>
    /// Awake()で親を変更してるので、必ず継承先でも呼び出してください
    /// </remarks>
    public abstract class AbstractPopup : MyMonoBehaviour, IFragment
    {
        /// <summary>
        /// Shared by all popups in show order, so the last element is the frontmost one; IsFront
        /// and the depth chosen in FromBeforeShow both read its end.
        /// </summary>
        static List<AbstractPopup> existingStack = new List<AbstractPopup>();

        protected UIPanel panel;
        protected UILabel title;
        protected UIButton close;

        protected DG.Tweening.Tween playingTween;

        protected TweenAlpha alpha;

        /// <summary>
        /// When this is nonzero (set through SetDepth), FromBeforeShow uses it as the depth instead
        /// of stacking above the current top popup.
        /// </summary>
        protected int settingDepth;

        protected BoxCollider boxCollider;
        protected Transform frame { get { return myTransform; } }
        readonly static Vector3 ScaleShow = Vector3.one;
        /// <summary>
        /// Popups start at 70% scale and Show grows them to full size, so the open animation is a
        /// zoom from 0.7 to 1.
        /// </summary>
        readonly static Vector3 ScaleHide = new Vector3(0.7f, 0.7f, 0.7f);

        /// <summary>
        /// By default closing pops the current fragment; SetClose replaces this action and
        /// HideClose clears it.
        /// </summary>
        protected Action onClose = () => Fragments.Pop();
        protected Action onHide;

        bool canBack = true;

        public static void Clear()
        {
            existingStack.Clear();
        }

        public virtual bool CanBack
        {
            get { return canBack; }
        }

        public virtual bool DestroyOnHide
        {
            get { return true; }
        }
        public bool IsHideBefore { get { return false; } }

        public int Depth
        {
            get { return panel.depth; }
        }

        public bool IsShow { get; private set; }

        /// <summary>
        /// 他のポップアップが表示されていないかどうか
        /// </summary>
        public bool IsFront
        {
            // The && checks IsShow first, so the stack is read only while this popup is shown.
            get { return IsShow && existingStack.Last() == this; }
        }

        protected override void Awake()
        {
            base.Awake();

            // Moves the popup under the UI camera node and resets its local transform, with the
            // scale set to ScaleHide so Show's tween has something to grow from.
            var parent = GameObject.Find("UI Root/Camera").transform;
            myTransform.parent = parent;
            myTransform.localPosition = Vector3.zero;
            myTransform.localRotation = Quaternion.identity;
            myTransform.localScale = ScaleHide;

            // The fade tween is added disabled; Show and Hide drive it with PlayForward and
            // PlayReverse.
            alpha = myGameObject.AddComponent<TweenAlpha>();
            alpha.from = 0f;
            alpha.to = 1f;
            alpha.duration = 0.3f;
            alpha.enabled = false;

            IsShow = false;

            panel = myGameObject.GetComponent<UIPanel>();
            title = myTransform.Find("Frame/Title/Label").GetComponent<UILabel>();
            close = myTransform.Find("Frame/Close").GetComponent<UIButton>();

            // Show sizes this collider to the full UI width and height and turns it on; Hide turns
            // it off.
            boxCollider = myGameObject.AddComponent<BoxCollider>();
        }

        protected virtual void Start()
        {
            //Showフラグがオフなら最初から隠しとく
            if (!IsShow)
            {
                // If nothing has shown the popup before Start, it is deactivated and made
                // transparent, so the first Show fades in from alpha 0.
                myGameObject.SetActive(false);
                alpha.value = alpha.from;
            }
        }

        public AbstractPopup SetTitle(string title)
        {
            this.title.text = title;

            return this;
        }

        protected virtual IObservable<Unit> PrepareFromBeforeShow()
        {
            return Observable.Return(Unit.Default);
        }

        protected virtual IObservable<Unit> PrepareFromAfterShow()
        {
            return Observable.Return(Unit.Default);
        }

        protected virtual IObservable<Unit> PrepareToAfterHide()
        {
            return Observable.Return(Unit.Default);
        }

        protected virtual IObservable<Unit> PrepareToBeforeHide()
        {
            return Observable.Return(Unit.Default);
        }

        public IObservable<Unit> FromBeforeShow()
        {
            BlackBg.Instance.Show(201);

            if (!IsShow)
            {
                // Example: if the top of the stack has depth 5 and settingDepth is 0, this panel
                // gets 6; with an empty stack it gets its own depth plus 1; after SetDepth(10) it
                // gets 10.
                int depth = panel.depth;
                var popup = existingStack.LastOrDefault();
                if (popup != null)
                {
                    depth = popup.Depth;
                }
                panel.depth = settingDepth == 0 ? depth + 1 : settingDepth;
                // The popup is added only while it is not shown, so repeated show calls do not add
                // it twice.
                existingStack.Add(this);
            }
            
            // Show runs only after the preparation observable emits a value.
            return PrepareFromBeforeShow().SelectMany(_ => Show());
        }

        public IObservable<Unit> FromAfterShow()
        {
            BlackBg.Instance.Show(201);

            // Unlike FromBeforeShow, this leaves the stack and the panel depth unchanged.
            return PrepareFromAfterShow().SelectMany(_ => Show());
        }

        public IObservable<Unit> ToAfterHide()
        {
            return PrepareToAfterHide().SelectMany(_ => Hide());
        }

        public IObservable<Unit> ToBeforeHide()
        {
            if (IsShow)
            {
                // The popup leaves the stack before its hide animation starts, so the popup under
                // it becomes front at once.
                existingStack.Remove(this);
            }

            var observable = PrepareToBeforeHide().SelectMany(_ => Hide());

            if (DestroyOnHide)
            {
                // Connecting here starts the hide once; the caller shares the same run and is
                // told when it ends, after which the object is destroyed.
                var shared = observable.PublishLast();
                shared.Subscribe(_ => GameObject.Destroy(myGameObject));
                shared.Connect();
                observable = shared;
            }

            return observable;
        }

        protected IObservable<Unit> Show()
        {
            // The collider is resized before the IsShow check, so a repeated call still matches it
            // to the current UI size.
            boxCollider.size = new Vector3(UIManager.Instance.Width, UIManager.Instance.Height, 0);
            boxCollider.enabled = true;

            if (IsShow)
            {
                return Observable.Return(Unit.Default);
            }

            IsShow = true;
            myGameObject.SetActive(true);

            // Killing the running tween lets a Show interrupt a half-finished Hide without that
            // tween's OnComplete deactivating the object afterwards.
            if (playingTween != null)
            {
                playingTween.Kill();
            }

            alpha.PlayForward();

            // DelegateEvents runs only when the scale-up finishes, so the close button can't be
            // clicked during the animation.
            playingTween = myTransform
                .DOScale(ScaleShow, 0.3f)
                .SetEase(Ease.InCubic)
                .OnComplete(DelegateEvents);

            return playingTween.AsObservable();
        }

        protected IObservable<Unit> Hide()
        {
            // Hiding a popup that is already hidden changes nothing and completes at once.
            if (!IsShow)
            {
                return Observable.Return(Unit.Default);
            }

            IsShow = false;
            boxCollider.enabled = false;

            // This popup's IsShow is already false here, so the black background goes only when no
            // other popup on the stack is still shown.
            if (!existingStack.Any(p => p.IsShow))
            {
                BlackBg.Instance.Hide();
            }

            // Events are unwired before the fade-out, so buttons can't fire while the popup is
            // closing.
            UnDelegateEvents();

            if (playingTween != null)
            {
                playingTween.Kill();
            }

            alpha.PlayReverse();

            playingTween = myTransform
                .DOScale(ScaleHide, 0.3f)
                .SetEase(Ease.InCubic)
                .OnComplete(() =>
                {
                    myGameObject.SetActive(false);
                    // onHide runs after the object has been deactivated at the end of the shrink.
                    onHide.Call();
                });

            return playingTween.AsObservable();
        }

        public void Unshift()
        {
            // Inserts at the bottom of the stack, so this popup neither becomes front nor sets the
            // depth for the next popup.
            existingStack.Insert(0, this);
        }

        protected virtual void DelegateEvents()
        {
            EventDelegate.Add(close.onClick, OnClickClose);
        }

        protected virtual void UnDelegateEvents()
        {
            EventDelegate.Remove(close.onClick, OnClickClose);
        }

        protected void OnClick()
        {
            // Closing this way works only for the frontmost popup and only while backing out is
            // allowed.
            if (IsFront && CanBack)
            {
                OnClickClose();
            }
        }

        protected virtual void OnClickClose()
        {
            onClose.Call();
        }

        public AbstractPopup SetClose(Action onClose)
        {
            this.onClose = onClose;

            close.gameObject.SetActive(true);

            // Showing the close button also re-enables CanBack; HideClose turns both off together.
            canBack = true;

            return this;
        }

        public AbstractPopup HideClose()
        {
            onClose = null;

            close.gameObject.SetActive(false);

            canBack = false;

            return this;
        }

        public AbstractPopup SetOnHide(Action onHide)
        {
            this.onHide = onHide;

            return this;
        }

        public AbstractPopup SetDepth(int depth)
        {
            panel.depth = depth;
            // The depth is also stored, so a later FromBeforeShow keeps it instead of stacking
            // above the top popup.
            settingDepth = depth;
            return this;
        }

        protected virtual void OnDestroy()
        {
            // Removing the popup here keeps a popup destroyed without hiding from staying on the
            // stack and being taken as front.
            existingStack.Remove(this);
            onClose = null;
            onHide = null;
            UnDelegateEvents();
        }
    }
}
