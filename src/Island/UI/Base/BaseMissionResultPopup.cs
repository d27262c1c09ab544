/*
 * Shows a mission result with a title, a diamond count and one button. Two factories instantiate
 * different prefabs that carry this same component. Awake caches the labels, routes the button to
 * onPositive and hides the close button. The setters return this so calls can be chained, and the
 * button subscription is released in OnDestroy.
 */
using UnityEngine;
using UniRx;

namespace Island.UI.Base {
public class BaseMissionResultPopup : AbstractPopup {
	protected UILabel targetTitle;
	protected UILabel diamond;
	protected UIButton button;
	protected UILabel buttonLabel;
	protected System.Action onPositive;
	protected CompositeDisposable disposables = new CompositeDisposable();

	public static BaseMissionResultPopup CreateForMission() {
		var prefab = Pool.Load<GameObject>("Prefabs/NewUI/Base/BaseMissionResultPopup");
		var instance = GameObject.Instantiate(prefab) as GameObject;
		var ins = instance.GetComponent<BaseMissionResultPopup>();

		return ins;
	}

	/// <summary>
	/// Uses the same component with another prefab, so that prefab needs the same child paths Awake
	/// looks up: Frame/MissionName, Frame/Diamond, Frame/Button and its Label.
	/// </summary>
	public static BaseMissionResultPopup CreateForCategory() {
		var prefab = Pool.Load<GameObject>("Prefabs/NewUI/Base/BaseMissionCategoryResultPopup");
		var instance = GameObject.Instantiate(prefab) as GameObject;
		var ins = instance.GetComponent<BaseMissionResultPopup>();

		return ins;
	}

	protected override void Awake() {
		base.Awake();
		targetTitle = frame.Find("Frame/MissionName").GetComponent<UILabel>();
		diamond = frame.Find("Frame/Diamond").GetComponent<UILabel>();
		button = frame.Find("Frame/Button").GetComponent<UIButton>();
		buttonLabel = frame.Find("Frame/Button/Label").GetComponent<UILabel>();
		// onPositive stays null until SetPositive, and it is invoked through Call.
		button.AsClickObservable()
			.Subscribe(_ => onPositive.Call())
			.AddTo(disposables);
		HideClose();
	}

	public BaseMissionResultPopup SetTargetTitle(string title) {
		targetTitle.text = title;
		return this;
	}

	public BaseMissionResultPopup SetDiamond(int value) {
		diamond.text = value.ToString();
		return this;
	}

	public BaseMissionResultPopup SetPositive(string label, System.Action onPositive) {
		this.onPositive = onPositive;
		buttonLabel.text = label;
		return this;
	}

	protected override void OnDestroy() {
		base.OnDestroy();
		disposables.Dispose();
	}
}

} // namespace Island.UI.Base
