/*
 * Animates the renderer's material color after StartTime by multiplying each channel of the
 * starting color by its own curve over AnimeTime seconds. At the end it acts by EndMode. Start
 * captures the base color once into RGB_temp. Every later value is that base times curve values,
 * and Update writes RGB to the material each frame.
 */
using UnityEngine;

public class nk_MaterialAnime : MonoBehaviour
{
    public enum sMode
    {
        StartVal,
        EndVal,
        None
    }

    public enum Mode
    {
        None,
        Kill,
        ParentKill,
        Loop
    }

    public enum MaterialColor
    {
        TintColor,
        Color
    }
    Transform myTransform;

    public sMode StartMode;//０には指定できない以前のアニメを残したい時はNone
    public Mode EndMode;
    public float StartTime;
    public float AnimeTime = 1;

    float ThisTime = 0;
    float GraphTime;
    Material material;
    public MaterialColor ColorType;

    Color RGB;
    Color RGB_temp;
    Color RGB_0;
    Color RGB_1;

    public AnimationCurve R = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 1));
    public AnimationCurve G = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 1));
    public AnimationCurve B = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 1));
    public AnimationCurve A = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 1));

    int i;
    float sMode_val = 0;
    // Use this for initialization
    void Start()
    {
        myTransform = gameObject.transform;

        // Curve position used before StartTime: 0 for StartVal, 1 for EndVal.
        if (StartMode == sMode.EndVal)
            sMode_val = 1;

            // renderer.material gives this renderer its own instance, so the animation leaves
            // other objects sharing the material unchanged.
            material = renderer.material;
            RGB = material.color;
            RGB_temp = RGB;
            if (StartMode != sMode.None)
            {
                // RGB_0 is the base color scaled by the curves at sMode_val. For example, base
                // alpha 0.8 with A(0) = 0.5 gives alpha 0.4 before StartTime.
                RGB_0 = new Vector4(R.Evaluate(sMode_val) * RGB.r, G.Evaluate(sMode_val) * RGB.g, B.Evaluate(sMode_val) * RGB.b, A.Evaluate(sMode_val) * RGB.a);
                RGB_1 = new Vector4(R.Evaluate(1) * RGB.r, G.Evaluate(1) * RGB.g, B.Evaluate(1) * RGB.b, A.Evaluate(1) * RGB.a);
                //StartMode指定なしじゃなかったら、数字（始まりの時間いらない）を当てはめる
                if (StartMode != sMode.None) RGB = RGB_0;
            }
    }

    void Update()
    {
        ThisTime += Time.deltaTime;

        //AnimationCurveの評価は、この値の前に降るものの割合（％で扱う）を値にいれないとダメ！
        GraphTime = (ThisTime - StartTime) / AnimeTime;
        if (ThisTime < AnimeTime + StartTime)
        {
            if (ThisTime >= StartTime)
            {
                // Each channel is scaled separately. For example, at GraphTime 0.5 with R(0.5) =
                // 0.2, a base red of 1 becomes 0.2.
                RGB = new Vector4(R.Evaluate(GraphTime) * RGB_temp.r, G.Evaluate(GraphTime) * RGB_temp.g, B.Evaluate(GraphTime) * RGB_temp.b, A.Evaluate(GraphTime) * RGB_temp.a);
            }
            else
            {
                //StartModeによって上書き
                if (StartMode != sMode.None) RGB = RGB_0;
            }
        }
        // Written every frame. Before StartTime with StartMode None, RGB still holds the base
        // color.
        material.color = RGB;
        if (ThisTime >= AnimeTime + StartTime)
        {
            AnimeEndMode();
        }
    }

    void AnimeEndMode()
    {
        switch (EndMode)
        {
            case Mode.None:
                RGB = new Vector4(R.Evaluate(1) * RGB_temp.r, G.Evaluate(1) * RGB_temp.g, B.Evaluate(1) * RGB_temp.b, A.Evaluate(1) * RGB_temp.a); //目的値を代入（主に素材がcolorでスクリプトから参照する用とか）

                Destroy(this);//スクリプトの削除（オブジェクトを残すかどうか）
                break;
            case Mode.Kill:
                Destroy(gameObject);
                break;
            case Mode.ParentKill:
                // Needs a parent transform. myTransform was cached in Start.
                Destroy(myTransform.parent.gameObject);
                break;
            case Mode.Loop:
                // Loop always restarts the clock, so only the first pass waits for StartTime.
                ThisTime = 0;
                StartTime = 0;//StartModeの開始時間を指定できないようにする
                break;
        }
    }
}
