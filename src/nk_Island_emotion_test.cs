/*
 * Plays a numbered emotion on demand. Setting go starts a coroutine that clears old effects under
 * the motionFx child. It finds the first animation clip and the first prefab under Resources
 * Fx/Motion whose names begin with number. It then cross-fades to that clip, spawns the effect
 * there, and returns to Stand after the clip's length.
 */
using UnityEngine;
using System.Collections;

public class nk_Island_emotion_test : MonoBehaviour {
	public string number;
	public bool go;
	
	private Animation animation;
	private int clipCount;
	
	private string[] animationList;
	private string animationClipName;
	
	
	private Object[] pref_array;
	
	private GameObject motionFx;
	private GameObject fx;
	
	void Awake (){
		pref_array = Resources.LoadAll ("Fx/Motion", typeof(GameObject));
	}
	
	// Use this for initialization
	void Start () {
		animation = GetComponent<Animation>();
		clipCount = animation.GetClipCount();
		
		animationList = GetAnimationList();
		motionFx = transform.Find("motionFx").gameObject;
	}
	
	// Update is called once per frame
	void Update () {
	// go is a one-shot trigger, reset before the coroutine starts so each set runs it once.
	if(go){
		go = false;
		StartCoroutine(emotionStart());
	}
	}
	
	IEnumerator emotionStart(){
		// 「0001」と「0002」を区別するため、4文字に合わせて処理
		if(number.Length == 4){
			
			//FXの削除
			for (int i = 0; i < motionFx.transform.GetChildCount (); ++i) {
				GameObject child = motionFx.transform.GetChild (i).gameObject;
				// Destroy takes effect at the end of the frame, so the child count does not shrink
				// while this loop runs.
				Destroy(child);
			}
			
		// animationの検索処理
		for (int i = 0; i < clipCount; ++i) {
			// IndexOf equal to 0 is a prefix match. With number 0001, a clip named 0001_smile
			// matches.
			if (animationList[i].IndexOf(number) == 0) {
				animationClipName = animationList[i];
				break;
			}
		}
		
		// Fxの検索処理
		for (int i = 0; i < pref_array.Length; ++i) {
			if (pref_array[i].name.IndexOf (number) == 0) {
				fx = pref_array[i] as GameObject;
				break;
			}
		}
		
		// 条件に合致したらモーション再生
		if(animationClipName != null){
			
			animation.CrossFade(animationClipName, 0.3f);
			
			if(fx != null){
				fx = Instantiate(fx, motionFx.transform.position, motionFx.transform.rotation) as GameObject;
				fx.transform.parent = motionFx.transform;
			}
			print(animation[animationClipName].length);
			// Waits the clip's length, then plays Stand at once.
			yield return new WaitForSeconds(animation[animationClipName].length);
			animation.PlayQueued("Stand", QueueMode.PlayNow);
			
			// Both are cleared so a later run with no match does not reuse this run's clip or
			// effect.
			animationClipName = null;
			fx = null;
		}
		}
	}
	
	private string[] GetAnimationList(){
        int i = 0;
        // Sized by clipCount from Start. The foreach below fills it in the order the Animation
        // component enumerates its states.
        string[] s = new string[clipCount];

        foreach (AnimationState state in gameObject.animation) {
            s[i] = state.name;
			i++;
        }
		return s;
    }





}
