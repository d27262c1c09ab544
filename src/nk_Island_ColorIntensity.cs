/*
 * Darkens this object and all its descendants once at start, collecting the hierarchy recursively,
 * then halving each one's light, vertex or particle start colors.
 */
using UnityEngine;
using System.Collections.Generic;

public class nk_Island_ColorIntensity : MonoBehaviour {
	
	private Mesh mesh;
	private Color materialRGB;
	/// <summary>
	/// Halves RGB and keeps alpha: (0.8, 0.6, 0.4, 1) becomes (0.4, 0.3, 0.2, 1).
	/// </summary>
	private Color intensity = new Color(0.5f,0.5f,0.5f,1);
	private List<GameObject> objects = new List<GameObject>();
	
	void Awake() {
		
	}
	// Use this for initialization
	void Start () {
		GetChild(this.gameObject);
		GameObject[] temp = objects.ToArray();
		for (int i = 0; i < temp.Length; i++) {
			// Only the first matching component per object is changed: Light, then MeshFilter,
			// then ParticleSystem.
			if(temp[i].GetComponent<Light>()) {	//extract Light component
				temp[i].light.color *= intensity;
			} else if(temp[i].GetComponent<MeshFilter>()) {	//extract Mesh component
				mesh = temp[i].GetComponent<MeshFilter>().mesh;
				mesh.MarkDynamic();
				Color[] newColors = mesh.colors;
				for (int k=0;k<mesh.colors.Length;k++) {
					newColors[k] *= intensity;
				}
				mesh.colors = newColors;
			} else if(temp[i].GetComponent<ParticleSystem>()) {	//extract ParticleSystem component
				temp[i].GetComponent<ParticleSystem>().startColor *= intensity;
			}
		}
	}
	
	/// <summary>
	/// Adds the object before recursing, so the root comes first.
	/// </summary>
	void GetChild(GameObject gameObject) {
		this.objects.Add(gameObject);
		for (int j = 0; j < gameObject.transform.childCount; ++j) {
			var child = gameObject.transform.GetChild(j).gameObject;
			GetChild(child);
		}
	}
}
