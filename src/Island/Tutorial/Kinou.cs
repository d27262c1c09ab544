/*
 * Shows one-time explanation dialogues through the navigator character and records which ones have
 * been shown as bits of one integer kept in PlayerPrefs. Explain checks and optionally sets the
 * bit for a Setsumei value, then has the live instance step through the matching Navi array one
 * click at a time. Each shown line's index goes out through a subject, which completes once the
 * navigator has hidden. While a dialogue runs, the scene's input manager delegates are removed,
 * and they are restored at the end.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UniRx;
using Island.Tutorial;
using Island.UI;
using Island.Quest;
using Island.Base;
using Tip = Island.Tutorial.CTips.Tips;

namespace Island.Tutorial
{
	public class Kinou : MonoBehaviour 
	{
		public const string DONEDONEKEY = "donedone";	
		
		static Kinou instance;
		NaviCharaL navicharal;
		Island.Quest.InputManager questInputManager;
		Island.Base.InputManager baseInputManager;

		/// <summary>
		/// Bit n set means the Setsumei with value n has been explained, so Setsumei value 3
		/// corresponds to 8 (binary 1000).
		/// </summary>
		public static int donedone = 0;

		/// <summary>
		/// Explain indexes this list by (int)setsumei, so the order of its entries has to line up
		/// with the Setsumei values.
		/// </summary>
		static readonly List<Navi[]> selifs = new List<Navi[]>()
		{
			Selifs.KinouSetsumei.bassai,
			Selifs.KinouSetsumei.kari,
			Selifs.KinouSetsumei.gousei,
			Selifs.KinouSetsumei.seisan,

			Selifs.KinouSetsumei.npcnouhin,
			Selifs.KinouSetsumei.gomi,
			Selifs.KinouSetsumei.gomisute,
			Selifs.KinouSetsumei.gomisouji,
			Selifs.KinouSetsumei.gomiokiniiku,
			Selifs.KinouSetsumei.missionsentaku,
			Selifs.KinouSetsumei.missioncategorykaihou,
			Selifs.KinouSetsumei.roomsentaku,
			Selifs.KinouSetsumei.worldmap,
			Selifs.KinouSetsumei.campkakucyou,
			Selifs.KinouSetsumei.followfollower,
			Selifs.KinouSetsumei.esthetic,
			Selifs.KinouSetsumei.emotion,
			Selifs.KinouSetsumei.ryouriageru,
			Selifs.KinouSetsumei.challenge,
			Selifs.KinouSetsumei.camera,

			Selifs.UISetsumei.level,
			Selifs.UISetsumei.coin,
			Selifs.UISetsumei.daimond,
			Selifs.UISetsumei.yaruki,
		};


		/// <summary>
		/// Returns an observable that completes at once, with no dialogue, when there is no
		/// instance or the bit is already set; otherwise it emits each shown line's index and
		/// completes after the navigator hides.
		/// </summary>
		public static IObservable<Tuple<int>> Explain(Setsumei setsumei, bool savetoPlayerPrefs = true)
		{
			if(instance == null)
			{
				Util.Log("Kinou.instance == null");
				return Observable.Empty<Tuple<int>>();
			}
			// Shift binds tighter than &, so this reads as (1 << n) & donedone.
			if((1 << (int)setsumei & donedone) != 0)
			{
				Util.Log("already donedone");
				return Observable.Empty<Tuple<int>>();
			}
			// With savetoPlayerPrefs false the bit stays clear, so the same explanation can play
			// again later.
			if(savetoPlayerPrefs)
			{
				DoneDone(setsumei);	
			}

			var subject = new Subject<Tuple<int>>();

			instance.ConsecutiveSelifOutside(
				naviset:selifs[(int)setsumei], 
				subject:subject
			);

			return subject.AsObservable();
		}

		public static void ExplainChallenge(UIButton challengebutton, System.Action done = null)
		{
			IDisposable dis = null;
			// If Explain returns an empty observable, onCompleted runs inside Subscribe before dis
			// is assigned, which is why it is null-checked.
			dis = Explain(setsumei:Setsumei.challenge).Subscribe(
				onNext:tuple=>{
				// At line index 2 an arrow points at the challenge button and the overlay is
				// turned off so the button can be tapped; the first tap removes the arrow and
				// releases the halt state so the dialogue continues.
				if(tuple.Item1 == 2)
				{
					var yajirushi = Yajirushi2d.Create().ShowAt(challengebutton.gameObject);
					NaviCharaL.Instance.EnableOverlay = false;
					challengebutton.AsClickObservable().Take(1)
					.Subscribe(_=>{
						yajirushi.Hide();
						NaviCharaL.Instance.EnableOverlay = true;
						NaviCharaL.Instance.ReleaseHaltState();
					});
				}
			}
			,onCompleted:()=>{
				done.Call();
				if(dis != null)
				{
					dis.Dispose();
				}
			}
			);
				
		}

		public static void DoneDone(Setsumei setsumei)
		{
			// The bit is saved right away, not only by the lifecycle handlers below.
			donedone |= 1 << (int)setsumei;
			PlayerPrefs.SetInt(DONEDONEKEY, donedone);
			PlayerPrefs.Save();
			Util.Log(Convert.ToString(donedone,2));
		}

		public static bool IsDone(Setsumei setsumei)
		{
			return ( (1 << (int)setsumei & donedone) != 0 );
		}

		public static void ResetPlayerPrefs()
		{
			PlayerPrefs.DeleteKey(DONEDONEKEY);	
			donedone = 0;
		}



		void Awake()
		{	
			// GetInt yields 0 when the key is absent, so on a fresh install nothing counts as
			// done.
			donedone = PlayerPrefs.GetInt(DONEDONEKEY);
			Util.Log(this.Name() + "Awake" + Convert.ToString(donedone,2));
			// The most recently awakened component becomes the instance, and DontDestroyOnLoad
			// keeps it alive across scene loads.
			instance = this;
			DontDestroyOnLoad(this.gameObject);
		}

		void Start()
		{

		}

		void OnLevelWasLoaded(int level)
		{
			var name = Application.loadedLevelName;
			PlayerPrefs.SetInt(DONEDONEKEY, donedone);
			PlayerPrefs.Save();
		}

		void OnApplicationQuit()
		{
			PlayerPrefs.SetInt(DONEDONEKEY, donedone);
			PlayerPrefs.Save();
		}

		void OnDestroy()
		{
			Util.Log("OnDestroy");
			Debug.Log(Convert.ToString(donedone,2));
			PlayerPrefs.SetInt(DONEDONEKEY, donedone);
			PlayerPrefs.Save();
			instance = null;
		}



		/// <summary>
		/// Reads naviset[0] before anything else, so the array must hold at least one entry.
		/// </summary>
		void ConsecutiveSelifOutside(Navi[] naviset, Subject<Tuple<int>> subject)
		{
			SoundManager.Instance.PlaySE("Sounds/Common/SE/38");

			// おじさん語
			switch(naviset[0].Anime)
			{
			case Island.Tutorial.Bird.Anime.Confused:
				SoundManager.Instance.PlaySE("Sounds/Common/SE/Bird_confused");
				break;
			case Island.Tutorial.Bird.Anime.Exhausted:
				SoundManager.Instance.PlaySE("Sounds/Common/SE/Bird_exhausted");
				break;
			case Island.Tutorial.Bird.Anime.Happy:
				SoundManager.Instance.PlaySE("Sounds/Common/SE/Bird_happy");
				break;
			case Island.Tutorial.Bird.Anime.Pointing:
				SoundManager.Instance.PlaySE("Sounds/Common/SE/Bird_pointing");
				break;
			case Island.Tutorial.Bird.Anime.Shocked:
				SoundManager.Instance.PlaySE("Sounds/Common/SE/Bird_shocked");
				break;
			case Island.Tutorial.Bird.Anime.SuperHappy:
				SoundManager.Instance.PlaySE("Sounds/Common/SE/Bird_superhappy");
				break;
			}

			CompositeDisposable ldisposable = new CompositeDisposable();
			var navicharal = NaviCharaL.Instance;
			var questInputManager = FindObjectOfType<Island.Quest.InputManager>();
			var baseInputManager = FindObjectOfType<Island.Base.InputManager>();
			// Starts at -1 so the click forced at the end of this method moves it to 0, the first
			// line.
			int indexselif = -1;
			// Clicks are ignored while busy is set, which covers speaking a line and the
			// asynchronous hide.
			var busy = false;

			if(questInputManager != null)
			{
				questInputManager.UnDelegates();
			}
			else if(baseInputManager != null)
			{
				baseInputManager.UnDelegates();
			}

			UITouchGuard.EnableTouch();
			navicharal.WhenClickedAfterSpeakDone
				.Where(_=>!busy)
				.SelectMany(_=>
				{
					busy = true;
					// msgリストの数に到達したらナビ非表示
					indexselif++;
					// One click past the last line makes the index equal Length; a Unit is
					// returned instead of speaking, and the subscriber treats that as the end.
					if(indexselif == naviset.Length)
					{
						return Observable.Return(Unit.Default);
					}
					// 二回目以降はしゃべるとき音が鳴る
					if(indexselif != 0)
					{
						// タップした時もなる
						SoundManager.Instance.PlaySE("Sounds/Common/SE/3");
					}
					// msgのみの場合、speakが実行され、
					// その完了時にWhenClickedAfterSpeakDoneが発行される
					if(naviset[indexselif].Tip == Tip.None)
					{
						return navicharal.ShowAndSpeak(
							naviset[indexselif].Selif, 
							naviset[indexselif].Anime
						);
					}
					// ヒントがある場合、渡されたヒントでenqueuetipが実行
					return navicharal.ShowAndSpeak(
						naviset[indexselif].Tip, 
						naviset[indexselif].Anime
					);


				}
				) 
				.Subscribe(_=>
				{
					if(indexselif >= naviset.Length)
					{
						SoundManager.Instance.PlaySE("Sounds/Common/SE/3");
						navicharal.Hide(()=>
						{
							// ここでsubject.Completedを流しているのは、
							// navicharal.Hide()が非同期になったためである。
							// tweenして到達して一区画抜けた時に、
							// subject.Completedを流す
							subject.OnCompleted();

							if(questInputManager != null)
							{
								questInputManager.Delegates();
							}
							else if(baseInputManager != null)
							{
								baseInputManager.Delegates();
							}

							// Disposing ends the click subscription, so later clicks no longer
							// reach this dialogue.
							ldisposable.Dispose();
							busy = false;
						});
					}
					else
					{
						// For a three-line array this emits 0, 1 and 2; the fourth click hides the
						// navigator and completes the subject.
						subject.OnNext(new Tuple<int>(indexselif));
						busy = false;
					}
				}
				).AddTo(ldisposable);
			
			// １回目
			navicharal.ForceWhenClicked();
		}
	}
}
