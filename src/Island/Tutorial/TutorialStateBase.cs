/*
 * A base MonoBehaviour for tutorial steps that runs the navi character's dialogue and sets up
 * shared UI. Awake takes the NaviCharaL instance, creates the 2D arrow and an empty headline, and
 * puts the TutorialFx camera under UI Root; Start turns off the header's coin and diamond buttons
 * and makes the large navi current. The dialogue helpers move through Navi arrays one navi click
 * at a time, using UnDelegateExceptNavi while they run and DelegateAllInput when they end;
 * subclasses supply both hooks. OnDestroy disposes both disposable groups, and EndOfSequence waits
 * for a stream and the navi fade-out, then reports Help.TutorialIsOver.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using UniRx;
using System.Linq;
namespace Island.Tutorial
{
    public abstract class TutorialStateBase : MonoBehaviour
    {
        #region Fields

        /// <summary>
        /// EndOfSequence calls this with Help.TutorialIsOver; it must be set by then, or the call
        /// throws.
        /// </summary>
        public Action<Help, object> HelpCallBack;
        protected NaviCharaBase currentNaviChara;
        protected NaviCharaBase varNaviCharaL;
        protected Yajirushi2d yajirushi2d;
        protected TutorialFx tutorialFx;
        /// <summary>
        /// A one-shot flag: NaviCharaSpeak sets it, and NaviCharaSpeakThenHide reads it and clears
        /// it when the sequence ends.
        /// </summary>
        protected bool noHide;

        protected Headline missionheadline;
		// additional
		protected Island.Model.User user;

        #endregion

        #region Constructors
        protected TutorialStateBase()
        {
        }

        #endregion

        #region Methods and contracts

        protected void ChangeCurrentNaviChara(bool issmall)
        {
            // Always points at the large navi that Awake captured.
            currentNaviChara = varNaviCharaL;
        }

        protected void ReleaseHaltState()
        {
            currentNaviChara.ReleaseHaltState();
        }

        /// <summary>
        /// Same sequence as NaviCharaSpeakThenHide, but the navi stays visible at the end.
        /// </summary>
        protected IObservable<Unit> NaviCharaSpeak(params Navi[] naviset)
        {
            noHide = true;

            return NaviCharaSpeakThenHide(naviset);
        }

        /// <summary>
        /// Shows naviset[0] at once, then shows the next entry on each navi click made while not
        /// busy; the click after the last entry ends the sequence, restores input, and emits one
        /// Unit and completes. An empty naviset throws at naviset[0].
        /// </summary>
        protected IObservable<Unit> NaviCharaSpeakThenHide(params Navi[] naviset)
        {
	

			SoundManager.Instance.PlaySE("Sounds/Common/SE/38");

            var subject = new Subject<Unit>();
           
            CompositeDisposable ldisposables = new CompositeDisposable();
            int index = 0;
            Navi current;
            // Starts true, so clicks are ignored until the first entry has finished showing.
            bool busy = true;

            Navi start = naviset[0];
			// The first entry's animation picks one bird sound effect; any other animation plays
			// none.
			switch (start.Anime) {
			case Bird.Anime.Confused:
				SoundManager.Instance.PlaySE("Sounds/Common/SE/Bird_confused");
				break;
			case Bird.Anime.Exhausted:
				SoundManager.Instance.PlaySE("Sounds/Common/SE/Bird_exhausted");
				break;
			case Bird.Anime.Happy:
				SoundManager.Instance.PlaySE("Sounds/Common/SE/Bird_happy");
				break;
            case Bird.Anime.Pointing:
                SoundManager.Instance.PlaySE("Sounds/Common/SE/Bird_pointing");
                break;
			case Bird.Anime.Shocked:
				SoundManager.Instance.PlaySE("Sounds/Common/SE/Bird_shocked");
				break;
			case Bird.Anime.SuperHappy:
				SoundManager.Instance.PlaySE("Sounds/Common/SE/Bird_superhappy");
				break;

			}

            // ＊＊＊＊　naviset[0]は必ずセリフなので特例順番

            UnDelegateExceptNavi();
             

            current = naviset[index++];
            // A tip, when set, is shown instead of the Selif text.
            if (current.Tip == CTips.Tips.None)
            {
                currentNaviChara.ShowAndSpeak(current.Selif, current.Anime).Subscribe(() => busy = false).AddTo(ldisposables);
            }
            else
            {
                currentNaviChara.ShowAndSpeak(current.Tip, current.Anime).Subscribe(() => busy = false).AddTo(ldisposables);
            }

            WhenNaviCharaClicked().Where(a=>!busy)
            .Subscribe(a =>
            {
                // まだクリックゾーンをふさぎたいので。
                Debug.Log("index vs count " + index + ", " + naviset.Count());
                busy = true;
                // With 3 entries, index is 1 after the first entry is shown; the next two clicks
                // show entries 1 and 2 and leave index at 3, and the third click takes this
                // branch.
                if (index >= naviset.Count())
                {
                    // The closing sound plays only if the last entry had text or a tip.
                    if (naviset[index - 1].Selif != string.Empty || naviset[index-1].Tip != CTips.Tips.None)
                    {
                        SoundManager.Instance.PlaySE("Sounds/Common/SE/3");
                        
                    }
                    // Disposing ends this click subscription, so later clicks do nothing; the
                    // callback below still runs through its closure.
                    ldisposables.Dispose();

                    System.Action callback = () =>
                    {
                        busy = false;
                        DelegateAllInput();
                        subject.OnNext(Unit.Default);
                        subject.OnCompleted();
                    };

                    if (!noHide)
                    {
                        currentNaviChara.Hide(() => callback.Call());
                    }
                    else
                    {
                        callback.Call();
                    }
                    // Cleared here so the next call hides the navi unless NaviCharaSpeak sets the
                    // flag again.
                    noHide = false;
                }
                else
                {
                    current = naviset[index++];
                    if (index != 0)
                    {
                        // Plays the sound for the entry just finished before the new one is shown.
                        if (naviset[index - 1].Selif != string.Empty || naviset[index - 1].Tip != CTips.Tips.None)
                        {
                            SoundManager.Instance.PlaySE("Sounds/Common/SE/3");
                            
                        }
                    }
                    if (current.Tip == CTips.Tips.None)
                    {
                        currentNaviChara.ShowAndSpeak(current.Selif, current.Anime).Subscribe(() => busy = false).AddTo(ldisposables);
                        
                    }
                    else
                    {
                        currentNaviChara.ShowAndSpeak(current.Tip, current.Anime).Subscribe(() => busy = false).AddTo(ldisposables);
                        
                    }
                }
            })
            .AddTo(ldisposables);

            return subject.AsObservable();
        }

        /// <summary>
        /// Forces the first click, so entry 0 is shown without waiting for the player.
        /// </summary>
        protected IObservable<Tuple<int>> ConsecutiveSelifImmediate(IEnumerable<Navi> naviset)
        {
            return ConsecutiveSelif(naviset, true);
        }

        /// <summary>
        /// Nothing is shown until the first click. Each click shows the next entry, and its index
        /// is emitted once ShowAndSpeak emits. With 2 entries, the clicks yield 0, then 1, and a
        /// third click hides the navi and completes without emitting.
        /// </summary>
        protected IObservable<Tuple<int>> ConsecutiveSelif(IEnumerable<Navi> _naviset, bool isimmediate = false)
        {
            var subject = new Subject<Tuple<int>>();

            CompositeDisposable disposable = new CompositeDisposable();

            Navi[] naviset = _naviset.ToArray();
            int indexselif = -1;
            // Starts false, unlike NaviCharaSpeakThenHide, so the first click (real or forced) is
            // accepted right away.
            bool busy = false;
			SoundManager.Instance.PlaySE("Sounds/Common/SE/38");
            Navi start = naviset[0];
			switch (start.Anime) {
			case Bird.Anime.Confused:
				SoundManager.Instance.PlaySE("Sounds/Common/SE/Bird_confused");
				break;
			case Bird.Anime.Exhausted:
				SoundManager.Instance.PlaySE("Sounds/Common/SE/Bird_exhausted");
				break;
			case Bird.Anime.Happy:
				SoundManager.Instance.PlaySE("Sounds/Common/SE/Bird_happy");
				break;
            case Bird.Anime.Pointing:
                SoundManager.Instance.PlaySE("Sounds/Common/SE/Bird_pointing");
                break;
			case Bird.Anime.Shocked:
				SoundManager.Instance.PlaySE("Sounds/Common/SE/Bird_shocked");
				break;
			case Bird.Anime.SuperHappy:
				SoundManager.Instance.PlaySE("Sounds/Common/SE/Bird_superhappy");
				break;
			}
            UnDelegateExceptNavi();

            WhenNaviCharaClicked().Where(a=>!busy)
            .SelectMany(a =>
            {
                busy = true;
                // Pre-increment: indexselif goes from -1 to 0 on the first click and reaches Count
                // on the click after the last entry.
                if (++indexselif == naviset.Count())
                {
                    // Returns a single value, so the Subscribe below sees indexselif == Count and
                    // takes the finishing branch.
                    return Observable.Return(Unit.Default);
                }

                Debug.Log("かくにん。" + indexselif);
                if (indexselif != 0)
                {
                    if (naviset[indexselif-1].Tip != CTips.Tips.None || naviset[indexselif-1].Selif != string.Empty)
                    {
                        SoundManager.Instance.PlaySE("Sounds/Common/SE/3");
                        
                    }
                }

                if (naviset[indexselif].Tip == CTips.Tips.None)
                {
                    return currentNaviChara.ShowAndSpeak(naviset[indexselif].Selif, naviset[indexselif].Anime);
                }
                else
                {
                    return currentNaviChara.ShowAndSpeak(naviset[indexselif].Tip, naviset[indexselif].Anime);
                }
            })
            .Subscribe(a =>
            {
                if (indexselif >= naviset.Count())
                {
                    if (naviset[indexselif - 1].Tip != CTips.Tips.None || naviset[indexselif - 1].Selif != string.Empty)
                    {
                        SoundManager.Instance.PlaySE("Sounds/Common/SE/3");
                        
                    }
                    currentNaviChara.Hide(() => 
                        {
                            // Inside the Hide callback, the subject completes, input is restored
                            // and the click subscription is disposed, in that order.
                            subject.OnCompleted();
                            DelegateAllInput();
                        disposable.Dispose();
                            busy = false;
                        });
                }
                else
                {
                    // The index is emitted only after the entry has finished showing; clearing
                    // busy then lets the next click through.
                    subject.OnNext(new Tuple<int>(indexselif));
                    busy = false;
                }
            }).AddTo(disposable);



            if (isimmediate)
            {
                // Placed after the subscription above, so the forced click has a listener.
                currentNaviChara.ForceWhenClicked();
            }



            return subject.AsObservable();
        }
        

        protected IObservable<Unit> NaviCharaHide()
        {
            // Before Start sets a navi, returns one value at once instead of hiding.
            if (currentNaviChara == null)
                return Observable.Return(Unit.Default);

            return currentNaviChara.Hide();
          }

        protected IObservable<Unit> WhenNaviCharaClicked(bool issmall=false)
        {
            return currentNaviChara.WhenClickedAfterSpeakDone;
        }

        protected void ForceNaviCharaClicked()
        {
            currentNaviChara.ForceWhenClicked();

        }

        /// <summary>
        /// A disposed CompositeDisposable disposes anything added to it later, so a fresh one is
        /// made for the AddTo calls that follow.
        /// </summary>
        protected void ResetTemporaryDisposable()
        {
            temporaryDisposables.Dispose();
            temporaryDisposables = new CompositeDisposable();
        }

		/// <summary>
		/// Saves stamina to PlayerPrefs when the user singleton exists. Zip then waits for the
		/// first value of both the stream and the navi fade-out, which starts at once, before it
		/// disposes the temporary subscriptions and reports the end.
		/// </summary>
		protected virtual void EndOfSequence(IObservable<Unit> stream)
		{
			if (Singleton<Island.Model.User>.Instance != null) {
				PlayerPrefs.SetInt("Island_UnsavedStamina", Singleton<Island.Model.User>.Instance.Stamina.Value);
				PlayerPrefs.Save ();
			}
            stream.Zip(tutorialFx.NaviFadeOut(), (x, y) => Unit.Default)
                  .Subscribe(_ =>
			   {
				   temporaryDisposables.Dispose();
				   HelpCallBack(Help.TutorialIsOver, this);
			   });
		}


        /// <summary>
        /// Meant for subscriptions that live until destruction; disposed only in OnDestroy.
        /// </summary>
        protected CompositeDisposable disposablesOnDestroy = new CompositeDisposable();
		/// <summary>
		/// Meant for subscriptions of one tutorial step; disposed by ResetTemporaryDisposable,
		/// EndOfSequence and OnDestroy.
		/// </summary>
		protected CompositeDisposable temporaryDisposables = new CompositeDisposable();

        protected virtual void Awake()
        {
            varNaviCharaL = NaviCharaL.Instance;

            yajirushi2d = Yajirushi2d.Create();
            missionheadline = Headline.Create().ChangeWords(string.Empty);

            var fxCameraObject = Island.Util.Instantiate("Prefabs/Tutorial/TutorialFxCamera");
            var pUIRoot = GameObject.Find("UI Root");
            // Without a UI Root, tutorialFx is left unset.
            if (pUIRoot)
            {
                fxCameraObject.transform.parent = GameObject.Find("UI Root").transform;
                fxCameraObject.transform.ResetLocally();
                tutorialFx = fxCameraObject.GetComponent<TutorialFx>();
                Debug.Log("2");
            }
            else
            {
                Debug.Log("p==null");
            }

			user = Singleton<Island.Model.User>.Instance;
        }

        protected virtual void Start()
        {
            CoinButtonEnable(false);
            DiamondButtonEnable(false);
            // The dialogue helpers read currentNaviChara, so they depend on Start having run.
            currentNaviChara = varNaviCharaL;
        }
        protected virtual void OnDestroy()
        {
            temporaryDisposables.Dispose();
            disposablesOnDestroy.Dispose();
        }

        protected virtual void DelegateAllInput()
        {
        }
        
        protected virtual void UnDelegateAllInput()
        {
        }
        protected virtual void UnDelegateExceptNavi()
        {
        }

        protected void CoinButtonEnable(bool enable)
        {
            GameObject gmheader = Util.NGUIFindDeep("Header", true);
            // When the header is not found, nothing is changed.
            if (gmheader != null)
            {
                Transform btnC = gmheader.transform.Find("Coin/Button");
                btnC.Enable(enable);
            }
        }
        protected void DiamondButtonEnable(bool enable)
        {
            GameObject gmheader = Util.NGUIFindDeep("Header", true);
            if (gmheader)
            {
                Transform btnD = gmheader.transform.Find("Diamond/Button");
                btnD.Enable(enable);
            }
        }

        protected void FanIconsEnable(bool isenable, bool labeltoo = false)
        {
            // Affects every FanIcon in the scene; labels change only when labeltoo is true.
            var fans = FindObjectsOfType<Island.UI.Quest.FanIcon>();

            foreach (var fan in fans)
            {
                fan.IsEnabled = isenable;
                fan.transform.Enable(isenable);
                if (labeltoo) fan.transform.EnableLabelToo(isenable);
            }
        }
        #endregion
        
    }
}
