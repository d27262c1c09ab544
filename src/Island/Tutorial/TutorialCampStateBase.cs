/*
 * Base class for tutorial steps played in the town, where subclasses supply
 * PrepareForSomethingBeforeStart and StartCampSequence. Awake replaces the scene's BaseUIManager
 * with a TutorialBaseUIManager on the same object, adds the tutorial camera work and then calls
 * the preparation hook. Start routes the InputManager menu callbacks to the virtual handlers here
 * and sets the transition alpha to 0. When BaseEntryPoint reports load progress, it removes the
 * input handlers, restores the alpha, creates the 3D arrow and calls StartCampSequence. Ending the
 * sequence also waits for a network disconnect.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Island.Base;
using Island.Model;
using Island.UI.Quest;
using Island.UI;
using Island.UI.Base;
using System.Linq;
using UnityEngine;
using UniRx;

namespace Island.Tutorial {
/// <summary>
/// チュートリアルのタウンで行うべき処理の一覧
/// </summary>
public abstract class TutorialCampStateBase : TutorialStateBase
{
	protected TutorialBaseCameraWork tutorialcamerawork;
    protected InputManager inputManager;
    protected TutorialBaseUIManager baseuiManager;
	protected TitlePlate titleplate;
	protected CampBillboardYajirushi yajirushi3d;

    /// <summary>
    /// タウンに飛んだあとにすぐにチュートリアルを開始することはできない。
    /// 場合によって画面の更新や、サーバーとのやりとりが必要になる。
    /// このメソッドではチュートリアルの開始する前に行えばよい処理をここで行う。
    /// </summary>
    protected abstract void PrepareForSomethingBeforeStart();
    /// <summary>
    /// チュートリアル開始時に最初に行われるチュートリアル。
    /// 基本的にここから遷移していくのだが。。。
    /// </summary>
    protected abstract void StartCampSequence();

	/// <summary>
	/// Zip emits only after both the caller's stream and the disconnect stream have emitted, so the
	/// base end handling also waits for the disconnect. The paired values are discarded into
	/// Unit.Default.
	/// </summary>
	protected override void EndOfSequence(IObservable<Unit> stream) {
		var disconnect = NetworkManager.Disconnect ();
		base.EndOfSequence (stream.Zip (disconnect, (x, y) => Unit.Default));
	}
    protected override void Awake() {
        base.Awake();

        var basecamera = GameObject.FindObjectOfType<Island.Base.BaseCamera>();
        var cameraobj = basecamera.transform.Find("GameObject").gameObject;

        inputManager = GameObject.FindObjectOfType<InputManager>();

		gameObject.AddComponent<TutorialBaseCameraWork> ();
		titleplate = Util.NGUIFindDeep ("TitlePlate").GetComponent<TitlePlate> ();

		// マッチングを指定のままにしているので、
		// タウンに帰ってきたときのマッチング再開をしないように。
		var oldbaseui = GameObject.FindObjectOfType<BaseUIManager> ();
		// The old manager is disposed before it is removed. DestroyImmediate removes it at once,
		// so the tutorial manager is added to the same GameObject without both managers being
		// present together.
		oldbaseui.DisposeNowInaCase ();
		GameObject baseUiObject = oldbaseui.gameObject;
		GameObject.DestroyImmediate(oldbaseui);
		baseuiManager = baseUiObject.AddComponent<TutorialBaseUIManager> ();

        // Runs last in Awake, so the hook already sees the tutorial manager in baseuiManager.
        PrepareForSomethingBeforeStart();
	}
    protected override void Start() {
        base.Start();
		// The component was added in Awake, and its static Instance is read here in Start.
		tutorialcamerawork = TutorialBaseCameraWork.Instance;
		tutorialcamerawork.enabled = true;
		GameObject.Find("UI Root/Camera/BaseUI/DreamNote").SetActive(false);
        // Menu open and close events from the InputManager go to the overridable handlers below.
        inputManager.onMovingMenuAppear = OnMovingMenuAppear;
        inputManager.onMovingMenuDisappear = OnMovingMenuDisappear;
        inputManager.onBuildingMenuAppear = OnBuildingMenuAppear;
        inputManager.onBuildingMenuDisappear = OnBuildingMenuDisappear;

		TransitionManager.Instance.SetAlpha (0);
		var entry = GameObject.FindObjectOfType<BaseEntryPoint> ();
		// The handlers run in this order: input handlers are removed, the alpha returns to 1, the
		// navigator fades in, the arrow is created and the subclass sequence starts.
		entry.LoadProgress.Subscribe(() => {
			inputManager.UnDelegates();
			TransitionManager.Instance.SetAlpha (1);
			tutorialFx.NaviFadeIn();
            yajirushi3d = CampBillboardYajirushi.Create();
			StartCampSequence();
		});
    }
	protected override void OnDestroy()
	{
		base.OnDestroy ();
		// Removes the camera work component that Awake added.
		GameObject.Destroy (gameObject.GetComponent<TutorialBaseCameraWork> ());
	}
    /// <summary>
    /// チュートリアルで触るこやを取ってくるメソッド。
    /// こやの移動後チュートリアルを渡すようにあれこれといじる。
    /// Townが呼ばれたタイミングでは、プレイヤーの配置を行うので、
    /// それが終わったタイミングで（つまりStart()）で呼ぶ
    /// </summary>
    /// <returns></returns>
    protected TutorialGridContentHome GetCustomizedKoya() {
        var grid = GameObject.FindObjectOfType<Grid>();
		// Takes the first grid content whose model type is Home and casts it to GridContentHome.
		// If there is none, contenthome is null and reading Model throws.
		var contenthome = (GridContentHome)grid.Contents
        	.Values
        	.Where(c=>c.Model.Type == Content.FacilityType.Home)
        	.FirstOrDefault();
		var model = contenthome.Model;
		var src = contenthome.gameObject;

		// The entry keyed by src is removed first, so the later Add under the same GameObject key
		// does not collide with it. The grid then maps that object to the TutorialGridContentHome,
		// which receives the original model through SetModel.
		grid.Contents.Remove(src);
		GameObject.DestroyImmediate (src.GetComponent<GridContentHome> ());
		var customized = src.AddComponent<TutorialGridContentHome>();
		customized.nanchatteAwake();
		customized.SetModel(model);
		grid.Contents.Add (src, customized);
		return customized;
    }	
    /// <summary>
    /// 畑の移動メニューが開いたときに呼ばれる処理。
    /// </summary>
    /// <param name="menu"></param>
    protected virtual void OnMovingMenuAppear(GridContentMovingMenu menu) {
        // By default this disables every item in the moving menu, and overrides can enable
        // specific items.
        menu.EnableAll(false);
    }
    /// <summary>
    /// 畑の移動メニューが閉じたときに呼ばれる処理
    /// </summary>
    /// <param name="menu"></param>
    protected virtual void OnMovingMenuDisappear(GridContentMovingMenu menu) {
        // Hides the 2D arrow when the moving menu closes. The building menu handler below does the
        // same.
        yajirushi2d.Hide();
    }
    /// <summary>
    /// 畑の選択メニューが開いたときに呼ばれる処理
    /// </summary>
    /// <param name="menu"></param>
    protected virtual void OnBuildingMenuAppear(GridContentBuildingMenu menu) {
    }
    /// <summary>
    /// 畑の選択メニューが閉じたときに呼ばれる処理
    /// </summary>
    /// <param name="menu"></param>
    protected virtual void OnBuildingMenuDisappear(GridContentBuildingMenu menu) {
        yajirushi2d.Hide();
    }
    /// <summary>
    /// かけらボタンを使用可能かどうか
    /// </summary>
    /// <param name="enable"></param>
    protected void CrystalButtonEnable(bool enable) {
        RemainingTime.Instance.crystal.transform.Enable(enable);
    }
    /// <summary>
    /// Pauses or resumes both the global RemainingTime and the model of the first GridContentHome
    /// found in the scene.
    /// </summary>
    protected void StopRemainingTime(bool stop) {
        var customized = GameObject.FindObjectOfType<GridContentHome>();
        RemainingTime.Instance.IsStop = stop;
        customized.Model.IsStop = stop;
    }
	protected override void DelegateAllInput()
	{
		inputManager.Delegates ();
	}
	protected override void UnDelegateAllInput()
	{
		inputManager.UnDelegates ();
	}
	/// <summary>
	/// Same as UnDelegateAllInput, but it also calls UITouchGuard.EnableTouch afterwards.
	/// </summary>
	protected override void UnDelegateExceptNavi()
	{
		inputManager.UnDelegates ();
		UITouchGuard.EnableTouch ();
	}
}
}
