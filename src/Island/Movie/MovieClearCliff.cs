/*
 * Cliff version of the clear movie. It loads the cliff set prefab, halts its animator, loads a
 * cliff tile, a jungle tile and the party characters, and starts playback once all three have
 * reported. Play then runs the set's movement animation and, 270 frames later, shows the clear
 * text and freezes the animator.
 */
using UniRx;
using Island.Model;
using UnityEngine;
using Island.UI;
using Island.Tutorial;
using static Island.Model.Quest.StageClear;
using System.Linq;
using Island.Master;
using System;

namespace Island.Movie
{
	public class MovieClearCliff : MovieClear
	{

		public MovieClearCliff ()
		{

		}

        protected override void Awake ()
		{
            base.Awake ();
		}

        /// <summary>
        /// Loads the set, then the tiles and characters, and plays once the tiles and characters
        /// report loaded.
        /// </summary>
        protected override void InitAndPlay(){
            Pool.LoadFromBundleAsync<GameObject> ("Prefabs/Quest/Movies/MovieSetClearCliff")
				.Subscribe (prefab => {
					movieSet = Instantiate (prefab) as GameObject;

					getSetContent();


                    // Stream
                    var tile_cliff = TileLoad("cliff_1000_5");
                    var tile_jungle = TileLoad("jungle_1000_1");

                var moveCharacters = CharactersLoad();
                    // Each source maps to its own bit and Scan ORs them together: cliff 1, then
                    // characters 4 gives 5, then jungle 2 gives 7, which passes the filter. First
                    // ends the stream after that.
                    Observable.Merge (
                        tile_cliff.Select(t => 1),
                        tile_jungle.Select(t => 2),
                        moveCharacters.Select(c => 4)
                    )
                    .Scan ((a, b) => a | b)
                    .Where (m => m == 7)
                    .First ()
                    .Subscribe (m => {
                            // Instantiate adds a (Clone) suffix to the copy's name, so the jungle
                            // tile is found by that name and moved to x = -250.
                            var tile_jungle_obj = GameObject.Find("jungle_1000_1(Clone)");
                            tile_jungle_obj.transform.localPosition = new Vector3(-250f, 0f, 0f);
                            Play();
                    }).AddTo (disposables);
				}).AddTo (disposables);
        }

		protected void getSetContent()
		{
            SetLocaters ("Player0");

			animator = movieSet.GetComponent <Animator>();
			// Speed 0 holds the set still until Play sets it to 1.
			animator.speed = 0;
		}

		protected override void Play()
		{
			base.Play ();
			animator.speed = 1;
			animator.Play("CliffClearMovement");



            /**
             * 時間制御系（早送りできないように）
             */
            // フレームスキップしても動くように、長く設定
            Observable.EveryUpdate()
                .Where(frm => frm == 270)
                .Subscribe(_ =>
                {
                    clearMovieText.ShowText();
                    animator.speed = 0;
                }).AddTo(disposables);
		}
	}
}
