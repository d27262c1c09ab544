/*
 * Quest-scene UI setup: it wires the Retire button to QuestManager.AskRetire(true), hides the
 * header's diamond, coin and parameter displays in Start, and ShowQuestClearSet hides the Retire
 * button.
 */
using UnityEngine;
using UniRx;

namespace Island.UI.Quest {
	public class QuestUIManager : UIManager {
		protected MiniMapTrigger trigger;
		protected CameraSlider slider;
		protected UIButton exit;
		protected override void Awake ()
		{
			base.Awake ();
			trigger = FindObjectOfType<MiniMapTrigger> ();
			slider = FindObjectOfType<CameraSlider> ();
			exit = GameObject.Find("UI Root/Camera/Retire").GetComponent<UIButton> ();
			// The subscription is added to disposables, which this class does not declare.
			exit.AsClickObservable().Subscribe(_ => Island.Quest.QuestManager.Instance.AskRetire(true)).AddTo(disposables);
		}

		protected void Start() {
			//Header
			header.HideDiamond();
			header.HideCoin();
			header.HideParams(true);
		}

		public void ShowQuestClearSet () {
			exit.gameObject.SetActive(false);
		}
	}
}
