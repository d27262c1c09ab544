/*
 * Forwards each OnGUI pass to the drawing method of the sibling Reporter component.
 */
using UnityEngine;

public class ReporterGUI : MonoBehaviour {
	private Reporter reporter;

	void Awake () {

		reporter = gameObject.GetComponent<Reporter>();
	}

	void OnGUI () {
		reporter.OnGUIDraw ();
	}
}
