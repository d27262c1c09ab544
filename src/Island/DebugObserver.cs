/*
 * Destroys its own game object as soon as it wakes; OnPopupHide, if reached, finds the object
 * named DebugPopup and destroys it.
 */
using UnityEngine;
using UniRx;

namespace Island
{
public class DebugObserver : MonoBehaviour
{
	private bool isTapStart = false;
	private float intervalTapTime = 0;
	private int tapCount = 0;
	private void Awake()
	{
		Destroy (gameObject);
	}
	
	// Use this for initialization
	void Start ()
	{
	}

	void OnPopupHide ()
	{
		GameObject go = GameObject.Find ("DebugPopup");
		Destroy (go);
	}
}
}
