/*
 * Sets up an event camera in Awake: it finds a fixed camera chain under the sky-and-light object,
 * zeroes the world position and rotation of its upper levels, pushes the inspector's time, cloud
 * and rain values into nk_Island_SkyTime, places the landmark, then adds an Animation to the
 * camera and plays the clip. Stop and Play reuse that Animation, so they need Awake to have run.
 */
using UnityEngine;


public class nk_Island_EventCamAnime : MonoBehaviour {
	
	public GameObject mapRoot;				//The prefab root of the map
	public GameObject SkyAndLight;			//Sky and light prefab
	public AnimationClip animationClip;
	
	public int rainDrops;
	public float time= 10;					//Time
	public float cloudy = 0.3f;				//Cloudy density
	public float cloudSpeed = 0.3f;			//Cloud flow rate
	
	public Vector3 LandMarkPos;
	
	private GameObject cr;
	private GameObject go;
	private GameObject cam;
	private GameObject landMark;
	
	private nk_Island_SkyTime nk_Island_SkyTime;
	private Animation animation;
	private string animationClipName;
	
	void Awake () {
		// Each Find needs its exact child name; a missing one makes .gameObject throw.
		cr = SkyAndLight.transform.Find("Camera_root").gameObject;
		go = cr.transform.Find("GameObject").gameObject;
		cam = go.transform.Find("Camera").gameObject;
		//Reset
		SkyAndLight.transform.position = Vector3.zero;
		SkyAndLight.transform.eulerAngles = Vector3.zero;
		cr.transform.position = Vector3.zero;
		cr.transform.eulerAngles = Vector3.zero;
		go.transform.position = Vector3.zero;
		go.transform.eulerAngles = Vector3.zero;
		//SkyAndLight
		this.nk_Island_SkyTime = SkyAndLight.transform.Find("Sky and Light").
										GetComponent<nk_Island_SkyTime>();
		this.nk_Island_SkyTime.time =  time;
		this.nk_Island_SkyTime.cloudy = cloudy;
		this.nk_Island_SkyTime.cloudSpeed = cloudSpeed;
		this.nk_Island_SkyTime.rainDrops = rainDrops;
		landMark = SkyAndLight.transform.Find("Sky and Light/LandMark").gameObject;
		landMark.transform.position = LandMarkPos;
		
		//Setting the camera animation
		animation = cam.AddComponent<Animation>();
		// Registered under the clip's name so that Play can look it up.
		animation.AddClip(animationClip, animationClip.name);
		animation.Play(animationClip.name);
	}
	
	public void Stop() {
		this.animation.Stop ();
	}
	
	public void Play() {
		this.animation.Play (  animationClip.name );
	}

}
