/*
 * Spawns a gateway effect prefab chosen by a numeric ID under this object. When an earlier gateway
 * exists, it turns on mesh animations on both the old and the new instance and may add a
 * transition effect. ID_temp and gw keep the previous ID and instance between calls, so each call
 * works against the one before it.
 */
using UnityEngine;

public class nk_Island_GatewayChange : MonoBehaviour {
	
	/// <summary>
	/// Stays zero until the first changeGate call, which makes that first call skip the transition
	/// block.
	/// </summary>
	private int ID_temp;
	
	private GameObject fxGateway;
	private GameObject fxGateChange;
	
	private GameObject gw;
	
	//シーン開始時の初期化
	void Awake (){
		// At scene start this only prints the active state of each direct child.
		var i = 0;
		var t = this.transform;
		//子の表示状態を出力する
		for(i=0; i<t.childCount; i++){
			print(t.GetChild(i).gameObject.activeSelf);
		}
	}

	public void changeGate(int ID){
		// Only IDs 1 to 5 map to a prefab in Resources.
		switch(ID)
		{
		case 1 :
			fxGateway = Resources.Load("FX/Fx_Gateway_start") as GameObject;
            break;

		case 2 :
			fxGateway = Resources.Load("FX/Fx_Gateway_goal") as GameObject;
			break;

		case 3 :
			fxGateway = Resources.Load("FX/Fx_Gateway_arrow_White") as GameObject;
			break;
			
		case 4 :
			fxGateway = Resources.Load("FX/Fx_Gateway_arrow") as GameObject;
			break;

		case 5 :
			fxGateway = Resources.Load("FX/Fx_Gateway_exclamation") as GameObject;
			break;
		}
		
		//--------------------
		// 選択中のゲートウェイ
		//--------------------
		fxGateway = Instantiate(fxGateway) as GameObject;
		// Removing the clone suffix gives the instance the prefab's name.
		fxGateway.name = fxGateway.name.Replace("(Clone)", string.Empty);
		fxGateway.transform.parent = this.transform;
		fxGateway.transform.localPosition = Vector3.zero;
		fxGateway.transform.localEulerAngles = Vector3.zero;
		fxGateway.transform.localScale = Vector3.one;

		
		//--------------------------------
		// ゲートウェイを切り替えるエフェクト
		//--------------------------------
		if(ID_temp != 0){
			// The last nk_MeshAnime on the previous gateway and the first on the new one are
			// enabled, so each needs at least one such component or the indexing throws.
			nk_MeshAnime[] anm = gw.GetComponents<nk_MeshAnime>();
			anm[anm.Length-1].enabled = true;
			
			nk_MeshAnime[] anm2 = fxGateway.GetComponents<nk_MeshAnime>();
			anm2[0].enabled = true;
			
			// The transition effect depends on the previous ID, not the new one. Only 3 and 5
			// spawn one, and the 3 case keeps the prefab's own scale.
			switch(ID_temp){
			//矢印2
			case 3:
				fxGateChange = Resources.Load("FX/Fx_GateChange2") as GameObject;
				fxGateChange = Instantiate(fxGateChange) as GameObject;
				fxGateChange.transform.parent = this.transform;
				fxGateChange.transform.localPosition = Vector3.zero;
				fxGateChange.transform.localEulerAngles = Vector3.zero;
				break;
			//？
			case 5:
				fxGateChange = Resources.Load("FX/Fx_GateChange") as GameObject;
				fxGateChange = Instantiate(fxGateChange) as GameObject;
				fxGateChange.transform.parent = this.transform;
				fxGateChange.transform.localPosition = Vector3.zero;
				fxGateChange.transform.localEulerAngles = Vector3.zero;
				fxGateChange.transform.localScale = Vector3.one;
				break;
			}
		}

		// This is stored last so the next call sees this gateway as the previous one. The old
		// instance is not destroyed here.
		ID_temp = ID;
		gw = fxGateway;
	}
}
