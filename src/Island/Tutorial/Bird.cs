/*
 * Keeps exactly one child of objs active, one per Anime value, indexed by the enum's number; Awake
 * maps names such as "Bird_superhappy" to 6, lowering only the suffix.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Island.Tutorial{
public class Bird : MonoBehaviour {
	public enum Anime{Normal, Confused, Exhausted, Happy, Pointing, Shocked, SuperHappy, SameAsBefore = 99}
	private GameObject oPrev;
	public Dictionary<string, int> dicAnim = new Dictionary<string, int>();
	public GameObject[] objs;

	void Awake(){
		oPrev = objs[0];
		foreach(var i in System.Enum.GetValues(typeof(Anime))){
			var s = string.Format("_{0}",(Anime)(int)i);
			dicAnim.Add("Bird"+s.ToLower(), (int)i);
		}
	}

	// Use this for initialization
	void Start () {
	
	}
	
	public void Play(string name){
		Play((Anime)dicAnim[name]);
	}

	public void Play(Anime animetype){
		// objs[0] is taken as active at start; SameAsBefore (99) or the active pose leaves
		// everything as is.
		if(animetype == Anime.SameAsBefore || oPrev == objs[(int)animetype])return; 
		oPrev.SetActive(false);
		objs[(int)animetype].SetActive(true);
		oPrev = objs[(int)animetype];
	}
	void OnGUI(){
	}
}
}
