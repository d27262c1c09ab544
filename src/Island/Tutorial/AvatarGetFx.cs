/*
 * Plays an item-get animation: Show renders one icon per item id into the avatar slots, replays
 * every tweener under "makimono", and when the latest-ending one-shot tweener finishes,
 * ShowAvatars reveals the slots one after another. Only after the last reveal is a touch-up
 * handler attached; Hide then reverses the tweeners and, once "bg_paperMaki_center" finishes,
 * deactivates the object and emits on the observable Show returned. Instance creates the prefab on
 * first access, and Awake records the instance and collects the slots.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using DG.Tweening;

namespace Island.Tutorial{
/* Classの構成
 * animationの外枠管理
 * アニメーション内での管理
 * 閉じた後の終了報告
 */
public class AvatarGetFx : MonoBehaviour {
	public static AvatarGetFx Instance{
		get{
			if(instance == null){
				instance = Util.Instantiate<AvatarGetFx>("Prefabs/Tutorial/Animation/"+typeof(AvatarGetFx).Name, true);
			}
			return instance;
		}
	}
	static AvatarGetFx instance;
	GameObject[] unneccessaries = new GameObject[2];
	static readonly string[] unneccessarynames = {
	};
	GameObject oLabelGet;
	UITweener[] tweeners;
	List<Transform> avatars = new List<Transform>();
	string avatarname = "img_avatar";
	Subject<Unit> whenClosed = new Subject<Unit>();
	CompositeDisposable disposables = new CompositeDisposable();

	public System.IObservable<Unit> Show(List<int> itemids){
		SoundManager.Instance.PlaySE("Sounds/Base/Jingle/Gacha");
		// Each item id needs a slot: more ids than collected avatars makes avatars[i] throw.
		for(int i = 0; i < itemids.Count; i ++){
			var icon = Island.UI.ResourceIcon.Create(avatars[i]);
			icon.Render(new ItemPair(itemids[i],1));
			Debug.Log(avatars[i].localScale);
		}
		gameObject.SetActive(true);
		oLabelGet.SetActive(true);
		foreach(var n in unneccessarynames){
			unneccessaries[System.Array.IndexOf(unneccessarynames, n)].SetActive(true);
		}
		foreach(var t in tweeners){
			t.PlayForward();//参照用
			// Rewinding before playing forward makes every Show start each tween from its first
			// frame, even after Hide played them in reverse.
			t.ResetToBeginning();
			t.PlayForward();
		}
		// Picks the one-shot tween that ends last, e.g. delay 0.3 plus duration 0.5 (0.8) beats
		// delay 0 plus duration 0.6.
		var last = tweeners.Where(t => t.style == UITweener.Style.Once).OrderByDescending(t => t.delay+t.duration).FirstOrDefault();
		EventDelegate.Add(last.onFinished, ()=>{
			// Clearing the handler list keeps a later Show from adding a second ShowAvatars call
			// to this tween.
			last.onFinished.Clear();
			ShowAvatars();
		});
		// whenClosed is never completed, so subscribers from earlier Show calls also receive later
		// closes.
		return whenClosed.AsObservable();
	}

	void ShowAvatars(){
		// Each SelectMany waits for the previous avatar's sequence to emit, so slots are revealed
		// strictly in list order, including slots without an item.
		System.IObservable<Unit> observable = Observable.Return(Unit.Default);
		foreach(var a in avatars){
			observable = subShowAvatars(observable, a);
		}
		observable.Subscribe(_=>{
			// Attached only after the last reveal, so earlier taps cannot close the animation.
			EasyTouch.On_TouchUp += Hide;
		});
	}

