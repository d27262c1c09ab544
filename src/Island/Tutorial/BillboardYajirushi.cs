/*
 * Screen-space marker, parented to the UI camera, that follows a world object: LateUpdate projects
 * the target through gameCamera to screen coordinates, then into the UI camera's world space.
 * SetAnimation picks the style before ShowOn, which configures label, container and sprite
 * animation for that style. Hide restores the container and label values captured in Awake, so
 * each ShowOn starts from the same layout.
 */
using UnityEngine;
using DG.Tweening;

namespace Island.Tutorial{
public class BillboardYajirushi : MonoBehaviour {
	protected GameObject trackingTarget;
	public enum AnimeType{Tap, UpDown, UpDownLong, Koya}
	protected const string defaultspritename = "tap_animation00";
	protected GameObject oContainer;
	protected AnimeType varAnimeType;
	protected UILabel label;
	protected UISpriteAnimation animator;
	protected Camera gameCamera;
	protected Tweener tweenUpdown;
	protected Sequence tweenLongtap;
	protected Transform transTapNavi;
	private Vector3 defaultContainerEuler;
	private Vector3 defaultContainerScale;
	private Vector3 defaultContainerPosition;
	private Vector3 defaultLabelEuler;
	private UILabel.Overflow defaultLabelOverflow;
	private int defaultLabelFontSize;

	public bool AnimationOn{
		set{
			animator.enabled = value;
			// Resetting to "tap_animation00" leaves a stopped animation on its first frame.
			gameObject.FindDeep("tapAnimation_3_0", true).GetComponent<UISprite>().spriteName = defaultspritename;
		}
	}
	public float Offset{
		set{
			gameObject.FindDeep("Container", true).transform.SetLocalPosY(value);
		}
	}

	protected virtual void LateUpdate(){
		if(trackingTarget != null){
			Vector3 screen = gameCamera.WorldToScreenPoint(trackingTarget.transform.position);
			// Zeroing z places the point at zero depth from the UI camera rather than at the
			// target's depth from gameCamera.
			screen.z = 0.0f;
			this.transform.position = UICamera.mainCamera.ScreenToWorldPoint(screen);
		}
	}

	public BillboardYajirushi SetAnimation(AnimeType anim){
		this.varAnimeType = anim;
		return this;
	}

	public virtual BillboardYajirushi ShowOn(GameObject content, float withoffset = 0f, Vector3 euler = default(Vector3)){
		// An already visible marker is returned unchanged, so switching style or target needs Hide
		// first.
		if(gameObject.activeSelf)return this;
		gameObject.SetActive(true);
		Offset = withoffset;
		label.enabled = true;
		LateUpdate();
		trackingTarget = content;
		switch(varAnimeType){
		case AnimeType.Tap:
			AnimationOn = true;
			label.text = "タップ!";
			gameObject.FindDeep("tap_target", true).SetActive(true);
			break;
		case AnimeType.UpDown:
			AnimationOn = false;
			tweenUpdown.Play();
			label.text = "タップ!";
			// UpDown is the only style that changes overflow, font size and container transform;
			// Hide restores them all from the Awake defaults.
			label.overflowMethod = UILabel.Overflow.ResizeFreely;
			label.fontSize = 60;
			gameObject.FindDeep("tap_target", true).SetActive(false);
			var container = gameObject.FindDeep("Container", true).transform;
			container.localEulerAngles = new Vector3(0, 0, 180);
			container.localScale = Vector3.one * 0.4f;
			container.localPosition = new Vector3(0, withoffset, 0);
			label.transform.localEulerAngles = new Vector3(0, 0, 180);
			label.enabled = true;
			break;
		case AnimeType.UpDownLong:
			AnimationOn = false;
			tweenLongtap.Play();
			gameObject.FindDeep("tap_target", true).SetActive(false);
			label.text = "長押し!";
			break;
		case AnimeType.Koya:
			AnimationOn = true;
			label.text = "残り時間表示!";
			gameObject.FindDeep("tap_target", true).SetActive(true);
			break;
		}
		return this;
	}

	public void Hide(){
		// Hidden markers are skipped, so OnDestroy may call this safely either way.
		if(!gameObject.activeSelf)return;
		tweenLongtap.Pause();
		tweenUpdown.Pause();
		transTapNavi.ResetLocally();
		oContainer.transform.localEulerAngles = defaultContainerEuler;
		oContainer.transform.localScale = defaultContainerScale;
		oContainer.transform.localPosition = defaultContainerPosition;
		label.transform.localEulerAngles = defaultLabelEuler;
		label.overflowMethod = defaultLabelOverflow;
		label.fontSize = defaultLabelFontSize;
		AnimationOn = false;
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Defaults are captured before any style alters them; the object then ends inactive until
	/// ShowOn.
	/// </summary>
	protected virtual void Awake(){
		label = gameObject.FindDeep("Label", true).GetComponent<UILabel>();
		oContainer = transform.FindChild("Container").gameObject;
		defaultContainerEuler = oContainer.transform.localEulerAngles;
		defaultContainerScale = oContainer.transform.localScale;
		defaultContainerPosition = oContainer.transform.localPosition;
		defaultLabelEuler = label.transform.localEulerAngles;
		defaultLabelOverflow = label.overflowMethod;
		defaultLabelFontSize = label.fontSize;
		transTapNavi = gameObject.FindDeep("TapNavi", true).transform;
		animator = gameObject.FindDeep("tapAnimation_3_0", true).GetComponent<UISpriteAnimation>();
		AnimationOn = false;
		gameObject.SetActive(false);
	}

	protected virtual void Start(){
		// Start runs only on the first activation, since Awake deactivates the object, so
		// parenting happens at the first ShowOn.
		transform.parent = UICamera.mainCamera.transform;
		transform.ResetLocally();
	}

	void OnDestroy(){
		Hide();
		tweenLongtap.Kill();
		tweenUpdown.Kill();
	}
}
}
