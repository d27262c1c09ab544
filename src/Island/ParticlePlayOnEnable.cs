using System;
using UnityEngine;
using System.Linq;
using UniRx;

namespace Island
{
	/// <summary>
	/// Particle play on enable.
	/// </summary>
	public class ParticlePlayOnEnable :MyMonoBehaviour
	{
		/// <summary>
		/// オンスタートで非アクティブにするかどうか
		/// </summary>
		public bool DisableOnStart = false;

		/// <summary>
		/// エンドで非アクティブにするかどうか
		/// </summary>
		public bool DisableOnEnd = true;

		/// <summary>
		/// パーティクル
		/// </summary>
		protected ParticleSystem[] particles;
		protected double lastDuration;
		
		protected IDisposable disposable;

		/// <summary>
		/// アウェイク
		/// </summary>
		protected override void Awake ()
		{
			base.Awake ();

			// A PlayOnEnable in the children overrides the inspector flags, so both components
			// follow the same settings.
			Island.UI.PlayOnEnable par= GetComponentInChildren<Island.UI.PlayOnEnable>();
			if (par != null){
				DisableOnStart= par.DisableOnStart;
				DisableOnEnd = par.DisableOnEnd;
			}
			// Looping systems never finish, so they are left out of the end-time calculation.
			particles = myGameObject.GetComponentsInChildren<ParticleSystem>().Where (p => !p.loop).ToArray ();
			// The last element has the largest delay plus duration: delay 0.5 with duration 2
			// gives 2.5 s, which beats 2.0 s. With no non-looping system, last is null and
			// lastDuration keeps its default.
			ParticleSystem last = particles.OrderBy (p => p.startDelay + p.duration).LastOrDefault ();
			if (last != null) lastDuration = last.duration + last.startDelay;
		}

		/// <summary>
		/// スタート
		/// </summary>
		protected void Start(){
			if (DisableOnStart) {
				myGameObject.SetActive (false);
			}
		}
		
		/// <summary>
		/// 再生
		/// </summary>
		protected void Play(){
			// Cancels the timer of an earlier play, so it cannot end this playback early after a
			// quick re-enable.
			if (disposable != null) {
				disposable.Dispose ();
			}
			//子階層のParticleSystemを再生する
			foreach (var particle in particles) {
				particle.Play ();
			}
			//指定秒数後に、アニメーション終了時の処理を呼ぶ
			disposable = Observable.Timer (System.TimeSpan.FromSeconds (lastDuration)).Subscribe (_ => {
				OnAnimationEnd ();
			});

		}
		
		/// <summary>
		/// イネーブル
		/// </summary>
		protected  void OnEnable(){
			Play ();
		}

		/// <summary>
		/// ディセーブル
		/// </summary>
		protected void OnDisable(){
			foreach (var particle in particles) {
				particle.Stop ();
				// Rewinds to 0 so the next enable plays from the start.
				particle.time = 0;
			}
		}

		/// <summary>
		/// アニメーションエンド
		/// </summary>
		protected virtual void OnAnimationEnd(){
			if (DisableOnEnd) {
				myGameObject.SetActive (false);
			}
		}

	}

}
