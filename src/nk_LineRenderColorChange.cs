/*
 * Scales a LineRenderer's start and end colors by curve A over AnimeTime seconds after a StartTime
 * delay. At the end it acts by EndMode: it either holds the final value and removes this script,
 * destroys the object or its parent, or restarts. While animation is false, the line is hidden and
 * its clock stops.
 */
using UnityEngine;

public class nk_LineRenderColorChange : MonoBehaviour {
    public enum Mode
    {
        None,
        Kill,
        ParentKill,
        Loop
    }
    public enum sMode
    {
        StartVal,
        EndVal,
        None
    }
    UnityEngine.LineRenderer lineRenderer;
    //以下三つはスクリプトからの動的変更用
    public bool animation = true;
    public Color startColor;
    public Color endColor;
    //継続再生用
    public sMode StartMode;//０には指定できない以前のアニメを残したい時はNone
    public Mode EndMode;
    public AnimationCurve A = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 1));
    public float StartTime = 0;
    public float AnimeTime = 1;
    public bool STLoop = false;
    float ThisTime = 0;
    float GraphTime;
    float deltaTime;
    //テンポラリ
    float timetemp;
    /// <summary>
    /// Curve position used before StartTime: 0 for StartVal, 1 for EndVal.
    /// </summary>
    float sMode_val = 0;
    void Awake(){
        lineRenderer = GetComponent<LineRenderer>();
    }
	// Use this for initialization
	void Start () {
        if (StartMode == sMode.EndVal) sMode_val = 1;
        timetemp = Time.time;
	}

    // Update is called once per frame
    void Update()
    {
        deltaTime = Time.deltaTime;
        if (animation == true)
        {
            lineRenderer.enabled = true;
            ThisTime += deltaTime;
        // Normalized progress. For example, StartTime 0.5 and AnimeTime 2 at ThisTime 1.5 give
        // GraphTime 0.5.
        GraphTime = (ThisTime - StartTime) / AnimeTime;
        if (ThisTime < AnimeTime + StartTime)
        {
            // Before StartTime, the colors use the curve at sMode_val. With StartMode None, the
            // line keeps whatever colors it already had.
            if (ThisTime >= StartTime)
            {
                lineRenderer.SetColors(startColor * A.Evaluate(GraphTime), endColor * A.Evaluate(GraphTime));;
            }
            else
            {
                //StartModeによって上書き
                if (StartMode != sMode.None) lineRenderer.SetColors(startColor * A.Evaluate(sMode_val), endColor * A.Evaluate(sMode_val));
            }
        }
        // Checked after the color step, so the frame that crosses the end gets no timed color
        // update before the end mode runs.
        if (ThisTime >= AnimeTime + StartTime)
        {
            AnimeEndMode();
        }
        }
        else
        {
            lineRenderer.enabled = false;
        }
    }

    void AnimeEndMode()
    {
        switch (EndMode)
        {
            case Mode.None:
                lineRenderer.SetColors(startColor * A.Evaluate(1f), endColor * A.Evaluate(1f));
                //目的値を代入（主に素材がcolorでスクリプトから参照する用とか）

                //スクリプトの削除（オブジェクトを残すかどうか）
                Destroy(this);
                break;
            case Mode.Kill:
                Destroy(gameObject);
                break;
            case Mode.ParentKill:
                Destroy(transform.parent.gameObject);
                break;
            case Mode.Loop:
                // Restarts the clock. With STLoop false the delay is cleared, so later passes
                // start at once.
                ThisTime = 0;
                if (STLoop == false)
                {
                    //StartModeの開始時間を指定できないようにする
                    StartTime = 0;
                }
                break;
        }
    }
}
