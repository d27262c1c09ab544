/*
 * Full-screen dark overlay under the UI camera that fades in and out with a TweenAlpha and reports
 * taps through OnTap. Show activates it at a given panel depth and plays the fade forward. Hide
 * plays the fade in reverse, and the finish callback deactivates the object only after a reverse
 * play. PutBlackScreen skips the tween and sets the panel alpha directly.
 */
using UnityEngine;

namespace Island.UI
{
	public class BlackBg : MyMonoBehaviour
	{
		protected static BlackBg instance;
		/// <summary>
		/// The getter spawns the prefab and returns the field that the new object's Awake assigns.
		/// </summary>
		public static BlackBg Instance
		{
			get
			{
				if (instance == null) {
					GameObject o = Util.Instantiate ( "Prefabs/UI/BlackBg" );
					o.transform.parent = GameObject.Find ( "UI Root/Camera" ).transform;
					o.transform.localPosition = Vector3.zero;
					o.transform.localScale = Vector3.one;
				}
				return instance;
			}
		}

		protected TweenAlpha alpha;
		protected UIPanel panel;

		protected UIEventListener eventListener;

		protected UniRx.Subject<UniRx.Unit> onTap = new UniRx.Subject<UniRx.Unit> ();
		public System.IObservable<UniRx.Unit> OnTap { get { return UniRx.Observable.AsObservable ( onTap ); } }

		protected override void Awake ()
		{
			base.Awake ();
			instance = this;
			myGameObject = gameObject;
			panel = myGameObject.GetComponent<UIPanel> ();
			alpha = GetComponent<TweenAlpha>();
			
			eventListener = cachedTransform.Find ( "Texture" ).GetComponent<UIEventListener> ();
			eventListener.onClick += OnTapPrivate;

			EventDelegate.Add ( alpha.onFinished, OnHide );

			gameObject.SetActive ( false );
		}

		protected void OnTapPrivate ( GameObject go )
		{
			onTap.OnNext ( UniRx.Unit.Default );
		}

		protected void OnHide ()
		{
			if ( alpha.direction == AnimationOrTween.Direction.Reverse ) {
				gameObject.SetActive ( false );
			}
		}

		public void Show ( int depth = 201 )
		{
			gameObject.SetActive ( true );
			panel.depth = depth;
			alpha.PlayForward ();
		}

		public void Hide ()
		{
			alpha.PlayReverse ();
		}

		public void PutBlackScreen ( float _alpha, int depth = 201 )
		{
			gameObject.SetActive ( true );
			this.alpha.ResetToBeginning ();
			this.panel.alpha = _alpha;
			this.panel.depth = depth;
		}

		/// <summary>
		/// Unsubscribes the tween and tap handlers and clears the singleton so the next access
		/// spawns a new overlay; called from OnDestroy.
		/// </summary>
		protected void OnDestory ()
		{
			EventDelegate.Remove ( alpha.onFinished, OnHide );
			eventListener.onClick -= OnTapPrivate;
			instance = null;
		}

		private void OnDestroy()
		{
			OnDestory();
		}
	}
}
