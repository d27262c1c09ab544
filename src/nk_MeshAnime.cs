/*
 * Animates local position, rotation, scale and vertex colour, each as a base vector multiplied per
 * axis by an AnimationCurve sampled at normalized time. Start records the base values, precomputes
 * a start pose at curve time sMode_val and an end pose at curve time 1, and may apply the start
 * pose at once. Update advances a private clock, turns it into curve time and writes the sampled
 * values, holding the start pose during the StartTime delay. Once the clock passes StartTime plus
 * AnimeTime, AnimeEndMode settles on the end pose, destroys objects or restarts the clock.
 */
using UnityEngine;

public class nk_MeshAnime : MonoBehaviour
{
    public bool animation = true;
    public bool reset; //アニメ終了で最初に戻す？

    public enum sMode
    {
        StartVal,
        EndVal,
        None
    }
    /// <summary>
    /// Picks the curve time for the precomputed start pose. The default is 0 and EndVal makes it 1.
    /// None leaves it at 0, and it also stops Start and the delay phase from writing that pose.
    /// </summary>
    public sMode StartMode; //初めの数値を決める

    public enum Mode
    {
        None,
        Kill,
        ParentKill,
        Loop
    }
    public Mode EndMode;    //アニメ終了後どうするか

    public enum MaterialColor
    {
        VertexColor,
        TintColor,
        Color,
    }
    public MaterialColor ColorType;

    public float AnimeTime = 1f;    //アニメーションの時間
    public float StartTime;         //アニメーションスタート時間
    public bool STLoop;             //TrueだったらStartTimeはループ時動かさない

