/*
 * Drives one character in a scripted movie. It spawns a character model under this object and
 * dresses it, and after StartAnimate it plays up to four clips at set frame counts. Frames are
 * counted from StartAnimate's subscription, and OnDestroy ends that subscription.
 */
using System;
using Island.Model;
using UniRx;
using UnityEngine;

namespace Island.Movie
{
	public class MovieCharacter : MyMonoBehaviour
	{
		protected Character character;

		public  int    	startFrame_01;
		public  string 	animation_01;
        public  bool   	endToIdle_01;
        public  int    	startFrame_02;
		public  string 	animation_02;
        public  bool   	endToIdle_02;
        public  int    	startFrame_03;
		public  string 	animation_03;
        public  bool   	endToIdle_03;
        public  int    	startFrame_04;
		public  string 	animation_04;
        public  bool   	endToIdle_04;

		protected IDisposable disposable;

		/// <summary>
		/// With no user, a default look set and an avatar built from it are used. The returned
		/// observable comes from the character's loader and reports when the model is loaded.
		/// </summary>
		public IObservable<bool> LoadCharacter(Friend user = null) {

			this.character = Character.Create();

			if (user == null) {
				user = new Friend ();
				user.looks = null;
				user.looks = EquippedLooks.Default (1);
				user.avatar = null;
				user.avatar = new EquippedAvatar (user.looks);
			}

			character.SetAvatar (user.avatar, user.looks);

			this.character.transform.parent = this.cachedTransform;
			this.character.transform.localPosition = Vector3.zero;
			this.character.transform.localRotation = Quaternion.Euler(0.0f, 0.0f, 0.0f);

			return character.Loader.IsLoaded;

		}

		public void StartAnimate() {
			disposable = Observable.EveryUpdate ()
				.Where (icnt => {
					// Slots left at startFrame 0 match the first update. When two slots share a
					// frame, only the earlier slot plays because the chain below stops at the
					// first match.
					return icnt == startFrame_01 || icnt == startFrame_02 || icnt == startFrame_03 || icnt == startFrame_04;
				})
				.Subscribe (cnt => {
					if (cnt == startFrame_01) {
						character.Animate(animation_01, endToIdle_01);
					} else if( cnt == startFrame_02) {
						character.Animate(animation_02, endToIdle_02);
					} else if( cnt == startFrame_03) {
						character.Animate(animation_03, endToIdle_03);
					} else if( cnt == startFrame_04) {
						character.Animate(animation_04, endToIdle_04);
					}
				});
		}

		protected void OnDestroy() {
			if (disposable != null) disposable.Dispose ();
		}

	}
}
