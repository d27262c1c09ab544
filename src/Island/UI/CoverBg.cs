/*
 * Singleton cover that swaps places with the CameraAndSky object behind a one-second fade-out and
 * fade-in. Show and Hide flip isShow before the fade, so a repeated call returns a completed
 * observable at once. The returned observable fires after the swap, just before the fade-in
 * starts.
 */
using UnityEngine;
using System;
using UniRx;

namespace Island.UI
{
	public class CoverBg :  MyMonoBehaviour 
	{
		private static CoverBg instance;
		public static CoverBg Instance
		{
			get
			{
				return instance;
			}
		}
		private GameObject cameraAndSky;

		private bool isShow = true;
		
		void Awake()
		{
			myGameObject = gameObject;
			myTransform = transform;
			cameraAndSky = GameObject.Find("CameraAndSky");
			
			UIStretch stretch = GetComponent<UIStretch>();
			stretch.container = GameObject.Find("UI Root");
			
			instance = this;
		}

		void Start()
		{
			isShow = false;
			// Starts hidden only after Awake has registered the instance, so Instance is already
			// set.
			myGameObject.SetActive(false);
		}

		public IObservable<Unit> Show()
		{
			if (isShow) {
				return Observable.Return(Unit.Default);
			}
			isShow = true;

			Subject<Unit> o = new Subject<Unit>();
			TransitionManager.Instance.FadeOut(1f, false).Subscribe(_ =>
			{
				myGameObject.SetActive(true);
				// CameraAndSky may be absent from the scene, so it is toggled only when Awake
				// found it.
				if (cameraAndSky != null) {
					cameraAndSky.SetActive(false);
				}
				o.OnNext(Unit.Default);
				o.OnCompleted();
				TransitionManager.Instance.FadeIn(1f, false);
			});
			
			return o.AsObservable();
		}

		public IObservable<Unit> Hide()
		{
			if (!isShow) {
				return Observable.Return(Unit.Default);
			}
			isShow = false;

			Subject<Unit> o = new Subject<Unit>();
			TransitionManager.Instance.FadeOut(1f, false).Subscribe(_ =>
			{
				myGameObject.SetActive(false);
				if (cameraAndSky != null) {
					cameraAndSky.SetActive(true);
				}
				o.OnNext(Unit.Default);
				o.OnCompleted();
				TransitionManager.Instance.FadeIn(1f, false);
			});
			
			return o.AsObservable();
		}
		
		void OnDestroy()
		{
			instance = null;
		}
	}
}
