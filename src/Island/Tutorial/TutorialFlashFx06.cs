/*
 * A flash particle effect with a caption. Create instantiates the prefab named after the type, and
 * Awake doubles every child particle system's start size and hides the caption. Words sets the
 * text, and either ShowAt overload parents the effect under a transform, waits one second, reveals
 * the caption and signals the caller. Hide, which also runs on disable, hides the caption and
 * deactivates the object.
 */
namespace Island.Tutorial
{
	using UnityEngine;

	public class TutorialFlashFx06 : MyMonoBehaviour {

		public static TutorialFlashFx06 Create()
		{
			return Util.Instantiate<TutorialFlashFx06>("Prefabs/Tutorial/"+typeof(TutorialFlashFx06).Name);
		}

		private GameObject oFlash06;

		private UILabel lbl;
		private UISprite spriteBg;
		protected void Awake()
		{
			base.Awake();

			oFlash06 = gameObject;
			ParticleSystem[] pss = oFlash06.GetComponentsInChildren<ParticleSystem>(true);
			foreach(var ps in pss)
			{
				ps.startSize *= 2.0f;
			}

			lbl = transform.Find("Label").GetComponent<UILabel>();
			spriteBg = transform.Find("LabelBg").GetComponent<UISprite>();

			visibleWords = false;
		}

		/// <summary>
		/// The caption shows only when its text is non-empty, with the background padded 30 units
		/// beyond the label. Hidden means alpha 0.01 rather than 0.
		/// </summary>
		private bool visibleWords{set{
				if (value && lbl.text != string.Empty)
				{
				spriteBg.width = lbl.width + 30;
				spriteBg.height = lbl.height + 30;
				spriteBg.alpha = 0.5f;
				lbl.alpha = 1.0f;
				}
				else
				{
				spriteBg.alpha = 0.01f;
				lbl.alpha = 0.01f;
				}
			}}

		public TutorialFlashFx06 Words(string words){

			lbl.text = words;
			return this;
		}

		public TutorialFlashFx06 ShowAt(Transform parent, System.Action onfinished)
		{
			oFlash06.SetActive(true);

			// Resets the local transform after reparenting so the flash sits exactly on the new
			// parent.
			oFlash06.transform.parent = parent;
			oFlash06.transform.ResetLocally();
			Extention.WaitForAWhile (this, 1.0f, ()=>{
					visibleWords = true;
					Extention.Call(onfinished);
				});

			return this;
		}

		public System.IObservable<UniRx.Unit> ShowAt(Transform parent)
		{
			UniRx.Subject<UniRx.Unit> result = new UniRx.Subject<UniRx.Unit>();

			oFlash06.SetActive(true);

			oFlash06.transform.parent = parent;
			oFlash06.transform.ResetLocally();
			Extention.WaitForAWhile (this, 1.0f, ()=>{
				visibleWords = true;
					result.OnNext(UniRx.Unit.Default);
					result.OnCompleted();
				});

			return UniRx.Observable.AsObservable(result);
		}

		public TutorialFlashFx06 Hide(){
			visibleWords = false;
			oFlash06.SetActive(false);
			return this;
		}

		public void OnDisable(){
			Hide ();
		}
	}
}
