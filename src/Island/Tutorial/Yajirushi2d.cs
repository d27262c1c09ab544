/*
 * Tutorial pointer that attaches to a target UI widget and shows a tap or drag prompt. Create
 * loads it inactive through Util.Instantiate. SetType chooses the prompt, ShowAt reparents it to
 * the centre of the target's first sprite or texture, and Hide detaches it, deactivates it and
 * resets the type to Tap.
 */
using UnityEngine;
using DG.Tweening;
using UniRx;

namespace Island.Tutorial {
public class Yajirushi2d : MonoBehaviour {

	public enum Type {
		Tap = 0,
		Drag = 1
	}

	public string defaultspritename;

	protected Type type;
	protected GameObject oYajirushi;
	protected UILabel lblWords;
	System.IDisposable disposable;
	string color;
	/// <summary>
	/// Searches the hierarchy on every get and set. Turning it off also hides tap_target and puts
	/// defaultspritename back on the sprite.
	/// </summary>
	bool TapAnimationOn {
		get { return Extention.FindDeep(gameObject,"tapAnimation_3_0",true).GetComponent<UISpriteAnimation>().enabled; }
		set {
			var tapsprite = Extention.FindDeep(gameObject,"tapAnimation_3_0",true);
			tapsprite.GetComponent<UISpriteAnimation>().enabled = value;
			var tap_target = Extention.FindDeep(gameObject,"tap_target",true);
			tap_target.SetActive(value);
			if (!value)
				tapsprite.GetComponent<UISprite>().spriteName = defaultspritename;
		}
	}

    public static Yajirushi2d Create()
    {
        return Util.Instantiate<Yajirushi2d>("Prefabs/Tutorial/"+typeof(Yajirushi2d).Name);
    }
	public Yajirushi2d SetType(Type type) {
		this.type = type;
		return this;
	}

	public Yajirushi2d ShowAt(GameObject target, float rotation = 0f) {
		Debug.Log(this.Name() + "ShowAt");
		Extention.Enable(this.transform, true);
		this.gameObject.SetActive(true);
		switch (type) {
			case Type.Tap:
				lblWords.enabled = true;
				// color opens an NGUI colour tag and [-] closes it.
				lblWords.text = color + "タップ![-]";
				TapAnimationOn = true;
				break;
			case Type.Drag:
				lblWords.enabled = true;
				lblWords.text = color + "ドラッグ![-]";
				TapAnimationOn = false;
				break;
		}

		try {
			// Takes the first UISprite in the target's children and falls back to UITexture. Any
			// exception in this block is only logged, and ShowAt still returns this.
			UIWidget widget = target.GetComponentInChildren<UISprite>();
			if (widget == null)
			{
				widget = target.GetComponentInChildren<UITexture>();
			}
			Vector3 center = widget.GetLocalCenter();
			this.gameObject.transform.parent = target.transform;
			this.gameObject.transform.ResetLocally();
			this.gameObject.transform.localPosition = center;
			this.gameObject.transform.localEulerAngles = new Vector3(0, 0, rotation);
			// The label is counter-rotated to cancel the arrow's turn. For example, rotation 90
			// gives the label -90.
			lblWords.transform.localEulerAngles = new Vector3(0, 0, -rotation);
		}catch(System.Exception e) {
			Debug.Log(e);
		}
		return this;
	}
	public void Hide() {
		Debug.Log(this.Name() + "Hide");
		this.gameObject.transform.parent = null;
		this.gameObject.SetActive(false);
		TapAnimationOn = false;
		lblWords.enabled = false;
		lblWords.text = string.Empty;
		type = Type.Tap;
	}

    protected virtual void Awake() {
		oYajirushi = Extention.FindDeep(this.gameObject,"TapNavi",true);
		lblWords = transform.Find("Label").GetComponent<UILabel>();
		lblWords.enabled = false;

		// Formats 255, 171 and 172 as two-digit hex, producing the tag [ffabac].
		color = string.Format("[{0}{1}{2}]",
			( 155+100).ToString("x2"),
			(   0+171).ToString("x2"),
			(   0+172).ToString("x2")
		);
    }
	void OnDestroy() {
		// Destroying the arrow runs the same reset as hiding it.
		Hide();
		if (disposable != null)
			disposable.Dispose();
	}
}
}
