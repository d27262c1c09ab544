/*
 * Adds landscape size correction for particles to the tween-on-enable behaviour. Awake multiplies
 * every child particle system's start size by 1.7 if the screen is already landscape. After that,
 * the early static orientation event scales the sizes up or back down, and OnDestroy unsubscribes
 * from it. OnClose plays every tween in reverse.
 */
using UnityEngine;
using Island;

namespace Island.UI
{
	public class PlayOnEnableParticle : PlayOnEnable
	{
		/// <summary>
		/// The particles.
		/// </summary>
		ParticleSystem[] particles;
		
		// 横向き時にEffectが小さくなりすぎるのを防ぐため
		float scaleLandscape = 1.7f;

		protected override void Awake ()
		{
			base.Awake ();
			particles = this.gameObject.GetComponentsInChildren<ParticleSystem>();
			if(OrientationObserver.IsLandscape()){
				foreach(var p in particles){
					p.startSize *= scaleLandscape;
				}
			}
			// The early event fires before the regular OnOrientationChange handlers, so sizes are
			// corrected before other listeners react.
			OrientationObserver.OnOrientationChangeEalry += OnOrientationChange;
		}

		protected override void Start ()
		{
			base.Start ();
		}
		
		protected override void OnEnable ()
		{
			base.OnEnable ();
		}
		
		protected override void OnDisable ()
		{
			base.OnDisable ();
		}

		protected override void OnAnimationEnd ()
		{
			base.OnAnimationEnd ();
		}
		
		protected override void OnDestroy ()
		{
			// The static event holds a reference to this handler, so the handler must be removed
			// before the object goes away.
			OrientationObserver.OnOrientationChangeEalry -= OnOrientationChange;
			base.OnDestroy ();
		}

		/// <summary>
		/// 閉じる
		/// </summary>
		public void OnClose(){
			foreach (UITweener tweener in tweeners) {
				tweener.PlayReverse ();
			}
		}


		/// <summary>
		/// 方向が変わったとき
		/// </summary>
		/// <param name="previous">変更前の画面方向</param>
		/// <param name="current">現在の画面方向</param>
		protected virtual void OnOrientationChange(ScreenOrientation previous, ScreenOrientation current){
			// Entering landscape multiplies and leaving it divides: a startSize of 1.0
			// becomes 1.7, then returns to 1.0.
			bool wasLandscape = previous == ScreenOrientation.LandscapeLeft || previous == ScreenOrientation.LandscapeRight;
			bool isLandscape = current == ScreenOrientation.LandscapeLeft || current == ScreenOrientation.LandscapeRight;
			if(isLandscape && !wasLandscape){
				foreach(var p in particles){
					p.startSize *= scaleLandscape;
				}
			} else if(!isLandscape && wasLandscape){
				foreach( var p in particles ){
					p.startSize /= scaleLandscape;
				}
			}

		}

	}
}
