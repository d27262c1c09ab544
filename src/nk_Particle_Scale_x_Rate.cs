/*
 * Multiplies the emission rate once at load by the world x scale, so a rate of 10 at scale 2
 * becomes 20.
 */
using UnityEngine;

public class nk_Particle_Scale_x_Rate : MonoBehaviour {

	void Awake ()
	{
		gameObject.GetComponent<ParticleSystem>().emissionRate = gameObject.GetComponent<ParticleSystem>().emissionRate * gameObject.transform.lossyScale.x;
	}
}
