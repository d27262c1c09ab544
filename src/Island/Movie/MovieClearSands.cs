/*
 * Plays the sands clear movie. Once the set loads, it waits for a sands tile, a cliff tile and the
 * characters, and then moves the cliff tile. It then runs SandClearMovement, and at update 270 it
 * shows the clear text and freezes the animator.
 */
using System;
using Island;
using UnityEngine;
using UniRx;

namespace Island.Movie
{
	public class MovieClearSands : MovieClear
	{
		protected override void Awake()
		{
			base.Awake();
		}

		protected override void InitAndPlay()
		{
			Pool.LoadFromBundleAsync<GameObject>("Prefabs/Quest/Movies/MovieSetClearSands")
				.Subscribe(delegate(GameObject prefab)
					{
						movieSet  = Instantiate(prefab) as GameObject;
						getSetContent();
						var tileName = "sands_1000_1";
						var tileLoad = TileLoad(tileName);
						var tileName2 = "cliff_1000_5";
						var tileLoad2 = TileLoad(tileName2);
						var characterLoad = CharactersLoad();

						// Waits for both tiles and the characters, so Play runs only once all
						// are loaded.
						Observable.Zip(
									tileLoad.Select(t => 0),
									tileLoad2.Select(t => 1),
									characterLoad.Select(c => 2),
									(a, b, c) => c)
							.Where(m => m == 2)
							.Subscribe(m =>
							{
								//コピーなのでずれてるものをずらす
								GameObject tile = GameObject.Find ("cliff_1000_5(Clone)");
								// The tile is moved before Play, so it is already in place when
								// the animation starts.
								tile.transform.localPosition = new Vector3 (-250f, 0, 0);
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
			animator.speed = 0;
		}

		protected override void Play()
		{
			base.Play();
			
			animator.speed = 1;
			animator.Play ("SandClearMovement");
			
			Observable.EveryUpdate()
				.Where(frm => frm == 270)
				.Subscribe(_ =>
				{
					clearMovieText.ShowText();
					animator.speed = 0f;
				})
				.AddTo(disposables);
			

		}
	}
}