	/// <summary>
	/// The setup up to the returned chain runs immediately for every slot; only the tweens wait
	/// their turn. The mimic grows from scale 1 to 3 while fading from alpha 1 to 0 over 0.5 s,
	/// e.g. scale 2 and alpha 0.5 at 0.25 s.
	/// </summary>
	System.IObservable<Unit> subShowAvatars(System.IObservable<Unit> observable, Transform avatar){
		Debug.Log(avatar);
		var cachepos = avatar.localPosition;
		avatar.ResetLocally();
		// The copy includes the ResourceIcon child hierarchy that the Find paths below depend on,
		// and its inactive state, hence the SetActive in the action.
		var avatarmimic = Object.Instantiate(avatar.gameObject) as GameObject;
		avatarmimic.transform.parent = avatar.parent;
		avatarmimic.transform.ResetLocally();
		var coretiruanimation = new System.Action(()=>{
			avatarmimic.SetActive(true);
			var tarPannelTex = avatar.transform.Find("ResourceIcon(Clone)/Container/Icon/Texture").GetComponent<UITexture>();
			var taragettex = avatarmimic.transform.Find("ResourceIcon(Clone)/Container/Icon/Texture").GetComponent<UITexture>();
			taragettex.mainTexture = tarPannelTex.mainTexture;
			var duration = 0.5f;
			taragettex.alpha = 1;
			System.IDisposable ldis = null;
			ldis = Util.WhileElapsed(duration).Subscribe(elapsed=>{
				avatarmimic.transform.localScale = Vector3.one * (1+(elapsed/duration * 2));
				taragettex.alpha = 1-(elapsed/duration);
			},()=>{
				taragettex.alpha = 0;
				GameObject.DestroyImmediate(avatarmimic);
				ldis.Dispose();
			});
		});
		return observable.SelectMany(_=>{
			var subject = new Subject<Unit>();
			var ls = DOTween.Sequence();
			avatar.localScale = Vector3.zero;
			ls.Append(avatar.DOScale(Vector3.one * 1.5f, 0.5f).OnComplete(()=>{
				coretiruanimation();
			}))
				.Append(avatar.DOLocalMove(cachepos, 0.5f));
			avatar.gameObject.SetActive(true);
			ls.SetAutoKill(true).Play().OnComplete(()=>{
				subject.OnNext(Unit.Default);
				subject.OnCompleted();
			});
			return subject.AsObservable();
		});
	}

	void Hide(Gesture gesture){
		// Unsubscribing first makes this run once per Show.
		EasyTouch.On_TouchUp -= Hide;
		avatars.ForEach(a=>a.gameObject.SetActive(false));
		oLabelGet.SetActive(false);
		foreach(var n in unneccessarynames){
			unneccessaries[System.Array.IndexOf(unneccessarynames, n)].SetActive(false);
		}
		foreach(var t in tweeners){
			t.PlayReverse();
		}
		// First throws unless a one-shot tween named "bg_paperMaki_center" exists.
		var makimono = tweeners.Where(t=>t.style == UITweener.Style.Once).Where(t=>t.name == "bg_paperMaki_center").First();
		EventDelegate.Add(makimono.onFinished, ()=>{
			makimono.onFinished.Clear();
			gameObject.SetActive(false);
			whenClosed.OnNext(Unit.Default);
		});
	}


	void Awake () {
		var trans = gameObject.transform.Find("makimono");
		tweeners = trans.GetComponentsInChildren<UITweener>();
		for(int i = 0; i < unneccessarynames.Length; i ++){
			unneccessaries[i] = gameObject.FindDeep(unneccessarynames[i]);
		}
		oLabelGet = gameObject.FindDeep("Label_get");
		// Inactive children are included; hierarchy order decides which slot each item id lands
		// in.
		var childrens = transform.GetComponentsInChildren<Transform>(true);
		foreach(var t in childrens){
			if(t.name.StartsWith(avatarname)){
				avatars.Add(t);
				t.gameObject.SetActive(false);
			}
		}
		instance = this;
	}

	void OnDestroy(){
		disposables.Dispose();
		// Clearing the static lets the next Instance access build a new prefab.
		instance = null;
	}
}
}
