/*
 * Destroys DestroyGameObj once the elapsed time exceeds the system's duration plus its start delay
 * plus AddLifeTime. If a particle system was found, no particles may be alive either. The system
 * comes from ParticleObj when assigned, otherwise from this object. With no system, DestroyTime is
 * 0 and only AddLifeTime counts.
 */
using UnityEngine;

public class nk_ParticleParentKiller : MonoBehaviour
{
    public float AddLifeTime;
    public GameObject DestroyGameObj;
    public GameObject ParticleObj;

    private float timetemp;
    private float DestroyTime;

    private ParticleSystem ps;

    void Start()
    {
        timetemp = Time.time;
        if (ParticleObj)
        {
            ps = ParticleObj.GetComponent<ParticleSystem>();
        }
        else
        {
            ps = gameObject.GetComponent<ParticleSystem>();
        }

        if (ps != null)
        {
            DestroyTime = ps.duration + ps.startDelay;
        }
        else
        {
            DestroyTime = 0;
        }
    }

    void Update()
    {
        if (ps != null)
        {
            if (ParticleObj && !ParticleObj.activeInHierarchy)
            {
                // While ParticleObj is inactive the timer keeps restarting, so the countdown
                // begins when it becomes active.
                timetemp = Time.time;
            }

            if (Time.time > timetemp + AddLifeTime + DestroyTime && ps.particleCount == 0)
            {
                Destroy(DestroyGameObj);
            }
        }
        else
        {
            if (Time.time > timetemp + AddLifeTime + DestroyTime)
            {
                Destroy(DestroyGameObj);
            }
        }
    }
}
