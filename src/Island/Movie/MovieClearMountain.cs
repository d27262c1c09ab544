/*
 * Plays the mountain clear movie, which MovieSelector also uses for mission 1008. It loads the set
 * and holds its Animator. Once the characters load, it runs MountainClear, tinting the distant-air
 * material on each update, and then shows custom clear text.
 */
using System;
using Island;
using UnityEngine;
using UniRx;

namespace Island.Movie
{
	public class MovieClearMountain : MovieClear
	{
		private GameObject air;
		
		protected override void Awake()
		{
			base.Awake();
		}

		protected override void InitAndPlay()
		{
			Pool.LoadFromBundleAsync<GameObject>("Prefabs/Quest/Movies/MovieSetClearMountain")
				.Subscribe(delegate(GameObject prefab)
					{
						movieSet  = Instantiate(prefab) as GameObject;
						getSetContent();
						var tileName = "mount_1000_0";
						var tileLoad = TileLoad(tileName);
						var characterLoad = CharactersLoad();

						// Only character values pass the filter, so the tile load does not gate
						// Play.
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
			air = movieSet.transform.Find ("CameraAndSky/Sky and Light/BG/AirDistance").gameObject;

			animator.speed = 0;
		}

		protected override void Play()
		{
			base.Play();

			animator.speed = 1;
			animator.Play ("MountainClear");


			Observable.EveryUpdate()
				.Do(_ =>
				{
					// The same object path is used as in the lake movie, but this sets _Color2
					// where the lake movie sets _Color4.
					air.renderer.material.SetColor ("_Color2", new Color (0.24f, 0.4453f, 0.793f, 0.3f));
				})
				.Where(frm => frm == 270)
				.Subscribe(_ => {
					// Unlike the other clear movies here, this one replaces the text before
					// showing it.
					clearMovieText.SetText ("山頂ステージ\nクリアー!!");
					clearMovieText.ShowText ();
					animator.speed = 0f;
				})
				.AddTo(disposables);
							
		}
	}
}
