/*
 * Pop-out menu of four buttons (world map, friend, home, option) toggled by a Trigger button. Show
 * resets the container to full scale and reactivates it, then calls onShown when the longest
 * one-shot NGUI tween finishes. Hide calls onHidden and shrinks the container with a DOTween
 * scale. A click on any of the four buttons also hides the menu, and the On* properties expose
 * those clicks to other code.
 */
using UnityEngine;
using System;
using UniRx;
using System.Linq;
using Island.Tutorial;
using DG.Tweening;

namespace Island.UI
{
	public class PinterestMenu : MyMonoBehaviour
	{
		public PinterestMenu()
		{
		}

		public IObservable<UIButton> OnWorldMap {
			get { return worldMap.AsClickObservable();}
		}

		public IObservable<UIButton> OnFriend {
			get { return friend.AsClickObservable();}
		}

		public IObservable<UIButton> OnGohome {
			get { return gohome.AsClickObservable();}
		}

		public IObservable<UIButton> OnOption {
			get { return option.AsClickObservable();}
		}

		protected UIButton worldMap;
		protected UIButton friend;
		public UIButton gohome
		{
			get;private set;
		}
		protected UIButton option;

		protected Island.Base.GridContentHome gridContentHome;

		protected GameObject buttonContainer;
		/// <summary>
		/// Flipped by each Show and Hide rather than assigned; the Trigger reads it to choose which
		/// one to call.
		/// </summary>
		protected bool isShow;
		protected Tween tween;

		protected UITweener nguitweener;

		protected CompositeDisposable disposables = new CompositeDisposable();

		protected override void Awake()
		{
			base.Awake();
			worldMap = myTransform.Find("Buttons/WorldMap/Button").GetComponent<UIButton>();
			friend = myTransform.Find("Buttons/Friend/Button").GetComponent<UIButton>();
			gohome = myTransform.Find("Buttons/Home/Button").GetComponent<UIButton>();
			option = myTransform.Find("Buttons/Option/Button").GetComponent<UIButton>();

			gridContentHome = GameObject.FindObjectOfType<Island.Base.GridContentHome>();
			
			myTransform.Find("Trigger").GetComponent<UIButton>().AsClickObservable()
				.Subscribe(_ =>
				{
				if (isShow) 
				{
					Hide ();
				} 
				else 
				{
					Show();
				}
			}).AddTo(disposables);

			buttonContainer = myTransform.Find("Buttons").gameObject;
			
			UITweener[] uiTweens = buttonContainer.GetComponentsInChildren<UITweener>(true);
			// Takes the one-shot tween that ends last (delay plus duration) as the signal that the
			// whole open animation is done.
			nguitweener = uiTweens.Where(t => t.style == UITweener.Style.Once)
				.OrderByDescending(t => t.delay + t.duration).FirstOrDefault();

			Observable.Merge(worldMap.AsClickObservable(), friend.AsClickObservable(), gohome.AsClickObservable(), option.AsClickObservable())
				.Subscribe(_ => Hide())
				.AddTo(disposables);
		}
		
		
		public System.Action onShown;
		public System.Action onHidden;

		public void Hide()
		{

			onHidden.Call();
			if (tween != null) {
				tween.Kill();
			}

			// Replaces any running tween with a 0.3 second scale-down using an InCirc ease.
			tween = buttonContainer.transform.DOScale(Vector3.zero, 0.3f).SetEase(Ease.InCirc);
			isShow = !isShow;
		}

		public void Show()
		{
			if (tween != null) {
				tween.Kill();
			}

			buttonContainer.transform.localScale = Vector3.one;
			// Cycling the active state runs the children's enable handling again, and the finish
			// event used below depends on it.
			buttonContainer.SetActive(false);
			buttonContainer.SetActive(true);
			isShow = !isShow;

			// The handler clears onFinished after calling onShown, so each Show fires onShown at
			// most once.
			EventDelegate.Add(nguitweener.onFinished, () => {
				onShown.Call();
				nguitweener.onFinished.Clear();
			});
		}

		protected void OnDestroy()
		{
			disposables.Dispose();
		}

		public void EnableAvatar(bool isenable)
		{
			// Toggles only the Home button's parent, unlike Enable, which toggles all four.
			myTransform.Find("Buttons/Home/Button").parent.Enable (isenable);
		}

		public void Enable(bool isenable)
		{
			myTransform.Find("Buttons/Home/Button").parent.Enable (isenable);
			myTransform.Find("Buttons/Friend/Button").parent.Enable (isenable);
			myTransform.Find("Buttons/WorldMap/Button").parent.Enable (isenable);
			myTransform.Find("Buttons/Option/Button").parent.Enable (isenable);
		}
	}
}
