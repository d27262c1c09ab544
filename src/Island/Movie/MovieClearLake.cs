/*
 * Plays the lake clear movie. After its set loads, it waits on two tiles and the characters, then
 * runs the LakeClearMovement animation and moves one tile. It stops the scene's rain at update 80,
 * and at update 270 it shows the clear text and freezes the animator.
 */
using System;
using Island;
using UnityEngine;
using UniRx;

namespace Island.Movie
{
	public class MovieClearLake : MovieClear
	{
		private nk_IslandRain rain;
		private GameObject air;

		
		protected override void Awake()
		{
			base.Awake();
		}

		protected override void InitAndPlay()
		{
			Pool.LoadFromBundleAsync<GameObject>("Prefabs/Quest/Movies/MovieSetClearLake")
				.Subscribe(delegate(GameObject prefab)
					{
						movieSet  = Instantiate(prefab) as GameObject;
						getSetContent();
						var tileName = "lake_1010_1";
						var tileLoad = TileLoad(tileName);
						var tileName2 = "mount_1000_1";
						var tileLoad2 = TileLoad(tileName2);
						var characterLoad = CharactersLoad();

						// Each source maps to its own index, and Play and the tile move run
						// only once both tiles and the characters have loaded.
						Observable.Zip(
									tileLoad.Select(t => 0),
									tileLoad2.Select(t => 1),
									characterLoad.Select(c => 2))
							.Subscribe(m =>
							{
								Play();
								
								//コピーなのでずれてるものをずらす
								GameObject tile = GameObject.Find ("mount_1000_1(Clone)");
								// The tile is found by the name that Unity's Instantiate gives
								// copies. It is moved after Play here, while the sands movie moves
								// its tile first.
								tile.transform.localPosition = new Vector3 (250f, 0, 0);
							})
							.AddTo(disposables);

					})
				.AddTo(disposables);
		}

		protected void getSetContent()
		{
			SetLocaters("Player0");

			animator = movieSet.GetComponent<Animator>();


			// This search covers the whole scene, not just movieSet, so it returns the first rain
			// component Unity finds.
			rain = FindObjectOfType (typeof(nk_IslandRain)) as nk_IslandRain;

			air = movieSet.transform.Find ("CameraAndSky/Sky and Light/BG/AirDistance").gameObject;
			
			animator.speed = 0;
		}

		protected override void Play()
		{
			base.Play();

			animator.speed = 1;
			animator.Play ("LakeClearMovement");
			
			Observable.EveryUpdate()
				.Do(_ =>
				{
					// This runs on every update for the life of the subscription, even after
					// update 270, and reapplies the same color to the renderer's material.
					air.renderer.material.SetColor("_Color4", new Color (0.2734f, 0.4453f, 0.793f, 0.3f));
				})
				.Where(frame => frame == 80 || frame == 270)
				.Subscribe(frame => {
					if ( frame == 80) {
						rain.rainDrops = 0;
					}else {
						clearMovieText.ShowText();
						animator.speed = 0f;
					}
				})
				.AddTo(disposables);


		}
	}
}
