/*
 * Starts and stops a facility's animations as a group. For each of the 16 target objects it drives
 * whichever of an nk_MeshAnime flag, an nk_ObjToggle and a particle emission rate the object has.
 */
using UnityEngine;

public class nk_Island_FacilitiesAnime : MonoBehaviour {

	public bool							on;
	public GameObject[]					targetObj				= new GameObject[16];//アニメーションの対象となるオブジェクト
	private nk_MeshAnime[]				nk_MeshAnime			= new nk_MeshAnime[16];
	private nk_ObjToggle[]				nk_ObjToggle			= new nk_ObjToggle[16];
	//パーティクル用のルーチン
	private ParticleSystem[]			ps						= new ParticleSystem[16];
	float[]								emission				= new float[16];




	void Awake () {
		// All 16 entries must be assigned, because GetComponent is called on each one; the
		// emission rate read here is what AnimeStart restores after AnimeStop sets it to zero.
		for (int i = 0; i< targetObj.Length; i++) {
				nk_MeshAnime [i] = targetObj [i].GetComponent<nk_MeshAnime> ();
				nk_ObjToggle [i] = targetObj [i].GetComponent<nk_ObjToggle> ();
				ps [i] = targetObj [i].GetComponent<ParticleSystem> ();
			if (ps[i] != null) {
				emission [i] = ps [i].emissionRate;
			}
		}
	}
	
	public void AnimeStart () {
		for (int i = 0; i< targetObj.Length; i++) {
			if (nk_MeshAnime[i] != null) {
				nk_MeshAnime [i].animation = true;
			}

			if (nk_ObjToggle[i] != null) {
				nk_ObjToggle [i].Toggle_On ();
			}

			if (ps[i] != null) {
				ps [i].emissionRate = emission[i];
			}

		}
	}

	public void AnimeStop () {
		for (int i = 0; i< targetObj.Length; i++) {
			if (nk_MeshAnime[i] != null) {
				nk_MeshAnime [i].animation = false;
			}
			
			if (nk_ObjToggle[i] != null) {
				nk_ObjToggle [i].Toggle_Off ();
			}

			if (ps[i] != null) {
				ps [i].emissionRate = 0;
			}
		}
	}
}
