/*
 * Base for quest clear movies. Awake covers the screen with a black layer and a loading indicator,
 * then calls InitAndPlay, which subclasses override to load their set and call Play when ready.
 * Helpers find the character positions in the set, load the cleared party's characters and load
 * tiles. Subclasses must assign movieSet before SetLocaters, CharactersLoad or Play. Subscriptions
 * in disposables end in OnDestroy.
 */
using UniRx;
using Island.Model;
using UnityEngine;
using Island.UI;
using Island.Tutorial;
using static Island.Model.Quest.StageClear;
using System.Collections.Generic;
using System.Linq;
using Island.Master;
using System;

namespace Island.Movie
{

	public class MovieClear : MonoBehaviour
	{
		protected GameObject movieSet;
		protected List<MovieCharacter> movieCharacters = new List<MovieCharacter> ();
		protected List<Transform> locaters;
		protected ClearMovieText clearMovieText;
        protected Animator animator;
        protected CompositeDisposable disposables = new CompositeDisposable ();

        protected virtual void Awake() {
            BlackBg.Instance.PutBlackScreen (1f, 201);
            Loading.Instance.Show ();
			clearMovieText = FindObjectOfType<ClearMovieText> ();
            InitAndPlay ();
        }

        protected virtual void InitAndPlay() {
        }

        /// <summary>
        /// Take(1) limits the stream to its first emission.
        /// </summary>
        protected IObservable<Tuple<float>> TileLoad (string tile)
        {
            var tileLoader = new SingleTileLoader ();
            return tileLoader.Load (tile).Take (1);
        }

        protected void SetLocaters(string locaterPath) {
            locaters = new List<Transform > ();

            // Looks up five children named the path plus 1 to 5, such as Player01 to Player05;
            // Transform.Find returns null for a missing one.
            for (int i = 0; i < 5; i++) {
                var locater = movieSet.transform.Find (string.Format("{0}{1}", locaterPath, (i + 1).ToString()));
                locaters.Add (locater);
            }
        }

        /// <summary>
        /// Puts each distinct user at the locater with the same index, so there can be no more
        /// users than locaters. Only the last character's observable is returned, and it is null
        /// when the list is empty.
        /// </summary>
        protected IObservable<bool> CharactersLoad () {
            IObservable<bool> observable = null;
            var users = GlobalObject
                .Instance
                .ClearedQuestData
                .user_list
                .Select (m => m.user_info)
                .Distinct ()
                .ToList ();
            for (int i = 0; i < users.Count (); i++) {
                var mChar = locaters [i].GetComponent<MovieCharacter> ();
                movieCharacters.Add (mChar);
                observable = mChar.LoadCharacter (users [i]);
            }
            return observable;
        }

        protected virtual void Play() {
            Loading.Instance.Hide ();
            BlackBg.Instance.Hide ();
			movieSet.transform.GetComponent<MovieSound> ().StartSound ();

            foreach (MovieCharacter mChar in movieCharacters) {
                mChar.StartAnimate ();
            }
        }

        protected void OnDestroy() {
            disposables.Dispose();
        }
	}
}
