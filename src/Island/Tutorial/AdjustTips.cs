using UnityEngine;

namespace Island.Tutorial{
public class AdjustTips : MonoBehaviour {
	UISprite bg_balloon;
	UISprite bg_tips_right;

	/// <summary>
	/// Leaves the black backdrop hidden, both balloon sprites transparent and the whole object
	/// inactive until a tip shows it.
	/// </summary>
	void Awake(){
		//吹き出しのサイズを合わせる
		Transform bg = transform.Find("bg_black");
		bg.gameObject.SetActive(false);
		Transform transBg_balloon = transform.Find("bg_balloon");
		// Fetches the existing sprite, so bg_balloon holds a sprite with alpha 0
		// from the start.
		bg_balloon = transBg_balloon.GetComponent<UISprite>();
		bg_balloon.alpha = 0;
		Transform transBg_tips_right = transform.Find("bg_tips_right");
		bg_tips_right = transBg_tips_right.GetComponent<UISprite>();
		bg_tips_right.alpha = 0;
		gameObject.SetActive(false);
	}

	}
}
