/*
 * Shows one tutorial tip at a time. The Transform extensions forward to the singleton, ShowTip
 * also parenting the tip under the transform. Show hides the previous tip, loads or reuses a
 * cached prefab per Tips value, fades in both balloon sprites, and five seconds later calls
 * OnShown and clears IsBusy, unless a newer Show has superseded it.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Island.Tutorial{
public static class CTipsExtention{
	public static void ShowTip(this Transform parent, CTips.Tips tip, System.Action onfinished){
		var tips = CTips.Instance.Show(tip);
		// Assigned after Show because the callback is only read five seconds later.
		CTips.Instance.OnShown = onfinished;
		tips.transform.parent = parent;
		tips.transform.ResetLocally();
	}
	public static void ShowPreviousTip(this Transform a){
		CTips.Instance.ShowPrevious();
	}
	public static void HideTip(this Transform a){
		CTips.Instance.Hide();
	}
	public static void ClearCachedTips(this Transform a){
		CTips.Instance.ClearCache();
	}
}

public class CTips : Singleton<CTips> {
	public enum Tips{EatFoodcamp, EatFoodQuest, GateInfo, KoyaUp, MovingBuilding, MovingBuildingAttention, AnimalGet, BackPackToDepot, DepotToBackPack, Emotion, FarmGet, FarmMake, Gousei, ItemGet ,Kari, Operation, SendFood, TreeCut, TreeCutKyoten, Trush, TrushClean, None = 100}

	public System.Action OnShown;
	static readonly string[] prefabTips = {
		"Tutorial_eatFood_camp",
		"Tutorial_eatFood_quest",
		"Tutorial_gateInfo",
		"Tutorial_koyaUp",
		"Tutorial_moveBuilding",
		"Tutorial_moveBuildingAttention",
		"Tutorial_animalGet",
		"Tutorial_BackPackToDepot",
		"Tutorial_DepotToBackPack",
		"Tutorial_emotion",
		"Tutorial_farm_get",
		"Tutorial_farm_make",
		"Tutorial_gousei",
		"Tutorial_itemGet",
		"Tutorial_kari",
		"Tutorial_Operation",
		"Tutorial_sendFood",
		"Tutorial_TreeCut",
		"Tutorial_TreeCut_Kyoten",
		"Tutorial_trush",
		"Tutorial_trushClean",
	};
	Dictionary<Tips, GameObject> dicCache = new Dictionary<Tips, GameObject>();
	GameObject oPrev;
	int showSerial;
	public bool IsBusy;

	public GameObject Show(Tips tip){
		IsBusy = true;
		Hide();
		GameObject ref_tip = null;
		if(dicCache.ContainsKey(tip)){
			ref_tip = dicCache[tip];
		}else{
			// The enum's order must match prefabTips; Tips.None (100) is out of range and throws.
			ref_tip = Island.Util.Instantiate("Prefabs/Tutorial/Tips/"+prefabTips[(int)tip]);
			dicCache.Add(tip, ref_tip);
		}
		ref_tip.SetActive(true);
		UISprite texballoon = null;
		UISprite transbg_tips_right = null;
		// Either fade's completion puts both sprites at full alpha.
		System.Action adjust = () =>{
			texballoon.alpha = 1f;
			transbg_tips_right.alpha = 1f;
		};
		texballoon = ref_tip.transform.Find("bg_balloon").GetComponent<UISprite>();
		transbg_tips_right = ref_tip.transform.Find("bg_tips_right").GetComponent<UISprite>();
		texballoon.PlayAlphaBackward(adjust);
		transbg_tips_right.PlayAlphaBackward(adjust);
		oPrev = ref_tip;
		// A newer Show bumps showSerial, so e.g. Shows at 0 s and 2 s fire OnShown only once, at 7
		// s.
		int serial = ++showSerial;
		Island.Util.WaitForAWhile(5f, ()=>{
			if(serial != showSerial) return;
			OnShown.Call();
			IsBusy = false;
		});
		return ref_tip;
	}

	public void Hide(){
		if(oPrev != null){
			var atlasbackground = oPrev.transform.Find("bg_balloon").GetComponent<UISprite>();
			// Only bg_balloon is reset; bg_tips_right keeps its alpha.
			atlasbackground.alpha = 0;
			oPrev.SetActive(false);
		}
	}

	public void ShowPrevious(){
		if(oPrev != null){
			var atlasbackground = oPrev.transform.Find("bg_balloon").GetComponent<UISprite>();
			atlasbackground.PlayAlphaBackward(null);
		}
	}

	public void ClearCache(){
		// Cached tip objects are forgotten, not destroyed.
		dicCache.Clear();
		oPrev = null;
	}
}
}
