/*
 * Builds an options screen whose buttons push other UI blocks or call external handlers. Awake
 * finds each button under the grid and ties its click, through UniRx subscriptions disposed with
 * this component, to an action. Most buttons push a shared web view block loaded with a different
 * page; others push the advanced settings or diamond count block. Before each show,
 * PrepareFromBeforeShow waits for a server check and hides two entries depending on the reply.
 * Awake must run first, because that preparation step uses the grid, scroll view and entry fields
 * that Awake fills.
 */
using UnityEngine;
using UniRx;

namespace Island.UI
{
	public class OptionMenu : AbstractBlock
	{
		protected UIGrid grid;
		protected UIScrollView scrollview;

		protected GameObject presentCode;
		protected GameObject inviteFriend;

		public override string Title { get { return "オプション"; } }

		protected void Awake ()
		{
			base.Awake();
			grid = myTransform.Find("Frame/Container/ScrollView/Grid").GetComponent<UIGrid>();
			var trans = grid.transform;

			scrollview = myTransform.Find("Frame/Container/ScrollView").GetComponent<UIScrollView>();

			// Found once by absolute scene path, so this block must already exist in the scene
			// when the menu wakes.
			var advancedSettings = GameObject.Find("UI Root/Camera/AdvancedSettingsBlock").gameObject.GetComponent<AdvancedSettingsBlock>();
			trans.Find("AdvancedSettings").GetComponent<UIButton>().AsClickObservable()
				.Subscribe(_ =>
				{
					Fragments.Push(advancedSettings, true);
				}).AddTo(this);

			// One web view block serves every page button; each click sets the URL right before
			// pushing, so the view shows the page of the last button pressed.
			var webView = GameObject.Find("UI Root/Camera/WebViewBlock").gameObject.GetComponent<WebViewBlock>();
			trans.Find("Support").GetComponent<UIButton>().AsClickObservable()
				.Subscribe(_ =>
				{
					webView.SetURL("http://support.example/Support/inquiry");//お問い合わせ
					Fragments.Push(webView, true);
				}).AddTo(this);

			trans.Find("Help").GetComponent<UIButton>().AsClickObservable()
				.Subscribe(_ =>
				{
					webView.SetURL("http://support.example/Support/help");//ヘルプ
					Fragments.Push(webView, true);
				}).AddTo(this);

			trans.Find("Policy").GetComponent<UIButton>().AsClickObservable()
				.Subscribe(_ =>
				{
					webView.SetURL("http://support.example/Support/policy");//プライバシーポリシー
					Fragments.Push(webView, true);
				}).AddTo(this);

			// Kept in a field so PrepareFromBeforeShow can hide or show it on each display.
			presentCode = trans.Find("PresentCode").gameObject;
			trans.Find("PresentCode").GetComponent<UIButton>().AsClickObservable()
				.Subscribe(_ =>
				{
					webView.SetURL("http://support.example/Support/codeList");//プレゼントコード
					Fragments.Push(webView, true);
				}).AddTo(this);

			inviteFriend = trans.Find("Invite").gameObject;
			// フレンド招待
			inviteFriend.GetComponent<UIButton>().AsClickObservable()
				.Subscribe(_ =>
				{
					webView.SetURL("http://support.example/Support/invite");
					Fragments.Push(webView, true);
				}).AddTo(this);

			var gameCenter = trans.Find("GameCenter").gameObject;
			gameCenter.GetComponent<UIButton>().AsClickObservable()
				.Subscribe(_ =>
				{
					GamecenterManager.Instance.ShowAchivements(null, null);
				}).AddTo(this);
			var label = gameCenter.transform.Find("Label").GetComponent<UILabel>();
			// Replaced at runtime, so any text set on this label in the prefab is never shown.
			label.text = "Google Play Game Services";

			var diamondNum = trans.Find("DiamondNum").gameObject;
			var diamondNumBlock = Object.FindObjectOfType<DiamondNumBlock>();
			diamondNum.GetComponent<UIButton>().AsClickObservable()
				.Subscribe(_ =>
				{
					Fragments.Push(diamondNumBlock,true);
				}).AddTo(this);

			// コミュニティ（ロビ）
			var lobi = trans.Find("Lobi").gameObject;
			lobi.GetComponent<UIButton>().AsClickObservable()
				.Subscribe(_ =>
				{
					Debug.Log("Lobi");
					CommunityBridge.officialCommunityHandler();
				}).AddTo(this);
		}

		protected override System.IObservable<Unit> PrepareFromBeforeShow ()
		{
			// SelectMany holds the show until the server reply arrives, and the final Select drops
			// the reply so callers only get Unit.
			return base.PrepareFromBeforeShow ()
					  .SelectMany(_ => API.CheckIosOnRequest())
					  .Do(r =>
						  {
							int onRequest = (int)r.GetJson()["on_request"];
							// Both entries are visible only when on_request is 0; a reply of 1
							// hides both the present code and invite buttons.
							presentCode.SetActive(onRequest == 0);
							inviteFriend.SetActive(onRequest == 0);
							// Hiding children leaves gaps in the grid, so it is repositioned and
							// the scroll view is reset a couple of updates later to fit the new
							// layout.
							grid.repositionNow = true;
                            scrollview.ResetPositionOnNextUpdate(2);
						  }).Select(_ => Unit.Default);
		}
	}
}
