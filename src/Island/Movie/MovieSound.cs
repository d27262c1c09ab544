/*
 * Plays up to four sound cues at set frame counts once StartSound is called. Each cue after the
 * first can cross-fade the BGM instead of playing as a sound effect. The update subscription lives
 * until OnDestroy disposes it.
 */
using System;
using UnityEngine;
using Island;
using UniRx;

namespace Island.Movie
{
	public class MovieSound : MyMonoBehaviour
	{
		public int startFrame_01;
		public string sound_01;
		public bool crossFade_01_02;

		public int startFrame_02;
		public string sound_02;
		public bool crossFade_02_03;

		public int startFrame_03;
		public string sound_03;
		public bool crossFade_03_04;

		public int startFrame_04;
		public string sound_04;


		protected IDisposable disposable;

		public void StartSound()
		{
			// Adding 1 makes the counts start at 1. A start frame of 1 fires on the first update,
			// and the default value of 0 never fires.
			disposable = Observable.EveryUpdate()
				.Select(count => (int)count + 1)
				.Where(icnt => icnt == startFrame_01 || icnt == startFrame_02 || icnt == startFrame_03 || icnt == startFrame_04 )
				.Subscribe(cnt =>
				{
					// If two start frames are equal, only the first matching branch runs.
					if(cnt == startFrame_01){
						SoundManager.Instance.PlaySE(sound_01, 0, false, false, false);
					}else if(cnt == startFrame_02){
						if(crossFade_01_02){
							SoundManager.Instance.CrossFadeBGM(sound_02, 2);
						}else{
							SoundManager.Instance.PlaySE(sound_02, 0, false, false, false);
						}
					}else if(cnt == startFrame_03){
						if(crossFade_02_03){
							SoundManager.Instance.CrossFadeBGM(sound_03, 2);
						}else{
							SoundManager.Instance.PlaySE(sound_03, 0, false, false, false);
						}
					}else if(cnt == startFrame_04){
						if(crossFade_03_04){
							SoundManager.Instance.CrossFadeBGM(sound_04, 2);
						}else{
							SoundManager.Instance.PlaySE(sound_04, 0, false, false, false);
						}
					}

				});

		}
		protected void OnDestroy()
		{
			if (disposable != null)
			{
				disposable.Dispose();
			}
		}
	}
}
