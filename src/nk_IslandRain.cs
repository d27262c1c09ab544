using UnityEngine;

/// <summary>
/// Rain of the sky prefab: rainDrops (set by the sky and the clear movies) is the emission rate of
/// the particle system on the same object, if any; wind (the sky's cloud speed) is kept.
/// </summary>
public class nk_IslandRain : MonoBehaviour {
	public int rainDrops;
	public float wind;

	void Update () {
		ParticleSystem ps = GetComponent<ParticleSystem>();
		if (ps != null) ps.emissionRate = rainDrops;
	}
}
