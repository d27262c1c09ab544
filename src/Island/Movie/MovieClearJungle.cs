/*
 * Plays the jungle clear movie. It loads its set and holds the set's Animator at speed 0. Once the
 * characters load, it runs the JungleClearMovement state until a frame count freezes it and shows
 * the clear text.
 */
using System;
using Island;
using UnityEngine;
using UniRx;

namespace Island.Movie
{
	public class MovieClearJungle : MovieClear
	{
		protected override void Awake()
		{
			base.Awake();
		}


		protected override void InitAndPlay()
		{
			Pool.LoadFromBundleAsync<GameObject>("Prefabs/Quest/Movies/MovieSetClearJungle")
				.Subscribe(delegate(GameObject prefab)
					{
						movieSet  = Instantiate(prefab) as GameObject;
						getSetContent();

						var tileName = "lake_1010_1";
						var tileLoad = TileLoad(tileName);
						var characterLoad = CharactersLoad();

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
			
			SetLocaters("Player0");

			animator = movieSet.GetComponent<Animator>();
			// Speed 0 keeps the set still until Play raises it to 1.
			animator.speed = 0;
		}

		protected override void Play()
		{
			base.Play();
			
			animator.speed = 1;
			animator.Play("JungleClearMovement");
			
			Observable.EveryUpdate()
				.Where(frm => frm == 265)
				.Subscribe(frm =>
				{
					clearMovieText.ShowText();
					// At update 265 the animator freezes on its current pose while the text shows.
					animator.speed = 0f;
				})
				.AddTo(disposables);
			

		}
	}
}
