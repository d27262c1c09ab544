/*
 * Sets this object's material rotation as sine and cosine values, once in Start. It shares that
 * one material instance with every descendant mesh. When water is assigned, it also passes the
 * mask rotation and mask texture to the water's material. OnDestroy destroys the instance that
 * renderer.material created.
 */
using UnityEngine;

public class nk_Island_TriPlanarToon : MonoBehaviour {
	public float rotation;
	public GameObject water;

	private Material material;
	private float pi;
	private GameObject waterObj;
	private Texture2D waterMask;
	private nk_Island_water nk_Island_water;

	void Awake () {
	}

	void Start () {
		pi = 0.017453292f;
		material = renderer.material;

		//戦闘中
		rotation = rotation - transform.eulerAngles.y;
		// Converts degrees to radians. For example, an inspector rotation of 90 on an object
		// turned 30 degrees gives 60 degrees, about 1.047 radians.
		rotation = rotation * pi;
		material.SetFloat("_Sin", Mathf.Sin(rotation));
		material.SetFloat("_Cos", Mathf.Cos(rotation));

		//キャラの傾き
		pi = transform.eulerAngles.y * pi * -1;
		// pi is reused to hold the object's negated Y angle in radians, so the mask turns against
		// the object's own rotation. The water below reads this same value.
		material.SetFloat("_SinMask", Mathf.Sin(pi));
		material.SetFloat("_CosMask", Mathf.Cos(pi));

		SetMaterial(gameObject);

		if (water != null) {
			this.nk_Island_water = water.GetComponent<nk_Island_water>();
			// Must run before obj's material is read, because it may replace that material.
			this.nk_Island_water.changeWaterMaterial();
			waterObj = this.nk_Island_water.obj;
			waterObj.renderer.material.SetFloat("_SinMask", Mathf.Sin(pi));
			waterObj.renderer.material.SetFloat("_CosMask", Mathf.Cos(pi));
			waterMask = water.GetComponent<nk_Island_water>().mask;
			if (waterMask != null) {
				waterObj.renderer.material.SetTexture("_BumpMask", waterMask);
			}
		}
	}

	private void SetMaterial(GameObject target) {
		// The root is skipped because it already holds material. Children without a MeshRenderer
		// are skipped but still searched for descendants.
		if (target != gameObject && target.GetComponent<MeshRenderer>()) {
			target.renderer.material = material;
		}
		for (int index = 0; index < target.transform.childCount; index++) {
			GameObject child = target.transform.GetChild(index).gameObject;
			SetMaterial(child);
		}
	}

	void OnDestroy () {
		Destroy(material);
		material = null;
	}
}
