/*
 * Drives the tutorial as a fixed chain of states held in GameManager.TutorialStateNo, on an object
 * that survives scene loads. After each load, OnLevelWasLoaded adds the state component that
 * matches both the current state and the loaded level name, and gives it
 * HelpRequiredByTutorialManager as its callback. When that component reports TutorialIsOver, the
 * controller destroys it, advances the state one step and asks SceneManager for the scene of the
 * new state, sometimes after server calls. The next load then repeats the cycle. Other code can
 * reach the controller through the static BroadcastMessage without holding a reference.
 */
using System;
using DG.Tweening;
using Island.Model;
using Island.UI;
using System.Linq;
using UnityEngine;
using UniRx;

namespace Island.Tutorial
{
	/// <summary>
	/// チュートリアル進行を仕切るクラス。
	/// 
	/// 仕様。
	/// 1:ここよりたかい階層は、TutorialControllerしか知らない。
	/// 2:それより下の階層は、このクラスの存在を知らない。
	/// 例えばゲームの処理を起動するためには、長男に呼びかければいい。
	/// </summary>
	public class TutorialController : MonoBehaviour
	{
		/// <summary>
		/// Set in Awake and cleared in OnDestroy. The static BroadcastMessage depends on it.
		/// </summary>
		static TutorialController instance = null;
		TutorialStateBase currentState;
		/// <summary>
		/// Holds the server-call subscriptions made in msgChangeToTutorialScene and is disposed in
		/// OnDestroy.
		/// </summary>
		CompositeDisposable disposables = new CompositeDisposable ();
		/// <summary>
		/// なぜこういう作りにしたか。
		/// このクラスは、Playerを教えるけど、
		/// 3次認でタウンにPlayerが準備ができた場合というのがどいしても存在する。
		/// でも、そもそもタウンにPlayerオブジェクトがいない場合も
		/// 当然存在しうるのに、タイミングの関係でヌルになることがあり、
		/// それを確実にタウンに知らせるために作っている。
		/// STATIC化して無理矢理取得する手も考えたけど、
		/// ここから下を知らないようにしてるから、
		/// Playerの入手方法がわからないとうのが設計時の理由
		/// </summary>
		/// <param name="methodname"></param>
		/// <param name="param"></param>
		/// <returns></returns>
		public static bool BroadcastMessage(string methodname, System.Object param = null) {
			// When no controller exists, this only logs and returns false, so callers can tell
			// that nothing was sent.
			if (instance == null) {
				Debug.Log ("tutorialController is missing!");
				return false;
			}
			// Unity sends this to every component on this GameObject and its children.
			// DontRequireReceiver avoids an error when nothing handles it, and a null param is
			// replaced by a new object.
			instance.BroadcastMessage(methodname, param ?? new System.Object (), SendMessageOptions.DontRequireReceiver);
			return true;
		}

		/// <summary>
		/// Called by the current state component through HelpCallBack. Only TutorialIsOver is
		/// handled, and it expects the finishing state component as param.
		/// </summary>
		void HelpRequiredByTutorialManager(Help e, System.Object param = null) {
			switch (e) {
			case Help.TutorialIsOver:
				Debug.Log (GameManager.TutorialStateNo.ToString());
				var statecomponent = param as TutorialStateBase;
				MoveOnToNextTutorialState (statecomponent);
				break;
			}
		}

		void MoveOnToNextTutorialState(TutorialStateBase statecomponent) {
			// The finished component is removed at once, before the state changes and the next
			// scene is requested.
			DestroyImmediate (statecomponent);
			Debug.Log (GameManager.TutorialStateNo.ToString() + "=>");
			// Advances one step through the chain Question, Register, Quest1, BaseCampKoya1,
			// Yashinomi, BaseCampKoya2, Matching, BaseCampKoya3 and finally None, and finishing
			// BaseCampKoya3 also clears sound. Any other value is only logged and left unchanged.
			switch (GameManager.TutorialStateNo) {
			case TutorialState.Question:
				GameManager.TutorialStateNo = TutorialState.Register;
				break;
			case TutorialState.Register:
				GameManager.TutorialStateNo = TutorialState.Quest1;
				break;
			case TutorialState.Quest1:
				GameManager.TutorialStateNo = TutorialState.BaseCampKoya1;
				break;
			case TutorialState.BaseCampKoya1:
				GameManager.TutorialStateNo = TutorialState.Yashinomi;
				break;
			case TutorialState.Yashinomi:
				GameManager.TutorialStateNo = TutorialState.BaseCampKoya2;
				break;
			case TutorialState.BaseCampKoya2:
				GameManager.TutorialStateNo = TutorialState.Matching;
				break;
			case TutorialState.Matching:
				GameManager.TutorialStateNo = TutorialState.BaseCampKoya3;
				break;
			case TutorialState.BaseCampKoya3:
				SoundManager.Instance.Clear ();
				GameManager.TutorialStateNo = TutorialState.None;
				break;
			default:
				Debug.LogError ("ここにはこないはずです。");
				break;
			}

			// Runs on every call, including the default branch where the state did not change.
			msgChangeToTutorialScene ();
		}

