/*
 * Plays the forest clear movie. It loads the set prefab from a bundle, then finds the rock
 * animation, smoke object and camera animation and stops both animations. It waits on the tile and
 * character loads before Play starts them and later shows the clear text.
 */
using System;
using Island;
using UnityEngine;
using UniRx;

namespace Island.Movie
{
	public class MovieClearForest : MovieClear
	{
		protected Animation rockAnimation;
		protected GameObject rockSmoke;
		protected nk_Island_EventCamAnime cameraAnimation;
		
		protected override void Awake()
		{
			base.Awake();
		}

		protected override void InitAndPlay()
		{
			Pool.LoadFromBundleAsync<GameObject>("Prefabs/Quest/Movies/MovieSetClearForest")
				.Subscribe(delegate(GameObject prefab)
					{
						movieSet  = Instantiate(prefab) as GameObject;
						getSetContent();
						var tileName = "sands_1100_1";
						var tileLoad = TileLoad(tileName);
						var characterLoad = CharactersLoad();
						
						// Tile values map to 0 and are filtered out, so Play runs on each value
						// from the character load, whatever the tile load is doing.
						Observable.Merge(
									tileLoad.Select(t => 0),
									characterLoad.Select(c => 1))
							.Where(m => m == 1)
							.Subscribe(m =>
							{
								Play();
							})
							.AddTo(disposables);

					})
					.AddTo(disposables);
		}

		protected void getSetContent()
		{
			SetLocaters("Locater/Character0");
			rockAnimation = movieSet.transform.Find("RockAnimation/Rock").gameObject.GetComponent<Animation>();
			rockAnimation.Stop();
			rockSmoke = movieSet.transform.Find("SmokeEffect").gameObject;
			cameraAnimation = movieSet.transform.Find("CameraAnimation").GetComponent<nk_Island_EventCamAnime>();
			cameraAnimation.Stop();
		}

		protected override void Play()
		{
			base.Play();
			rockAnimation.Play();
			cameraAnimation.Play();
			rockSmoke.SetActive(true);
			
			
			// The counter counts updates since subscribing, so the text appears when it reaches
			// 220, a delay that depends on frame rate.
			Observable.EveryUpdate()
				.Where(frm => frm == 220)
				.Subscribe(frm =>
				{
					clearMovieText.ShowText();
				})
				.AddTo(disposables);

		}
	}
}
