/*
 * Plays background music and sound effects from one persistent object that is created on first
 * use. Music is a stack of clip paths. Each change to the top of the stack goes through
 * CrossFadeBGM, which fades the old source out while the new clip fades in. Audio sources are
 * recycled through one pool shared by music and effects. The fades and loads of the latest
 * cross-fade sit in a composite nested inside the one Clear disposes, and that outer composite
 * also holds every effect.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UniRx;
using System.Linq;

namespace Island {
	public class SoundManager : MonoBehaviour {
		/// <summary>
		/// Owns one effect: the constructor loads the clip and plays it once loaded, and Dispose
		/// cancels the load and returns the source to the pool. Volume is read once, when the
		/// effect starts.
		/// </summary>
		public class SEData :System.IDisposable{
			public AudioSource source;
			public string name;
			public bool loop;
			protected float volume;
			protected System.IDisposable disposable;

			public SEData(AudioSource src, string n, bool loop, float volume) {
				this.source = src;
				this.name = n;
				this.volume = volume;
				disposable = Pool.LoadFromBundleAsync<AudioClip> (name)
					.Subscribe ((clip) => {
						// Dispose nulls the source, so a clip that arrives after disposal does not
						// play on a source already back in the pool.
						if(source!=null){
							source.volume=volume;
							source.clip = clip;
							source.loop = loop;
							source.Play();
						}
				});
			}

			public void Dispose(){
				disposable.Dispose ();
				Instance.ReleaseAudioSource (source);
				source = null;
			}
		}

		private const int MAX_SE_BUFFER = 4;

		private const float BaseBGMVolume = 0.5f;

        static SoundManager instance;

        public readonly ReactiveProperty<float> BGMVolume = new ReactiveProperty<float> (1);
        public readonly ReactiveProperty<float> SEVolume = new ReactiveProperty<float> (1);

		List<AudioSource> sourcePool = new List<AudioSource>();

		public string currentBgm;

		List<string> stack = new List<string>();

        /// <summary>
        /// The first access creates a GameObject with this component. Its Awake then sets instance,
        /// keeps the object across scene loads and adds an audio listener.
        /// </summary>
        public static SoundManager Instance { 
			get{
				if(instance==null){
					var go = new GameObject();
					go.name = "SoundManager";
					instance = go.AddComponent<SoundManager> ();
				}
				return instance;
			}
		}

		CompositeDisposable disposableOnClear = new CompositeDisposable();

		AudioSource currentSource;
		AudioListener currentListener;

		void Awake(){
			DontDestroyOnLoad (gameObject);
			instance = this;
			SetListener(gameObject.AddComponent<AudioListener> ());
		}

		#region BGM

		public void PushBGM(string path,float duration = 2){
			currentBgm = path;
			// A path already on the stack is not added again and starts no fade, even if it is not
			// on top; only currentBgm is updated.
			if (stack.Contains(path)) {
				return;
			}

			stack.Add(path);
			CrossFadeBGM (path, duration);
		}

		public void PopBGM(){
			if (stack.Count == 0) {
				return;
			}

			// The stack holds no duplicates, so removing the last path by value removes the top.
			// The new top then fades in, or the music fades to silence once the stack is empty.
			var removed = stack.Last ();
			stack.Remove (removed);
			if (0 < stack.Count) {
				CrossFadeBGM (stack.Last (), 2.0f);
			} else {
				CrossFadeBGM (null, 2.0f);
			}
		}

		public void RemoveBGM(string path){
			if (stack.Count == 0) {
				return;
			}

			var removed = stack.Last ();
			stack.Remove (path);

			// Only removing the top track changes what is heard; removing a lower one just edits
			// the stack.
			if (0 < stack.Count && path == removed) {
				CrossFadeBGM (stack.Last (), 2.0f);
			} else if (path == removed) {
				CrossFadeBGM (null, 2.0f);
			}
		}

		public void ReplaceBGM(string before, string after){

			if (!stack.Contains (before) && !stack.Contains (after)) {
				PushBGM (after);
				return;
			} 

			if(stack.Contains(after)) {
				return;
			}
		
			// At this point before is on the stack and after is not. After takes before's slot,
			// and it fades in only when before was the playing track.
			var nowBgm = stack.Last ();
			if (nowBgm == before) {
				CrossFadeBGM (after, 2);	
			}
			int index = stack.IndexOf (before);
			stack.Insert (index, after);
			stack.Remove (before);
		}

		AudioSource GetAudioSource() {
			if (0 < sourcePool.Count) {
				var s = sourcePool.First ();
				sourcePool.Remove (s);
				return s;
			}
			var source = gameObject.AddComponent<AudioSource> ();
			source.loop = true;
			return source;
		}

		void ReleaseAudioSource(AudioSource source) {
			if (source != null) {
				source.Stop ();
				source.clip = null;
				if (!sourcePool.Contains (source)) {
					sourcePool.Add (source);
				}
			}
		}

		public string nowSoundPath;

		public void CrossFadeBGM(string path, float duration = 2.0f){
            
			DisposeOnChange ();

			if (currentSource != null) {
				var previous = currentSource;
				currentSource = null;
				// Converts the source's actual volume back to a 0-1 level. For example, 0.25 with
				// BGMVolume 1 gives 0.5, and halfway through a 2 s fade the source is set to 0.5 *
				// 0.5 * 1 * 0.5 = 0.125.
				var startVolume = previous.volume / BGMVolume.Value / BaseBGMVolume;

				Util.ElapsedStream ()
					.TakeWhile (t => t < duration)
					.Select (t => startVolume * (1 - (t / duration)))
					.Finally (() => {
						previous.volume = 0;
						if (previous != currentSource) {
							ReleaseAudioSource(previous);
						}
					})
					.Subscribe (volume => {
						previous.volume = volume * BGMVolume.Value * BaseBGMVolume;
					}).AddTo (disposableOnChange);
			}
			nowSoundPath = path;
			// With the BGM option at zero, the old track still fades out but no new one is loaded.
			if (OptionManager.Instance.BGM.Value == 0) {
				return;
			}

			if (path != null) {
				Pool.LoadFromBundleAsync<AudioClip> (path)
					.Subscribe (clip => {
						var source = GetAudioSource();
						source.volume = 0;
						source.loop = true;
						source.clip = clip;
						source.Play ();
						currentSource = source;

						// Fades in from 0 to BGMVolume * BaseBGMVolume. At t = 0.5 of a 2 s fade
						// with BGMVolume 1 the volume is 0.25 * 0.5 = 0.125, and Finally sets the
						// full level.
						Util.ElapsedStream ()
						.TakeWhile (t => t < duration)
						.Select (t => t / duration)
						.Finally (() => {
							source.volume = BGMVolume.Value * BaseBGMVolume;
						})
						.Subscribe (volume => {
							source.volume = volume * BGMVolume.Value * BaseBGMVolume;
						}).AddTo (disposableOnChange);
					}).AddTo(disposableOnChange);
			}
		}

		/// <summary>
		/// Empties the stack, cancels every effect and fade through the outer composite, and
		/// returns the current music source to the pool without a fade.
		/// </summary>
		public void Clear(){
			stack.Clear ();
			if (disposableOnClear != null) {
				disposableOnClear.Dispose ();
			}
			disposableOnClear = new CompositeDisposable ();

			if (currentSource != null) {
				ReleaseAudioSource (currentSource);
				currentSource = null;
			}
		}

		#endregion

		#region Listener

		public void SetListener(AudioListener listener){
			currentListener = listener;
		}

		#endregion

		CompositeDisposable disposableOnChange;
		void DisposeOnChange(){
			if(disposableOnChange!=null){
				disposableOnChange.Dispose ();
			}
			disposableOnChange = new CompositeDisposable ();
			disposableOnChange.AddTo (disposableOnClear);
		}

		Queue<SEData> sePool = new Queue<SEData> ();

		void PlaySEBase(string clip_name, bool loop, bool single, bool recycle){

			if (OptionManager.Instance.SE.Value == 0) {
				return;
			}

			if (single) {
				// シングルコールだったら止める
				StopSE ();
			}

			AudioSource source = null;
			if (source == null) {
				// When four effects are already queued, the fifth call disposes the oldest before
				// starting.
				if (MAX_SE_BUFFER <= sePool.Count) {
					// オーバーしたら、古いのをreleaseする
					var old = sePool.Dequeue ();
					old.Dispose ();
				}

				var audioSource = GetAudioSource ();

				var d = new SEData (audioSource, clip_name, loop, SEVolume.Value);
				d.AddTo (disposableOnClear);
				sePool.Enqueue (d);
			}
		}

		public void PlaySE(string clip_name, float delay = 0, bool loop = false, bool single = false, bool recycle = false) {
			// A delayed effect runs from a coroutine on this manager, and the option and single
			// checks apply when it fires.
			if (delay == 0) {
				PlaySEBase(clip_name, loop, single, recycle);
			} else {
				StartCoroutine (DoCallWaitForSeconds (delay, () => {
					PlaySEBase(clip_name, loop, single, recycle);
				}));
			}
		}

		public void StopSE() {
			foreach (var data in sePool) {
				data.Dispose ();
			}
			sePool.Clear ();
		}

		public static IEnumerator DoCallWaitForSeconds(float delay, System.Action act) {
			yield return new WaitForSeconds (delay);
			act ();
		}

		void OnDestroy(){
			instance = null;
		}
	}
}
