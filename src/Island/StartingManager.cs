/*
 * Runs the startup flow that ends in the download scene. On a fresh install, mainProc fades in two
 * guide messages and then pushes a terms popup. Agreeing leads to a graphics-quality popup and
 * then to nextProc. Declining quits the app, and the guide button pushes the policy web view
 * prepared in Awake. When GameManager.Installed is true, mainProc skips straight to nextProc. Show
 * and Hide track isShow separately and raise OnShow or OnHide only when it changes.
 */
using UnityEngine;
using System;
using System.Collections;

namespace Island {
	public class StartingManager : MyMonoBehaviour {
		private const float TIME_WAIT = 3f;
		private const int NUM_SEC_LOGO = 0;
		private const int NUM_SEC_GUIDE = 1;
		private const int NUM_SEC_RULES = 2;
		private const int NUM_SEC_CLOSE = 3;

		public Action OnShow;
		public Action OnHide;

		public GameObject m_objGuide;
		public UILabel m_lblTitle;
		public UILabel m_lblBody;

		private int m_nowSection;

		private Island.UI.WebViewBlock webView;

		private bool isShow = false;

		protected override void Awake()
		{
			base.Awake();
			// Requires an object at exactly this hierarchy path; GameObject.Find returns null
			// otherwise, and the chained call then throws.
			webView = GameObject.Find("UI Root/Camera/WebViewBlock").gameObject.GetComponent<Island.UI.WebViewBlock>();
			webView.SetURL("http://app.example/Support/policy");
			m_objGuide.SetActive(false);
		}

		// Use this for initialization
		void Start () {
			EasyTouch.On_SimpleTap += OnSimpleTap;
			m_nowSection = NUM_SEC_LOGO;
			StartCoroutine(mainProc ());
		}
	
		// Update is called once per frame
		void Update () {
		}

		IEnumerator mainProc()
		{
			// Resumes on the next frame, before any fading starts.
			yield return null;

			if (!GameManager.Installed) {
				TransitionManager.Instance.FadeIn (1, true);
				m_lblBody.text = "このアプリは無料で最後まで遊ぶ事が出来ますが、\n一部のアイテムを有料で買う事も出来ます。\n\n未成年（２０歳未満）の方は、必ず保護者の\n許可を貰うか、一緒に買うようにして下さい。";
				m_objGuide.SetActive(true);
				// Each message stays for TIME_WAIT (3 s) before fading out, and another second
				// passes before the text is swapped.
				yield return new WaitForSeconds (TIME_WAIT);
				TransitionManager.Instance.FadeOut (1, true);
				yield return new WaitForSeconds (1);
				m_lblBody.text = "本アプリはゲーム開始前までに、ファイルの\nダウンロードが行われます。\n\nダウンロード所要時間:Wi-Fi 約3分前後　3G 約15分以上\n\nまた、ゲーム中に頻繁に通信を行います。\nWi-Fi回線での使用を推奨します。";
				TransitionManager.Instance.FadeIn (1, true);
				yield return new WaitForSeconds (TIME_WAIT);
				TransitionManager.Instance.FadeOut (1, true);
				yield return new WaitForSeconds (1);
				m_objGuide.SetActive(false);
				TransitionManager.Instance.SetAlpha (0);
				// 規約表示用 Fragment 生成
				Island.UI.UseGuidePopup.Create()
					.SetTitle("利用規約")
					.SetText("内容に同意しますか？")
					.SetPositiveG("はい", ()=>{
						// Fragment 削除
						Island.UI.Fragments.Pop(1);
						// nextProc is passed as the continuation, so the download scene starts
						// only after a graphics choice has been made.
						ShowGraphicsSettings(nextProc);
					})
					.SetNegativeG("いいえ", ()=>{
						// ゲーム終了
						closeGame();
					})
					.SetGuide("規約表示", ()=>{
						// リンク表示
						dispDitials();
					})
					.HideClose()
					.SetPositiveSE(UIButton.SE.None)
					.SetNegativeSE(UIButton.SE.None)
					.PushTo();
			}
			else {
				m_objGuide.SetActive(false);
				nextProc();
			}
		}

		private bool checkAppUpdate()
		{
			return false;
		}

		void OnSimpleTap(Gesture gesture)
		{
		}
		
		void OnReceiveMessage(string msg)
		{
			Debug.Log ("OnReceiveMessage: " + msg);
			// Only "hide" is acted on; any other message is just logged.
			switch (msg) {
			case "hide":
				Hide ();
				break;
			}
		}

		public void Show()
		{
			// Repeated Show calls raise OnShow once until Hide resets isShow; Hide is guarded the
			// same way in reverse.
			if (isShow) {
				return;
			}
			
			isShow = true;
			
			if (OnShow != null) {
				OnShow();
			}
		}
		
		public void Hide()
		{
			if (!isShow) {
				return;
			}
			
			isShow = false;
			
			if (OnHide != null) {
				OnHide();
			}
		}

		/// <summary>
		/// グラフィック設定表示
		/// </summary>
		/// <param name="action">Action.</param>
		private void ShowGraphicsSettings(Action action) {
			// Both buttons pop this popup, store HighQualityGraphic as 1 or 0, and only then run
			// action.
			Island.UI.TextPopup.Create()
				.SetTitle("グラフィック設定")
				.SetText("高画質モードを選択できます。\n※設定はオプション内から変更可能です。\n高画質を選択の場合、処理速度が低下する可能性があります。")
				.HideClose()
				.SetPositive("高画質ON", ()=>{
					// Fragment 削除
					Island.UI.Fragments.Pop(1);
					OptionManager.Instance.HighQualityGraphic.Value = 1;
					action();
				})
				.SetNegative("通常(速度重視)", ()=>{
					// Fragment 削除
					Island.UI.Fragments.Pop(1);
					OptionManager.Instance.HighQualityGraphic.Value = 0;
					action();
				})
				.SetPositiveSE(UIButton.SE.None)
				.SetNegativeSE(UIButton.SE.None)
				.PushTo();
		}

		private void nextProc()
		{
			SceneManager.Instance.ChangeToStartingDownloadScene();
			m_nowSection = NUM_SEC_CLOSE;
		}

		private void closeGame()
		{
			Application.Quit();
		}

		private void dispDitials()
		{
			Island.UI.Fragments.Push (webView);
		}
		
		protected void OnDestroy()
		{
			// EasyTouch.On_SimpleTap is static, so without this it would keep a reference to this
			// destroyed component.
			EasyTouch.On_SimpleTap -= OnSimpleTap;
		}
	}
}
