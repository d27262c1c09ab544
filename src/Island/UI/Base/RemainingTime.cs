/*
 * Shows a floating countdown gauge above one grid object, with a crystal button that offers to
 * finish the wait at once. Show stores the start and end times and plays the scale and fade tweens
 * in. Each frame, Update turns the elapsed share of the span into the bar fill and a formatted
 * remaining-seconds readout, and moves the widget to the target's screen position. Once the span
 * has passed or the target is gone, Update calls Hide. Hide zeroes the tweens and deactivates the
 * object, and both Show and Hide push a shown flag to WhenShown subscribers.
 */
using UnityEngine;

namespace Island.UI.Base
{
	public class RemainingTime : MyMonoBehaviour
	{
		protected static RemainingTime instance;
		/// <summary>
		/// Spawned from the RemainingTime prefab on first access and reused while that object
		/// lives.
		/// </summary>
		public static RemainingTime Instance
		{
			get
			{
				if (instance == null) {
					GameObject r = Util.Instantiate ( "Prefabs/UI/RemainingTime" );
					instance = r.GetComponent<RemainingTime> ();
				}
				return instance;
			}
		}

		public UIButton crystal {
			get;
			private set;
		}

		protected UISprite progressBar;
		protected UILabel key1, key2, value1, value2;
		protected TweenAlpha alpha1, alpha2;
		protected TweenScale scale1;

		protected Island.Base.GridContent target;
		protected Island.Model.Recipe recipe;
		/// <summary>
		/// Whole seconds left, rounded, refreshed by Update only while IsStop is false, so it keeps
		/// its last value while stopped.
		/// </summary>
		public int remaining {
			get;
			private set;
		}
		protected bool isShow;
		public bool IsShow {
			get {
				return isShow;
			}
		}

		protected System.DateTime begin, end;
		protected System.TimeSpan duration;

		/// <summary>
		/// While set, Update freezes the bar and labels but still follows the target, and the
		/// crystal cost is priced at the full duration.
		/// </summary>
		public bool IsStop;

		/// <summary>
		/// A replay subject, so late subscribers also receive every earlier shown and hidden flag
		/// in order.
		/// </summary>
		protected UniRx.ReplaySubject<System.Tuple<bool>> whenShown = new UniRx.ReplaySubject<System.Tuple<bool>> ();
		public System.IObservable<System.Tuple<bool>> WhenShown { get { return UniRx.Observable.AsObservable ( whenShown ); } }

		public System.Action<UIButton> onPopupShown;

		protected override void Awake ()
		{
			base.Awake ();

			progressBar = cachedTransform.Find ( "Gauge/Sprite/guage_time" ).GetComponent<UISprite> ();
			key1 = cachedTransform.Find ( "Gauge/Key1" ).GetComponent<UILabel> ();
			key2 = cachedTransform.Find ( "Gauge/Key2" ).GetComponent<UILabel> ();
			value1 = cachedTransform.Find ( "Gauge/Value1" ).GetComponent<UILabel> ();
			value2 = cachedTransform.Find ( "Gauge/Value2" ).GetComponent<UILabel> ();
			crystal = cachedTransform.Find ( "CrystalButton" ).GetComponent<UIButton> ();

			alpha1 = cachedTransform.Find ( "Gauge" ).GetComponent<TweenAlpha> ();
			alpha2 = cachedTransform.Find ( "CrystalButton" ).GetComponent<TweenAlpha> ();
			scale1 = cachedTransform.Find ( "Gauge" ).GetComponent<TweenScale> ();

			cachedTransform.parent = UICamera.mainCamera.transform;
			cachedTransform.localScale = Vector3.one;

			EventDelegate.Add (crystal.onClick, OnCrystalClick);
		}

		protected virtual void Update ()
		{
			if ( !isShow ) return;
			var nowdif = Timer.NowDateTime () - begin;
			// Example: begin 10:00:00 and end 10:01:40 (100 s) with now 10:00:25 give ratio 0.25,
			// fill 0.75 and remaining 75.
			var elapsedRatio = nowdif.TotalMilliseconds / duration.TotalMilliseconds;
			if ( elapsedRatio <= 1 && target != null ) {
				if ( !IsStop ) {
					progressBar.fillAmount = ( float )( 1 - elapsedRatio );
					remaining = Mathf.RoundToInt ( ( float )( duration.TotalSeconds - nowdif.TotalSeconds ) );
					var arr = Util.SecondsToFormattedArray ( remaining );
					value1.text = arr [0]; key1.text = arr [1];
					value2.text = arr [2]; key2.text = arr [3];
				}

				var pos = Island.Base.BaseCamera.Instance.Camera.WorldToScreenPoint ( target.Transform.position );
				// Lifts the widget 150 UI units above the target, converted to pixels by the ratio
				// of screen height to UI height.
				pos.y += 150 * ( ( float )Screen.height / UIManager.Instance.Height );
				pos.z = 0;
				cachedTransform.position = UICamera.mainCamera.ScreenToWorldPoint ( pos );
			} else {
				Hide ();
			}
		}

		public void Show ( Island.Base.GridContent target, System.DateTime begin, System.DateTime end )
		{
			// An end time already passed hides at once rather than showing a negative countdown.
			if ( Timer.NowDateTime () >= end ) { Hide(); return; }
			this.target = target;
			this.begin = begin;
			this.end = end;
			duration = this.end - this.begin;
			isShow = true;
			myGameObject.SetActive ( true );

			scale1.PlayForward ();
			alpha1.PlayForward ();
			alpha2.PlayForward ();

			// Runs one Update at once so the bar, labels and position are right before the tweens
			// appear.
			Update();

			whenShown.OnNext ( System.Tuple.Create ( true ) );
		}
		public void Hide ()
		{
			Debug.Log ( "RemainingTime.Instance.Hide1" );
			isShow = false;
			scale1.value = Vector3.zero;
			alpha1.value = 0;
			alpha2.value = 0;
			myGameObject.SetActive ( false );

			whenShown.OnNext ( System.Tuple.Create ( false ) );
		}

		protected virtual void OnCrystalClick ()
		{
			var popup = DiamondPopup.Create ()
				.SetTitle ( "確認" )
				.SetText ( "ダイヤを消費して今すぐ完了しますか？" )
				.SetDiamond ( () => {
					var n = Timer.NowDateTime () - begin;
					if ( IsStop ) n = System.TimeSpan.FromSeconds ( 0 );
					// The cost is computed from the seconds left when the popup asks for it; while
					// IsStop, elapsed time counts as zero.
					return Island.Model.ShorterTimes.GetCrystalAmount ( Mathf.RoundToInt ( ( float )( duration.TotalSeconds - n.TotalSeconds ) ) );
				} )
				.SetPositive ( "完了する", () => {
					// Hides and pops the popup only when DoShorterTimes reports success.
					if ( Island.Model.ShorterTimes.DoShorterTimes ( target ) ) {
						Hide ();
						Fragments.Pop ( 1 );
					}
				} );
			if ( IsStop ) popup.HideClose ();

			onPopupShown.Call ( popup.popup.positiveButton );
			Fragments.Push ( popup );
		}
	}
}
