/*
 * Swaps itself at wake-up for an instance of the FX/Fx_Gateway resource, giving it the same parent
 * and local transform and this object's ID as the gateway ID, then destroys itself. When selected
 * in the editor it draws a green wire box raised by half its height.
 */
using UnityEngine;

public class nk_Island_FxGateway : MonoBehaviour {
	
	public int ID;
	private GameObject fxGateway;
	private Island.Quest.Gateway gw;
	
	// Use this for initialization
	void Awake () {
		fxGateway = Resources.Load("FX/Fx_Gateway") as GameObject;
		fxGateway = Instantiate(fxGateway) as GameObject;
		fxGateway.name = fxGateway.name.Replace("(Clone)", string.Empty);
		
		fxGateway.transform.parent = transform.parent.transform;
		fxGateway.transform.localPosition = transform.localPosition;
		fxGateway.transform.localRotation = transform.localRotation;
		fxGateway.transform.localScale = transform.localScale;
		gw = fxGateway.GetComponent<Island.Quest.Gateway>();
		gw.GatewayId = ID;
		Destroy(this.gameObject);
		
	}
	
	void OnDrawGizmosSelected() {
		Gizmos.color = Color.green;
		// For yaw, w is cos(angle/2): 0° gives 1 and 180° gives 0, keeping x and z; 90° and 270°
		// give about ±0.71 and swap them.
		if(this.transform.localRotation.w > 0.9 || (this.transform.localRotation.w < 0.1 && this.transform.localRotation.w > -0.1)) {
			Gizmos.DrawWireCube(new Vector3(this.transform.localPosition.x,this.transform.localPosition.y + this.transform.localScale.y*.5f,this.transform.localPosition.z), 
												new Vector3(this.transform.lossyScale.x,this.transform.lossyScale.y,this.transform.lossyScale.z));
		} else {
			Gizmos.DrawWireCube(new Vector3(this.transform.localPosition.x,this.transform.localPosition.y + this.transform.localScale.y*.5f,this.transform.localPosition.z), 
												new Vector3(this.transform.lossyScale.z,this.transform.lossyScale.y,this.transform.lossyScale.x));
		}
	}
}
