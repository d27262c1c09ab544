/*
 * Flies a tutorial dream-note button from a start point to the on-screen DreamNote object with an
 * arcing tween and reports arrival through an observable. Instance creates a single button lazily
 * from a prefab. Awake reads the destination, and Moving plays the flight with a drag effect that
 * is removed on arrival.
 */
using UnityEngine;
using DG;
using DG.Tweening;
using System;
using UniRx;
using Island;
using Quest = Island.Quest;

namespace Island.Tutorial{
public class TutorialYumenoteButton : MonoBehaviour {
	
	private static TutorialYumenoteButton instance;
	public static TutorialYumenoteButton Instance
	{
		get{
			if(instance == null)
			{
				instance = Util.Instantiate<TutorialYumenoteButton>("Prefabs/Tutorial/Dreamnote/" + typeof(TutorialYumenoteButton).Name);
			}
			
			return instance;
		}
	}
	
	
	public UIButton button{
		get{
			return this.gameObject.GetComponent<UIButton>();
		}
	}
	
	#region static
	private Vector3 start;
	private Vector3 end;
	public AnimationCurve curve;
	#endregion
	
	private void Awake(){
		GameObject gob = Util.NGUIFindDeep ("StartPosition", true); 
		start = Vector3.zero;
		gob = Util.NGUIFindDeep ("DreamNote", true); 
		// The destination is a world position, while start is applied as a local position in
		// Moving.
		end = gob.transform.position;
		base.transform.Enable (true);
	}

	public IObservable<Unit> Moving()
	{
		base.gameObject.SetActive (true);
		base.transform.localPosition = start;

		TutorialFx.instance.AddItemDragFxOn(base.gameObject);
		var subject = new Subject<Unit> ();
		float dura = 1f;
		float elapsed = 0f;
		base.transform.DOMove (end, dura, false).SetAutoKill (true).SetEase (Ease.InBack).OnUpdate (() => {	
			elapsed += Time.deltaTime;
			// Runs after the tween sets the position each update, so the rise is the curve value ×
			// 0.5 above the straight InBack path, not a running total.
			base.transform.position += Vector3.up * this.curve.Evaluate (elapsed / dura) * 0.5f;
		}).OnComplete (() => {
			SoundManager.Instance.PlaySE ("Sounds/Common/SE/23");
			TutorialFx.instance.RemoveItemDragFx ();
			subject.OnNext (Unit.Default);
			subject.OnCompleted ();
		});
		return subject.AsObservable ();
	}
}
}
