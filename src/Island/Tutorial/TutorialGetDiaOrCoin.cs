/*
 * Animates a diamond or coin icon flying to the header. Instance lazily instantiates the prefab,
 * and AsDiamond or AsCoin sets the sprite, the "+amount" label and the destination, the world
 * position of the matching header icon. Show moves the object from its local origin to that
 * destination, so one of those two setters must run first. On completion it removes the item-drag
 * effect, then signals the observable and the optional callback.
 */
namespace Island.Tutorial
{
	using System;
	using UnityEngine;
	using DG.Tweening;
	using UniRx;

	public class TutorialGetDiaOrCoin : NGUITweenAnimation
	{
		private static TutorialGetDiaOrCoin instance;

		private UISprite sprite;
		private UILabel label;

		public static TutorialGetDiaOrCoin Instance
		{
			get {
				if (instance == null)
				{
					instance =  Util.Instantiate<TutorialGetDiaOrCoin>("Prefabs/Tutorial/"+typeof(TutorialGetDiaOrCoin).Name, true);
				}
				return instance;
			}
		}
		
		protected override void Awake()
		{
			base.Awake();

			// The flight always starts from the local origin of the parent.
			start = Vector3.zero;

			sprite = GetComponentInChildren<UISprite>();

			label = GetComponentInChildren<UILabel>();
		}

		public AnimationCurve curve;

		Vector3 start;
		Vector3 end;

		public TutorialGetDiaOrCoin AsDiamond(int amount)
		{
			sprite.spriteName = "img_dia_1";
			
			label.text = string.Format ("+{0}", amount);

			// Finds the destination by scene path; the header must exist for this lookup to
			// succeed.
			GameObject g = GameObject.Find ("UI Root/Camera/Header/Diamond");
			Transform icon = g.transform.Find ("Icon");
			end = icon.transform.position;
			return this;
		}

		public TutorialGetDiaOrCoin AsCoin(int amount)
		{
			sprite.spriteName = "img_coin_1";
			label.text = string.Format ("+{0}", amount);

			GameObject g = GameObject.Find ("UI Root/Camera/Header/Coin");
			Transform icon = g.transform.Find ("Icon");
			end = icon.transform.position;
			return this;
		}
		
		public override IObservable<Unit> Show(Action onfinished = null)
		{
			this.gameObject.SetActive(true);
			
			// Passes null to the base class so the caller's callback fires only when the flight
			// ends.
			base.Show (null);
			
			// 演出
			transform.localPosition = start;

			Debug.Log (transform.localPosition + ", " + end);

			// Requires TutorialFx.instance to be set already.
			TutorialFx.instance.AddItemDragFxOn(gameObject);
			
			Subject<Unit> result = new Subject<Unit> ();

			float duration = 2.0f;
			float elapsed = 0;
			// Runs a 2-second elastic move. Each frame also shifts the object right by the curve
			// value at normalized time, so after 1 s the shift is curve(0.5).
			transform.DOMove (end, duration)
				.SetEase (Ease.InOutElastic)
				.SetAutoKill (true)
				.OnUpdate (()=>{
					elapsed += Time.deltaTime;
					transform.position += Vector3.right * curve.Evaluate (elapsed/duration);
				})
				.OnComplete(() => {

				// あとかたずけ
					TutorialFx.instance.RemoveItemDragFx();
					
					result.OnNext(Unit.Default);
					result.OnCompleted();
					// The callback runs after the observable has completed.
					Extention.Call(onfinished);
				});

			return result.AsObservable();
		}
	}
}
