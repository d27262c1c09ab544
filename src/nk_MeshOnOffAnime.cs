/*
 * Shows or hides whichever of MeshRenderer and SkinnedMeshRenderer exist. They are shown only
 * while the OnOff curve gives exactly 1 and hidden for any other value. While the window lasts,
 * measured from the Time.time recorded in Start, Update samples the curve at normalized time.
 * After that, AnimeEndMode applies the value at curve time 1 and removes the component, destroys
 * objects, or restarts.
 */
using UnityEngine;

public class nk_MeshOnOffAnime : MonoBehaviour
{
    public float AnimeTime = 1f;
    public AnimationCurve OnOff = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 1));

    public enum Mode
    {
        None,
        Kill,
        ParentKill,
        Loop
    }
    public Mode EndMode;

    public float StartTime;

    private Transform myTransform;
    private float timetemp;
    private float ThisTime;
    private float GraphTime;
    private MeshRenderer meshRenderer;
    private SkinnedMeshRenderer skinMeshRenderer;
    private Color[] RGB;
    private int i;
    private bool skinMeshFlag;

    void Start()
    {
        myTransform = gameObject.transform;
        timetemp = Time.time;

        meshRenderer = gameObject.GetComponent<MeshRenderer>();
        skinMeshRenderer = gameObject.GetComponent<SkinnedMeshRenderer>();

        // Applies the visibility at curve time 0 right away, so the first frame already matches
        // the curve.
        if (OnOff.Evaluate(0) != 1)
        {
            if(meshRenderer) meshRenderer.enabled = false;
            if (skinMeshRenderer) skinMeshRenderer.enabled = false;
        }
        else
        {
            if (meshRenderer) meshRenderer.enabled = true;
            if (skinMeshRenderer) skinMeshRenderer.enabled = true;
        }
    }

    void Update()
    {

        ThisTime += Time.deltaTime;
        // For example, StartTime 1, AnimeTime 2 and ThisTime 2 give 0.5. The window tests below
        // compare Time.time against timetemp instead.
        GraphTime = (ThisTime - StartTime) / AnimeTime;

        if (Time.time < timetemp + AnimeTime + StartTime)
        {
            if (OnOff.Evaluate(GraphTime) != 1)
            {
                if (meshRenderer) meshRenderer.enabled = false;
                if (skinMeshRenderer) skinMeshRenderer.enabled = false;
            }
            else
            {
                if (meshRenderer) meshRenderer.enabled = true;
                if (skinMeshRenderer) skinMeshRenderer.enabled = true;
            }
        }

        if (Time.time >= timetemp + AnimeTime + StartTime) AnimeEndMode();
    }

    void AnimeEndMode()
    {
        switch (EndMode)
        {
            case Mode.None:
                if (OnOff.Evaluate(1) != 1)
                {
                    if (meshRenderer) meshRenderer.enabled = false;
                    if (skinMeshRenderer) skinMeshRenderer.enabled = false;
                }
                else
                {
                    if (meshRenderer) meshRenderer.enabled = true;
                    if (skinMeshRenderer) skinMeshRenderer.enabled = true;
                }
                
                Destroy(this);

                break;

            case Mode.Kill:

                Destroy(gameObject);

                break;

            case Mode.ParentKill:

                Destroy(myTransform.parent.gameObject);

                break;

            case Mode.Loop:

                // Both clocks restart and StartTime is cleared, so the delay applies only to the
                // first cycle.
                ThisTime = 0;
                timetemp = Time.time;
                StartTime = 0;

                break;
        }
    }
}
