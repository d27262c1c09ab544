/*
 * Serves as a base for popup bodies, using a self-referencing generic so the chained setters
 * return the concrete subclass. Awake creates a ContainerPopup around this content, so the popup
 * exists only after Awake. Each show or hide step first runs an overridable Prepare hook and then
 * the container's matching step, and the setters forward to the container.
 */
using System;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UniRx;

namespace Island.UI
{
	/// <summary>
	/// T must be the deriving class itself; the (T)this casts in the setters depend on it.
	/// </summary>
	public abstract class PopupContent<T> : MyMonoBehaviour, IFragment, IPopupContent where T : PopupContent<T>
	{
		public UIWidget widget { get; private set; }
		public ContainerPopup popup { get; private set; }

		protected override void Awake()
		{
			base.Awake();
			widget = myGameObject.GetComponent<UIWidget>();
			popup = ContainerPopup.Create(this);
		}

		/// <summary>
		/// Returns null when the prefab at path has no T0 component.
		/// </summary>
		protected static T0 CreateInstance<T0>(string path) where T0 : PopupContent<T0>
		{
			GameObject go = Util.Instantiate(path);
			return go.GetComponent<T0>();
		}

		/// <summary>
		/// Becomes false after HideClose and true again after SetClose.
		/// </summary>
		private bool canBack = true;

		public virtual bool CanBack {
			get { return canBack; }
		}

		public virtual bool DestroyOnHide {
			get { return true; }
		}

		#region IPopupContent

		public bool IsHideBefore { get { return popup.IsHideBefore; } }
		public bool IsShow { get { return popup.IsShow; } }

		UnityEngine.GameObject IPopupContent.gameObject { get { return base.gameObject; } }
		UnityEngine.Transform IPopupContent.transform { get { return base.transform; } }
		
		protected virtual IObservable<UniRx.Unit> PrepareFromBeforeShow()
		{
			// By default, showing waits two frames before the container's show step runs.
			return UniRx.Observable.Return(UniRx.Unit.Default).DelayFrame(2);
		}

		protected virtual IObservable<UniRx.Unit> PrepareFromAfterShow()
		{
			return UniRx.Observable.Return(UniRx.Unit.Default);
		}

		protected virtual IObservable<UniRx.Unit> PrepareToAfterHide()
		{
			return UniRx.Observable.Return(UniRx.Unit.Default);
		}

		protected virtual IObservable<UniRx.Unit> PrepareToBeforeHide()
		{
			return UniRx.Observable.Return(UniRx.Unit.Default);
		}

		public virtual IObservable<UniRx.Unit> FromBeforeShow()
		{
			// The container step is subscribed only after the hook emits, and it runs once for
			// each value the hook emits.
			return PrepareFromBeforeShow().SelectMany((_) => popup.FromBeforeShow());
		}

		public IObservable<UniRx.Unit> FromAfterShow()
		{
			return PrepareFromAfterShow().SelectMany((_) => popup.FromAfterShow());
		}

		public IObservable<UniRx.Unit> ToAfterHide()
		{
			return PrepareToAfterHide().SelectMany((_) => popup.ToAfterHide());
		}

		public IObservable<UniRx.Unit> ToBeforeHide()
		{
			return PrepareToBeforeHide().SelectMany((_) => popup.ToBeforeHide());
		}

		public void Unshift()
		{
			popup.Unshift();
		}

		public virtual void DelegateEvents()
		{
		}

		public virtual void UnDelegateEvents()
		{
		}

		public T SetTitle(string title)
		{
			popup.SetTitle(title);
			return (T)this;
		}
		
		public T SetPositive(string label, Action onPositive)
		{
			popup.SetPositive(label, onPositive);
			return (T)this;
		}
		
		public T SetPositiveDiamond(int amount, Action onPositive)
		{
			popup.SetPositiveDiamond(amount, onPositive);
			return (T)this;
		}
		
		public T SetPositiveSE(UIButton.SE se)
		{
			popup.SetPositiveSE(se);
			return (T)this;
		}
		
		public T SetNegative(string label, Action onNegative)
		{
			popup.SetNegative(label, onNegative);
			return (T)this;
		}
		
		public T SetNegativeSE(UIButton.SE se)
		{
			popup.SetNegativeSE(se);
			return (T)this;
		}

		public T SetClose(Action onCancel)
		{
			popup.SetClose(onCancel);
			this.canBack = true;
			return (T)this;
		}

		public T HideClose()
		{
			popup.HideClose();
			this.canBack = false;
			return (T)this;
		}
		
		public T SetOnHide(Action onHide)
		{
			popup.SetOnHide(onHide);
			return (T)this;
		}
		
		public T SetDepth(int depth)
		{
			popup.SetDepth(depth);
			return (T)this;
		}

		protected virtual void OnDestroy()
		{

		}

		#endregion
	}
}
