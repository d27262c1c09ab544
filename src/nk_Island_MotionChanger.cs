using UnityEngine;

/// <summary>
/// Cross-fades to the added clip once startTime seconds have passed.
/// </summary>
public class nk_Island_MotionChanger : MonoBehaviour {
	public AnimationClip clip;
	private Animation animation;

	public float startTime = 1f;
	private float thisTime = 0f;
	public float fade = 0.3f;
	
	// Use this for initialization
	void Awake () {
		animation = this.GetComponent<Animation>();
		animation.AddClip(clip, clip.name);
	}
	
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		thisTime += Time.deltaTime;
		if(thisTime > startTime){
			// Called every frame after the delay; the clip keeps playing rather than restarting.
			animation.CrossFade(clip.name, fade);
		}
	}
}