		void msgChangeToTutorialScene() {
			Debug.Log ("=>" + GameManager.TutorialStateNo.ToString());
			// The back button stays disabled through tutorial scene changes and is re-enabled only
			// in the None branch.
			BackButton.Instance.SetEnabled (false);
			switch (GameManager.TutorialStateNo) {
			case TutorialState.Question:
				SceneManager.Instance.ChangeToTutorialQuestionScene ();
				break;
			case TutorialState.Register:
				SceneManager.Instance.ChangeToRegisterScene ();
				break;
			case TutorialState.Quest1:
				// Refreshes top data from the server before loading the quest scene, and the
				// subscription is tied to disposables.
				Island.Util.UpdateTopData ().Subscribe (_ => {
					SceneManager.Instance.ChangeToTutorialQuestScene();
				}).AddTo (disposables);
				break;
			case TutorialState.BaseCampKoya1:
				SceneManager.Instance.ChangeToBaseScene ();
				break;
			case TutorialState.Yashinomi:
				SceneManager.Instance.ChangeToTutorialQuestScene ();
				break;
			case TutorialState.BaseCampKoya2:
				Debug.Log ("before:" + Singleton<User>.Instance.Diamond.Value);
				// Runs the top-data refresh and the two cleared calls one after another through
				// SelectMany. It then sets the state straight to BaseCampKoya3 and loads the town,
				// so this path never stores Matching.
				Island.Util.UpdateTopData ()
					.SelectMany (_ => API.TutorialCleared6 ())
					.SelectMany (_ => API.TutorialCleared7 ())
					.Subscribe (_ => {
						Debug.Log ("after:" + Singleton<User>.Instance.Diamond.Value);
						GameManager.TutorialStateNo = TutorialState.BaseCampKoya3;
						SceneManager.Instance.ChangeToBaseScene();
					}).AddTo (disposables);
				break;
			case TutorialState.Matching:
				Debug.LogError ("ここにはこないはず");
				API.TutorialCleared7 ().Subscribe (res => {
					GameManager.TutorialStateNo = TutorialState.BaseCampKoya3;
					SceneManager.Instance.ChangeToBaseScene();
				});
				break;
			case TutorialState.BaseCampKoya3:
				SceneManager.Instance.ChangeToBaseScene ();
				break;
			case TutorialState.None:
				Debug.Log ("tutorial done");
				BackButton.Instance.SetEnabled (true);
				SceneManager.Instance.ChangeToBaseScene ();
				break;
			default:
				Debug.LogError ("ここにはこないはずです。");
				break;
			}
		}

		/// <summary>
		/// Unity calls this after each scene load, and because the object persists, it runs for
		/// every scene.
		/// </summary>
		void OnLevelWasLoaded(int level) {
			Debug.Log ("OnLevelWasLoaded:" + GameManager.TutorialStateNo.ToString());
			var state = GameManager.TutorialStateNo;
			var level_name = Application.loadedLevelName;
			TutorialStateBase component = null;
			switch (state) {
			case TutorialState.Question:
				// A component is added only when the level name matches the scene expected for the
				// current state. For example, loading TutorialQuest while the state is
				// BaseCampKoya1 adds nothing.
				if (level_name.Equals ("TutorialQuestion"))
					component = gameObject.AddComponent<TutorialQuestionState>();
				break;
			case TutorialState.Register:
				if (level_name.Equals ("Register"))
					component = gameObject.AddComponent<TutorialRegisterState>();
				break;
			case TutorialState.Quest1:
				if (level_name.Equals ("TutorialQuest"))
					component = gameObject.AddComponent<TutorialQuest1State>();
				break;
			case TutorialState.BaseCampKoya1:
				if (level_name.Equals ("Base"))
					component = gameObject.AddComponent<TutorialKoya1State>();
				break;
			case TutorialState.Yashinomi:
				if (level_name.Equals ("TutorialQuest"))
					component = gameObject.AddComponent<TutorialYashinomiState>();
				break;
			case TutorialState.BaseCampKoya2:
				if (level_name.Equals ("Base"))
					Debug.LogError ("ここに来るのはバグです");
				break;
			case TutorialState.Matching:
				if (level_name.Equals ("TutorialQuest"))
					Debug.LogError ("Matching not ready yet!");
				break;
			case TutorialState.BaseCampKoya3:
				if (level_name.Equals ("Base"))
					component = gameObject.AddComponent<TutorialKoya3State>();
				break;
			case TutorialState.None:
				break;
			default:
				Debug.LogError ("ここにはこないはずです。");
				break;
			}
			// The new component receives the callback it uses to report completion, and
			// currentState records it.
			if (component != null) {
				component.HelpCallBack = HelpRequiredByTutorialManager;
				currentState = component;
			}
		}
		void Awake()
		{
			Debug.Log ("Development");
			// Keeps the controller alive across scene loads so it can follow the whole chain.
			DontDestroyOnLoad (gameObject);
			// DOTween starts with recycling and safe mode on and verbose logging. New tweens are
			// not auto-killed and play automatically.
			DOTween.Init (true, true, LogBehaviour.Verbose);
			DOTween.defaultAutoKill = false;
			DOTween.defaultAutoPlay = AutoPlay.All;
			instance = this;
		}
		void Start() {
		}
		void Update()
		{
		}

		void OnDestroy()
		{
			// Disposes pending server subscriptions and clears instance, so later BroadcastMessage
			// calls return false.
			disposables.Dispose ();
			instance = null;
		}
	}
}