    /// <summary>
    /// Every curve defaults to a flat 1, so an enabled channel whose curves are left untouched
    /// keeps its base value.
    /// </summary>
    public AnimationCurve PosX = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 1));
    public AnimationCurve PosY = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 1));
    public AnimationCurve PosZ = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 1));
    public bool pos;
    /// <summary>
    /// When set, pos_Val replaces the current local position as the base vector that the curves
    /// scale. The rot and scale channels use the same pair.
    /// </summary>
    public bool pos_ValInput;
    public Vector3 pos_Val;

    public AnimationCurve RotX = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 1));
    public AnimationCurve RotY = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 1));
    public AnimationCurve RotZ = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 1));
    public bool rot;
    public bool rot_ValInput;
    public Vector3 rot_Val;

    public AnimationCurve ScaleX = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 1));
    public AnimationCurve ScaleY = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 1));
    public AnimationCurve ScaleZ = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 1));
    public bool scale;
    public bool scale_ValInput;
    public Vector3 scale_Val;

    public AnimationCurve R = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 1));
    public AnimationCurve G = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 1));
    public AnimationCurve B = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 1));
    public AnimationCurve A = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 1));
    public bool color;

    private Transform myTransform;
    private float ThisTime;
    private float GraphTime;
    private float deltaTime;
    private Vector3 Position, Position_0, Position_1;
    private Vector3 Rotate, Rotate_0, Rotate_1;
    private Vector3 Scale, Scale_0, Scale_1;
    private MeshFilter MeshFilter_test;
    private Mesh mesh;
    private Mesh old_mesh;
    private Color[] RGB;
    private int i;
    private float sMode_val;

    void Start()
    {
        myTransform = gameObject.transform;

        if (StartMode == sMode.EndVal) sMode_val = 1;

        if (pos)
        {
            if (pos_ValInput) Position = pos_Val;
            else Position = myTransform.localPosition;
            // Base multiplied by the curves at sMode_val. With StartMode None this is the
            // curve-time-0 pose, which the reset branch still uses.
            Position_0 = new Vector3(PosX.Evaluate(sMode_val) * Position.x, PosY.Evaluate(sMode_val) * Position.y, PosZ.Evaluate(sMode_val) * Position.z);
            Position_1 = new Vector3(PosX.Evaluate(1) * Position.x, PosY.Evaluate(1) * Position.y, PosZ.Evaluate(1) * Position.z);
            if (StartMode != sMode.None) myTransform.localPosition = Position_0;
        }
        if (rot)
        {
            if (rot_ValInput) Rotate = rot_Val;
            else Rotate = new Vector3(myTransform.localEulerAngles.x, myTransform.localEulerAngles.y, myTransform.localEulerAngles.z);
            Rotate_0 = new Vector3(RotX.Evaluate(sMode_val) * Rotate.x, RotY.Evaluate(sMode_val) * Rotate.y, RotZ.Evaluate(sMode_val) * Rotate.z);
            Rotate_1 = new Vector3(RotX.Evaluate(1) * Rotate.x, RotY.Evaluate(1) * Rotate.y, RotZ.Evaluate(1) * Rotate.z);
            if (StartMode != sMode.None) myTransform.localRotation = Quaternion.Euler(Rotate_0.x, Rotate_0.y, Rotate_0.z);
        }
        if (scale)
        {
            if (scale_ValInput) Scale = scale_Val;
            else Scale = myTransform.localScale;
            Scale_0 = new Vector3(ScaleX.Evaluate(sMode_val) * Scale.x, ScaleY.Evaluate(sMode_val) * Scale.y, ScaleZ.Evaluate(sMode_val) * Scale.z);
            Scale_1 = new Vector3(ScaleX.Evaluate(1) * Scale.x, ScaleY.Evaluate(1) * Scale.y, ScaleZ.Evaluate(1) * Scale.z);
            if (StartMode != sMode.None) myTransform.localScale = Scale_0;
        }
        if (color)
        {
            MeshFilter_test = gameObject.GetComponent<MeshFilter>();

            if (MeshFilter_test != null )
            {
                // MeshFilter.mesh gives this renderer its own mesh instance, so colour writes do
                // not touch the shared asset.
                mesh = MeshFilter_test.mesh;
            }
            else
            {
                old_mesh = gameObject.GetComponent<SkinnedMeshRenderer>().sharedMesh;

                // With no MeshFilter, the SkinnedMeshRenderer's shared mesh is cloned and assigned
                // back, so colour writes stay on this object.
                mesh = (Mesh)Instantiate(old_mesh);
                GetComponent<SkinnedMeshRenderer>().sharedMesh = mesh;
            }

            mesh.MarkDynamic();
            RGB = new Color[mesh.vertices.Length];

            if (StartMode != sMode.None)
            {
                // All vertices get the same colour. The whole array is reassigned because
                // mesh.colors hands out a copy.
                for (i = 0; i < mesh.colors.Length; i++) RGB[i] = new Color(R.Evaluate(sMode_val), G.Evaluate(sMode_val), B.Evaluate(sMode_val), A.Evaluate(sMode_val)); mesh.colors = RGB;
            }
        }
    }

    void Update()
    {
        deltaTime = Time.deltaTime;

        if (animation)
        {
            ThisTime += deltaTime;
            // For example, StartTime 0.5, AnimeTime 2 and ThisTime 1.5 give (1.5 - 0.5) / 2 = 0.5.
            // The value is negative during the delay.
            GraphTime = (ThisTime - StartTime) / AnimeTime;

            if (ThisTime < AnimeTime + StartTime)
            {
                if (ThisTime >= StartTime)
                {
                    if (pos) myTransform.localPosition = new Vector3(PosX.Evaluate(GraphTime) * Position.x, PosY.Evaluate(GraphTime) * Position.y, PosZ.Evaluate(GraphTime) * Position.z);
                    if (rot) myTransform.localRotation = Quaternion.Euler(RotX.Evaluate(GraphTime) * Rotate.x, RotY.Evaluate(GraphTime) * Rotate.y, RotZ.Evaluate(GraphTime) * Rotate.z);
                    if (scale) myTransform.localScale = new Vector3(ScaleX.Evaluate(GraphTime) * Scale.x, ScaleY.Evaluate(GraphTime) * Scale.y, ScaleZ.Evaluate(GraphTime) * Scale.z);
                    if (color) { for (i = 0; i < mesh.colors.Length; i++) RGB[i] = new Color(R.Evaluate(GraphTime), G.Evaluate(GraphTime), B.Evaluate(GraphTime), A.Evaluate(GraphTime)); mesh.colors = RGB; }
                }
                else if (StartMode != sMode.None)
                {
                    // During the StartTime delay the precomputed start pose is held. With
                    // StartMode None the object is left as it is.
                    if (pos) myTransform.localPosition = Position_0;
                    if (rot) myTransform.localRotation = Quaternion.Euler(Rotate_0.x, Rotate_0.y, Rotate_0.z);
                    if (scale) myTransform.localScale = Scale_0;
                    if (color) { for (i = 0; i < mesh.colors.Length; i++) RGB[i] = new Color(R.Evaluate(sMode_val), G.Evaluate(sMode_val), B.Evaluate(sMode_val), A.Evaluate(sMode_val)); mesh.colors = RGB; }
                }
            }

            if (ThisTime >= AnimeTime + StartTime) AnimeEndMode();
        }
        else if (reset)
        {
            // While animation is off, the start pose is reapplied every frame and the clock is
            // zeroed, so turning animation back on replays from the beginning. Colours here use
            // curve time 0, not sMode_val.
            if (pos) myTransform.localPosition = Position_0;
            if (rot) myTransform.localRotation = Quaternion.Euler(Rotate_0.x, Rotate_0.y, Rotate_0.z);
            if (scale) myTransform.localScale = Scale_0;
            if (color) { for (i = 0; i < mesh.colors.Length; i++) RGB[i] = new Color(R.Evaluate(0), G.Evaluate(0), B.Evaluate(0), A.Evaluate(0)); mesh.colors = RGB; }

            ThisTime = 0;
        }
    }

    void AnimeEndMode()
    {
        switch (EndMode)
        {
            case Mode.None:
                // Applies the end pose precomputed in Start, after which the component removes
                // itself and leaves the object at its final values.
                if (pos) myTransform.localPosition = Position_1;
                if (rot) myTransform.localRotation = Quaternion.Euler(Rotate_1.x, Rotate_1.y, Rotate_1.z);
                if (scale) myTransform.localScale = Scale_1;
                if (color) { for (i = 0; i < mesh.colors.Length; i++) RGB[i] = new Color(R.Evaluate(1), G.Evaluate(1), B.Evaluate(1), A.Evaluate(1)); mesh.colors = RGB; }

                Destroy(this);

                break;

            case Mode.Kill:

                Destroy(gameObject);

                break;

            case Mode.ParentKill:

                Destroy(myTransform.parent.gameObject);

                break;

            case Mode.Loop:

                // Restarts the clock. With STLoop the StartTime delay repeats every cycle. Without
                // it the delay is cleared, so later cycles start immediately.
                ThisTime = 0;
                if (!STLoop) StartTime = 0;

                break;
        }
    }
}
