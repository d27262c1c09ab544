/*
 * Shows a tutorial long-press marker whose radial sprite fills over a duration, after which a
 * sound plays and a caption with a padded background appears. Create instantiates it from a
 * prefab. Words and Scale can be chained before ShowAt or ShowOn3dTarget, and both of those go
 * through the Transform overload of ShowAt. While a tracking target is set, LateUpdate keeps the
 * marker over a 3D object. Hide, which OnDisable also runs, clears the caption, target, scale and
 * fill stream, then deactivates the object.
 */
using UnityEngine;
using UniRx;
using System;
using DG.Tweening;
using Quest = Island.Quest;
using Island;

namespace Island.Tutorial{
public class TutorialLongTapNotify : MyMonoBehaviour {
	
	private UILabel lbl;
	private UISprite spriteBg;
	private UISprite sprite;
	private IDisposable disposable;

	private Transform trackingTarget;
	private Quest.TrackingCamera trackingCamera;
	private float withoffset;
	
	private Vector3 cachelocalScale = Vector3.one;
	
	public static TutorialLongTapNotify Create()
	{
		return Util.Instantiate<TutorialLongTapNotify>("Prefabs/Tutorial/TutorialLongTapNotify");
	}
	
	private bool visibleWords{
		set{
			// Captions appear only when text is set, and the backing adds 30 pixels to each
			// dimension, so a 100x40 label gets a 130x70 background.
			if(value && lbl.text != string.Empty)
			{
				spriteBg.width = lbl.width + 30;
				spriteBg.height = lbl.height + 30;
				spriteBg.alpha = 0.5f;
				lbl.alpha = 1f;
			}else{
				spriteBg.alpha = 0.01f;
				lbl.alpha = 0.01f;
			}
		}
	}
	
	protected override void Awake () {
		base.Awake();
		
		this.sprite = this.transform.Find("Sprite").GetComponent<UISprite>();
		this.lbl = this.transform.Find("Label").GetComponent<UILabel>();
		this.spriteBg = this.transform.Find("LabelBg").GetComponent<UISprite>();
		this.lbl.alpha = 0.01f;
		this.spriteBg.alpha = 0.01f;
		this.trackingCamera = UnityEngine.Object.FindObjectOfType<Quest.TrackingCamera>();
	}
	
	public TutorialLongTapNotify Words(string words)
	{
		this.lbl.text = words;
		return this;
	}
	
	public TutorialLongTapNotify ShowAt(Vector3 position,float duration = 3f)
	{
		// The observable from that overload is dropped, so this one gives no completion signal;
		// the world position is set after the local reset done there.
		this.ShowAt((Transform)null,duration);
		this.cachedTransform.position = position;
		
		return this;
	}
	
	public IObservable<Unit> ShowAt(Transform parent,float duration = 3f)
	{
		this.myGameObject.SetActive(true);
		
		var ldisposables = new CompositeDisposable();
		var subject = new Subject<Unit>();
		
		this.sprite.fillAmount = 0f;
		this.cachedTransform.parent = parent;
		cachedTransform.ResetLocally();
		cachedTransform.localScale = this.cachelocalScale;
		
		// Kept in a field so Hide and OnDestroy can cancel the fill; TakeWhile also ends the
		// stream half a second after the duration.
		this.disposable = 
		Island.Util.ElapsedStream()
		.TakeWhile(elapsed => elapsed <= duration + 0.5f)
		.Subscribe (elapsed => {
			
			// With duration 3, elapsed 1.5 gives half a fill; from 3 on, the caption shows and the
			// subject emits once, since disposing ldisposables ends this subscription.
			this.sprite.fillAmount = elapsed / duration;
			if(this.sprite.fillAmount >= 1f)
			{
				SoundManager.Instance.PlaySE("Sounds/Common/SE/3");
				ldisposables.Dispose();
				this.visibleWords = true;
				subject.OnNext(Unit.Default);
				subject.OnCompleted();
			}
		}).AddTo(ldisposables);
		
		return subject.AsObservable();
	}
	
	public TutorialLongTapNotify ShowOn3dTarget(Transform target,float offsety,float duration = 3f) {
		this.withoffset = offsety;
		this.trackingTarget = target;
		// Multiplies rather than assigns, so repeated calls shrink the marker further until Hide
		// resets the scale to one.
		this.cachelocalScale *= 0.005f;
		// Placing the marker both before and after ShowAt, whose local reset moves the transform,
		// puts it near the target at once.
		LateUpdate();
		this.ShowAt((Transform)null,duration);
		LateUpdate();
		return this;
	}
	
	public TutorialLongTapNotify Scale(Vector3 scale){
		this.cachelocalScale = sprite.transform.localScale = scale;
		return this;
	}
	
	public void OnDisable()
	{
		Debug.Log("OnDisable");
		this.Hide();
	}
	
	public void Hide()
	{
		this.lbl.text = string.Empty;
		this.visibleWords = false;
		this.cachelocalScale = Vector3.one;
		this.trackingTarget = null;
		if(this.disposable != null)
		{
			disposable.Dispose();
			disposable = null;
		}
		this.myGameObject.SetActive(false);
	}
	
	protected void LateUpdate() {
		if (trackingTarget != null) {
			var posWithoffset = trackingTarget.transform.position;
			posWithoffset.y += this.withoffset;
			var screenPos = trackingCamera.Camera.WorldToScreenPoint (posWithoffset);
			var lUiPos = UICamera.mainCamera.ScreenToWorldPoint (screenPos);
			lUiPos.z = 0;
			
			// Closing half the remaining gap each frame smooths the follow: a 1-unit gap becomes
			// 0.5, then 0.25.
			this.transform.position = Vector3.Lerp(this.transform.position,lUiPos,0.5f);
			
		}
	}
	
	protected void OnDestroy()
	{
		if(this.disposable != null)
		{
			this.disposable.Dispose();
		}
	}
	
	public void test(){
		Debug.Log(this.lbl.width);
	}
}
}
