/*
 * Fades the alpha of a full-screen sprite's material for scene transitions, from a persistent
 * object instantiated from a prefab on first access. FadeIn moves alpha to 0 and FadeOut moves it
 * to 1, starting from the current alpha or a reset value, and both return observables. The
 * coroutine versions wait until those observables emit or complete. Starting a fade cancels the
 * running one, so only one fade runs at a time.
 */
using UnityEngine;
using System.Collections;
using UniRx;
using System;

namespace Island {
	public class TransitionManager : MonoBehaviour {
		const float DefaultDuration = 1.0f;

		static TransitionManager instance;
		/// <summary>
		/// Instantiating the prefab runs its Awake, which assigns instance before it is returned.
		/// </summary>
		public static TransitionManager Instance {
			get {
				if (instance == null) {
					var go = Util.Instantiate ("Prefabs/Common/TransitionManager");
				}
				return instance;
			}
		}

		SpriteRenderer spriteRenderer;
		Material spriteMaterial;

		void Awake() {
			instance = this;
			DontDestroyOnLoad (gameObject);

			// Expects a child named Black with a SpriteRenderer. Reading material gives that
			// renderer its own material instance, which every fade then changes.
			spriteRenderer = transform.Find ("Black").GetComponent<SpriteRenderer> ();
			spriteMaterial = spriteRenderer.material;
		}

		IDisposable disposable;

		void Reset(){
			if (disposable != null) {
				disposable.Dispose ();
			}
		}

		/// <summary>
		/// Starting a fade cancels the previous one; that cancelled fade completes without
		/// emitting.
		/// </summary>
		IObservable<Unit> CreateFade(float startAlpha, float endAlpha, float duration){
			Reset ();
			// A change below 0.01 alpha emits at once without touching the sprite.
			if (Mathf.Abs(endAlpha - startAlpha) < 0.01f) {
				return Observable.Return (Unit.Default);
			}

			var subject = new Subject<Unit> ();
			var start = startAlpha;
			var end = endAlpha;
			var finished = false;
			// A fade cancelled before its end completes without emitting; a fade started from a
			// finished one's OnNext does not complete it early.
			var cancel = Disposable.Create (() => { if (!finished) subject.OnCompleted (); });
			disposable = StableCompositeDisposable.Create (cancel, Util.ElapsedStream()
				.TakeWhile(elapsed => elapsed < duration)
				.Subscribe(elapsed => {
					this.SetAlpha(Easing.EaseInOutQuad(elapsed, start, end - start, duration));	
				}, () => {
					// The eased steps stop before elapsed time reaches the duration, so completion
					// sets alpha to exactly the end value before emitting.
					finished = true;
					SetAlpha(end);
					subject.OnNext(Unit.Default);
					subject.OnCompleted();
				}));
			return subject.AsObservable();
		}

		public IObservable<Unit> FadeIn(float duration = DefaultDuration, bool resetToBeginning = false) {
			return CreateFade (resetToBeginning ? 1.0f : spriteMaterial.color.a, 0.0f, duration);
		}

		public IObservable<Unit> FadeOut(float duration = DefaultDuration, bool resetToBeginning = false) {
			return CreateFade (resetToBeginning ? 0.0f : spriteMaterial.color.a, 1.0f, duration);
		}

        public IEnumerator FadeInAsCoroutine(float duration = DefaultDuration) {
			Debug.Log ("#Hoge1");
			bool waiting = true;
            FadeIn(duration).Subscribe(_ => {
				waiting = false;
            }, () => {
				waiting = false;
            });
			Debug.Log ("#Hoge2");
			// The flag is true while waiting and turns false when the fade emits or completes.
			while (waiting) { yield return null; }
        }

        public IEnumerator FadeOutAsCoroutine(float duration = DefaultDuration){
			bool waiting = true;
			FadeOut(duration).Subscribe(_ => {
				waiting = false;
			}, () => {
				waiting = false;
			});
			while (waiting) { yield return null; }
        }

		public void SetRGB(Color color){
			Debug.Log ("SetRGB");
			Debug.Log (color);

			// Keeps the current alpha so a running fade is not disturbed.
			spriteMaterial.color = new Color (color.r, color.g, color.b, spriteMaterial.color.a);
		}

		public void SetAlpha(float alpha){
			spriteMaterial.color = new Color (spriteMaterial.color.r, spriteMaterial.color.g, spriteMaterial.color.b, alpha);
		}

		void OnDestroy(){
			instance = null;
		}
	}
}
