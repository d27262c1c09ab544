/*
 * ItemList mirrors the entries of a FanMenuAdapter as EntityIcons taken from a pool, keeping the
 * icon list in the same order as the adapter. SetAdapter rebuilds the list, then follows OnAdd and
 * OnRemove. Subscriptions live in two groups: disposables for the component's lifetime and
 * onSetAdapterDisposables for the current adapter. ItemListScrollView parents icons under a grid,
 * re-lays the grid on every change, and handles long-tap dragging by moving an icon's container
 * out of the scroll view while scrolling is locked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using DG.Tweening;
using Island.Model.Quest;

namespace Island.UI
{
	public abstract class ItemList : MyMonoBehaviour
	{
		private FanMenuAdapter adapter;
		private EntityIconPool pool;
		protected List<EntityIcon> icons = new List<EntityIcon>();
		private Subject<FanMenuAdapter> onSetAdapter = new Subject<FanMenuAdapter>();
		/// <summary>
		/// Replaced on each SetAdapter, and also added to disposables so destruction ends it.
		/// </summary>
		protected CompositeDisposable onSetAdapterDisposables = new CompositeDisposable();
		protected CompositeDisposable disposables = new CompositeDisposable();
		public IObservable<EntityIcon> OnCreate { get { return pool.OnCreate; } }
		public IObservable<EntityIcon> OnUse { get { return pool.OnUse; } }
		public IObservable<FanMenuAdapter> OnSetAdatepr { get { return onSetAdapter.AsObservable(); } }

		protected override void Awake()
		{
			base.Awake();
			onSetAdapter.AddTo(disposables);
			onSetAdapterDisposables.AddTo(disposables);
			pool = myGameObject.AddComponent<EntityIconPool>();
		}

		/// <summary>
		/// The same adapter again does nothing. Otherwise it disposes the old adapter, drops its
		/// subscriptions, releases every icon and builds one icon per entry. adapter must not be
		/// null, since Count is read.
		/// </summary>
		public void SetAdapter(FanMenuAdapter adapter)
		{
			if (this.adapter == adapter)
			{
				return;
			}

			if (this.adapter != null)
			{
				this.adapter.Dispose();
			}

			onSetAdapterDisposables.Dispose();
			onSetAdapterDisposables = new CompositeDisposable();
			onSetAdapterDisposables.AddTo(disposables);

			foreach (var icon in icons)
			{
				icon.Release();
			}

			icons.Clear();

			this.adapter = adapter;

			for (int i = 0; i < adapter.Count; i++)
			{
				AddIcon(i, adapter[i], false);
			}

			this.adapter.OnAdd.Subscribe(model =>
			{
				// IndexOf supplies the insert position, so icons keep the adapter's order.
				AddIcon(adapter.IndexOf(model), model, true);
			}).AddTo(onSetAdapterDisposables);

			this.adapter.OnRemove.Subscribe(model =>
			{
				RemoveIcon(model);
			}).AddTo(onSetAdapterDisposables);

			// Raised after the icons exist, so subscribers see the filled list.
			onSetAdapter.OnNext(this.adapter);
		}

		private void AddIcon(int index, FanMenuEntity model, bool isAdditional)
		{
			var icon = pool.GetIcon();
			icons.Insert(index, icon);
			icon.SetEntity(model, isAdditional);
			UpdateIconName();
		}

		private void RemoveIcon(FanMenuEntity model)
		{
			// SingleOrDefault throws if two icons share a model; an unknown model leaves the list
			// unchanged.
			var icon = icons.SingleOrDefault(i => i.Model == model);

			if (icon != null)
			{
				icons.Remove(icon);
				UpdateIconName();
			}
		}

		public EntityIcon GetIcon(FanMenuEntity model)
		{
			// ElementAtOrDefault returns null when IndexOf gives -1 or an out-of-range index.
			return icons.ElementAtOrDefault(adapter.IndexOf(model));
		}

		private void UpdateIconName()
		{
			foreach (var icon in icons)
			{
				// Indices shift after each add or remove, so every icon is renamed to its current
				// adapter position, e.g. "0", "1".
				icon.name = adapter.IndexOf(icon.Model).ToString();
			}
		}

		protected virtual void OnDestory()
		{
			disposables.Dispose();
		}

		/// <summary>
		/// Unity calls this one; it forwards to the virtual method so subclasses can extend
		/// cleanup.
		/// </summary>
		private void OnDestroy()
		{
			OnDestory();
		}
	}

	public class ItemListScrollView : ItemList
	{
		protected UIScrollView scrollView;
		protected UIGrid grid;
		protected Transform gridTransform;
		public ReactiveProperty<bool> DragEnabled = new ReactiveProperty<bool>(false);
		protected ScrollViewLocker locker;
		protected Transform escapePanel;
		public UIGrid Grid { get { return grid; } }

		protected override void Awake()
		{
			base.Awake();
			escapePanel = cachedTransform.Find("Panel");
			scrollView = cachedTransform.Find("ScrollView").GetComponent<UIScrollView>();
			grid = cachedTransform.Find("ScrollView/Grid").GetComponent<UIGrid>();
			gridTransform = grid.transform;
			locker = scrollView.GetComponent<ScrollViewLocker>();
			grid.animateSmoothly = true;

			this.OnCreate.Subscribe(icon =>
			{
				icon.transform.parent = gridTransform;

				// While dragging, the container sits under escapePanel, outside the scrolling
				// grid; toggling it inactive and active sets its widgets up again under the new
				// parent.
				icon.LongTapDragStart.Subscribe(_ =>
				{
					locker.LockScroll();
					icon.Container.parent = escapePanel;
					var iconContainer = icon.Container.gameObject;
					iconContainer.SetActive(false);
					iconContainer.SetActive(true);
				}).AddTo(disposables);

				icon.LongTapDragEnd.Subscribe(_ =>
				{
					// On release the container returns to the icon and tweens to its origin over
					// 0.3 seconds; scrolling unlocks only when the tween completes.
					icon.Container.parent = icon.transform;
					icon.Container.DOLocalMove(Vector3.zero, 0.3F).OnComplete(() =>
					{
						locker.UnLockScroll();
						var iconContainer = icon.Container.gameObject;
						iconContainer.SetActive(false);
						iconContainer.SetActive(true);
					});
				}).AddTo(disposables);
			}).AddTo(disposables);

			this.OnUse.Subscribe(icon =>
			{
				// Reused icons take the current drag setting; the subscription below covers icons
				// already in the list when the setting changes.
				icon.DragEnabled = DragEnabled.Value;
			}).AddTo(disposables);

			this.DragEnabled.Subscribe(_ =>
			{
				this.icons.ForEach(icon => icon.DragEnabled = this.DragEnabled.Value);
			}).AddTo(this.disposables);

			this.OnSetAdatepr.Subscribe(adapter =>
			{
				grid.repositionNow = true;
				scrollView.ResetPositionOnNextUpdate();
				// Adds and removes re-trigger grid layout; the subscription ends together with the
				// adapter.
				adapter.OnAdd.Merge(adapter.OnRemove).Subscribe(_ => { grid.repositionNow = true; }).AddTo(onSetAdapterDisposables);
			}).AddTo(disposables);
		}

		public IObservable<Unit> ShowAnimation()
		{
			return null;
		}

		public IObservable<Unit> HideAnimation()
		{
			return null;
		}

		public void ChangeBgTexture(string sprite)
		{
			var bg = GetComponent<UISprite>();
			bg.spriteName = sprite;
		}

	}
}
