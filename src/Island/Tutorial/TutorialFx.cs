/*
 * Owns shared tutorial effects. Awake instantiates the flash, page-change, item-drag and
 * intensive-line prefabs as inactive children, grabs the diamond-or-coin and avatar effect
 * singletons, and publishes itself as instance. Methods toggle or reparent those single pooled
 * objects and return UniRx observables that signal when each effect finishes. DiamondGet also
 * credits the user's free diamonds when its animation ends.
 */
namespace Island.Tutorial
{
	using System;
	using UnityEngine;
	using System.Collections.Generic;
	using DG.Tweening;
	using UniRx;
	using Tutorial;

	public class TutorialFx: MonoBehaviour
	{
		// 汎用演出 for @tutorial
		public static TutorialFx instance {get;private set;}

		private GameObject oFlash02;
		private GameObject oPageChange;

		private GameObject oItemDragFx;

		private GameObject oIntensiveLine;

		private TutorialGetDiaOrCoin diagetorcoin;
		private AvatarGetFx avatarGetFx;

		public Action<int> OnDiamondChanged;

		void Awake()
		{
			oFlash02 = Instantiate("Prefabs/Tutorial/Dreamnote/flash02");
			oPageChange = Instantiate("Prefabs/Tutorial/Animation/pageChange");

			oItemDragFx = Instantiate("Prefabs/Tutorial/Dreamnote/ItemDrag");
			// Doubles the start size of every item-drag particle system, including inactive ones.
			ParticleSystem[] pss = oItemDragFx.GetComponentsInChildren<ParticleSystem>(true);
			foreach(var ps in pss)
			{
				ps.startSize *= 2.0f;
			}
			oIntensiveLine = Instantiate("Fx/FX_IntensiveLine");

			// Accessing Instance creates the diamond-or-coin prefab on first use.
			diagetorcoin = TutorialGetDiaOrCoin.Instance;
			avatarGetFx = AvatarGetFx.Instance;

			instance = this;
		}

		// エフェクトを生成する処理
		private GameObject Instantiate(string path)
		{
			// New effects start hidden and parented here with a reset local transform until a
			// method shows or moves them.
			var fx = Util.Instantiate(path);
			fx.SetActive(false);
			fx.transform.parent = this.transform;
			fx.transform.ResetLocally();
			return fx;
		}

		public void EnableIntensiveLine(bool isOn)
		{
			oIntensiveLine.SetActive (isOn);
		}
		
		/// <summary>
		/// Shows the flash built in Awake for duration seconds.
		/// </summary>
		public IObservable<Unit> FlashFx(float duration=0.8f)
		{
			// Emits at half the duration and hides the flash and completes at the full duration;
			// the default 0.8 gives 0.4 s and 0.8 s.
			Subject<Unit> result = new Subject<Unit> ();
			oFlash02.transform.ResetLocally();
			oFlash02.SetActive(true);
			Extention.WaitForAWhile(this, duration*0.5f, ()=>{
				result.OnNext(Unit.Default);});
			Extention.WaitForAWhile(this, duration, ()=>{
				oFlash02.SetActive(false);
				result.OnCompleted();});

			return result.AsObservable();
		}

		public void AddItemDragFxOn (GameObject target)
		{
			// There is one shared item-drag object, so attaching it to a new target takes it off
			// the previous one; RemoveItemDragFx brings it back here.
			oItemDragFx.transform.parent = target.transform;
			oItemDragFx.transform.ResetLocally();
			oItemDragFx.SetActive (true);
		}

		public void RemoveItemDragFx()
		{
			oItemDragFx.transform.parent = transform;
			oItemDragFx.SetActive (false);
		}

		public IObservable<Unit> NaviFadeOut()
		{
			Debug.Log ("NaviFadeOut");

			Subject<Unit> result = new Subject<Unit> ();
			oPageChange.SetActive (true);
			var oMask = oPageChange.FindDeep("bg_pageChange_1");  // オブジェクトの取得
			oMask.SetActive (true);
			var tween = oPageChange.GetComponentInChildren<TweenScale>();
			// Sets scale 5, then plays, resets and plays again so the tween restarts from its
			// beginning; completion arrives through onFinished.
			tween.transform.localScale = Vector3.one * 5;
			tween.PlayForward();
			tween.ResetToBeginning();
			tween.PlayForward();

			Action OnAnimationEnd = () => {
				oMask.SetActive (false);
				// Clears the handler so a later NaviFadeOut does not run it again on an
				// already-completed subject.
				tween.onFinished.Clear();
				result.OnNext(Unit.Default);
				result.OnCompleted();
			};
			
			EventDelegate.Add(tween.onFinished, () => {
				OnAnimationEnd();
			});

			return result.AsObservable();
		}

		public IObservable<Unit> NaviFadeIn(System.Action onFinished = null)
		{
			Debug.Log ("NaviFadeIn");

			Subject<Unit> result = new Subject<Unit> ();
			oPageChange.SetActive (true);
			var oMask = oPageChange.FindDeep("bg_pageChange_1");  // オブジェクトの取得
			oMask.SetActive (true);
			var tween = oPageChange.GetComponentInChildren<TweenScale>();
			tween.transform.localScale = Vector3.zero;
			tween.PlayReverse();
			tween.ResetToBeginning();
			tween.PlayReverse();
			// Uses a fixed 1.4 s wait instead of the tween's callback, then hides the page-change
			// object and runs the optional callback after the observable completes.
			Extention.WaitForAWhile (this, 1.4f, ()=>{
				oPageChange.SetActive (false);
				result.OnNext(Unit.Default);
				result.OnCompleted();
				Extention.Call(onFinished);
			});
			return result.AsObservable();
		}

		public IObservable<Unit> DiamondGet(int amount=10)
		{
			Subject<Unit> result = new Subject<Unit> ();
			Action a = () =>
			{
				// The diamonds are credited only when the fly-in animation reports completion.
				Singleton<Island.Model.User>.Instance.AddDiamond(amount, DiamondType.Free);
				
				SoundManager.Instance.PlaySE("Sounds/Common/SE/26");
				
				result.OnNext(Unit.Default);
				result.OnCompleted();
			};
			diagetorcoin.AsDiamond(amount).Show(a);

			return result.AsObservable();
		}

		public IObservable<Unit> CoinGet(int amount=10)
		{
			Subject<Unit> result = new Subject<Unit>();

			Action a = () => {
				result.OnNext(Unit.Default);
				result.OnCompleted();
			};
			// Only animates; no balance is changed here.
			diagetorcoin.AsCoin(amount).Show(a);

			return result.AsObservable(); 
		}

		public IObservable<Unit> AvatarGet(List<int> itemids)
		{
			return avatarGetFx.Show (itemids);
		}

		void onDestroy()
		{
			instance = null;
		}
	}
}
