/*
 * Turns the object randomly about the Y axis. Each time Time.time modulo 5 wraps, the generator is
 * seeded with the whole seconds and a random draw may choose a new heading. The rotation then
 * slerps toward that heading along weightCurve, over a duration stretched by the angle.
 */
using UnityEngine;

public class nk_RandomRotAnime : MonoBehaviour {
	
	float tempTime=0.0f;
	float tempTime_old=0.0f;
	float deltaTempTime=0.0f;
	float graphTime=0.0f;
	float rot=0.0f;
	float rotDiff=0.0f;
	bool flag;
	public AnimationCurve weightCurve= new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 1));
	Quaternion from,to;
	float weight=1.0f;
	float weightVal=0;
	Transform myTransform;
	// Use this for initialization
	void Start () {
		myTransform=transform;
		from=myTransform.rotation;
		to=from;

	}
	
	// Update is called once per frame
	void Update () {
		tempTime=Time.time%5;
		// tempTime drops below its previous value only when the 5-second cycle wraps.
		if(tempTime<tempTime_old) {  
			
			Random.seed=(int)Time.time;
			if((Random.value*1000%5)>4) {
				rot=Random.value*360;
				from=myTransform.rotation;
				to=Quaternion.Euler(0,rot,0);
				rotDiff=myTransform.localEulerAngles.y-rot;
				rotDiff=rotDiff%360;
				rotDiff=Mathf.Abs(rotDiff);
				// Folds the gap to the shorter way round, so 300 becomes 60.
				if(rotDiff>180) {
					rotDiff=360-rotDiff;
				}
				// A 120-degree gap gives weight 4, so the curve's 0..1 range spans 4 seconds; a
				// 0-degree gap spans 1 second.
				weight=rotDiff*0.025f+1;
				weightVal=0;
				
				deltaTempTime=0;
			}		
		}
		deltaTempTime+=Time.deltaTime;
		graphTime=deltaTempTime/weight;
		weightVal=weightCurve.Evaluate(graphTime);
		myTransform.rotation=Quaternion.Slerp(from,to,weightVal);
		tempTime_old=tempTime;
	}

}
