/*
 * Makes this effect follow a named joint of the character it sits under, copying that joint's
 * world position and, if enabled, its rotation every frame. Start finds the joint once: it walks
 * up to the ancestor named motionFx, steps to that ancestor's parent, and searches down from the
 * parent's child named joint.
 */
using UnityEngine;

public class nk_Island_MotionFxConstraint : MonoBehaviour {
	
	/// <summary>
	/// The enum member names must match the joint object names exactly, because childSearch
	/// compares object names against ToString().
	/// </summary>
	public enum cPart{jt_pelvis, jt_head, jt_L_hand, jt_R_hand}
	public cPart constraintPart;
	
	public bool pos = true;
	public bool rot;
	
	private Transform myTransform;
	private string parentName = "motionFx";
	
	private Transform cTransform;
	

	
	
	// Use this for initialization
	void Start () {
		
		partSearch(this.gameObject);
		
		myTransform = this.gameObject.transform;
	}
	
	// Update is called once per frame
	void Update () {
		if(pos){
			myTransform.position = cTransform.position;
		}
		
		if(rot){
			myTransform.rotation = cTransform.rotation;
		}
	}
	
	GameObject jointObj;
	void partSearch(GameObject obj){
		// If the hierarchy root is reached without a motionFx ancestor, only root is printed and
		// cTransform stays unset.
		if(obj.transform.root != obj.transform){
			GameObject pObj = obj.transform.parent.gameObject;
			
			if(parentName != pObj.name){
				partSearch(pObj);
			}else{
				GameObject dObj = pObj.transform.parent.gameObject;
				int i;
				// If no child is named joint, the loop leaves jointObj at the last child it
				// checked.
				for (i = 0; i < dObj.transform.childCount; i++) {
					jointObj = dObj.transform.GetChild(i).gameObject;
					if(jointObj.name == "joint") {
						break;
					}
				}
				childSearch(jointObj);
			}
		}else{
			print("root");
		}
	}
	
	
	void childSearch(GameObject obj){
		// The search is depth-first: each child is compared before its own children are searched.
		for (int i = 0; i < obj.transform.childCount; i++) {
			GameObject cObj = obj.transform.GetChild(i).gameObject;
			if(cObj.name == constraintPart.ToString()) {
				cTransform = cObj.transform;
				break;
			}
			childSearch(cObj);
		}
	}
}
