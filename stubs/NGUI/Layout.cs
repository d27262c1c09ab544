// Stand-in for NGUI 3's layout side: UIGrid (children in cells), UIScrollView, UIDragScrollView, UICenterOnChild.
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : MonoBehaviour
{
    public delegate void OnReposition();
    public enum Arrangement { Horizontal }

    public Arrangement arrangement = Arrangement.Horizontal;
    public int maxPerLine;
    public float cellWidth = 200f;
    public float cellHeight = 200f;
    public bool animateSmoothly;
    public bool sorted;
    public bool hideInactive = true;
    public bool keepWithinPanel;
    public OnReposition onReposition;

    protected bool mReposition;
    protected UIPanel mPanel;
    protected bool mInitDone;

    public bool repositionNow { set { if (value) { mReposition = true; enabled = true; } } }

    protected virtual void Init()
    {
        mInitDone = true;
        mPanel = NGUITools.FindInParents<UIPanel>(gameObject);
    }

    protected virtual void Start()
    {
        if (!mInitDone) Init();
        bool smooth = animateSmoothly;
        animateSmoothly = false;
        Reposition();
        animateSmoothly = smooth;
        enabled = false;
    }

    protected virtual void Update()
    {
        if (mReposition) Reposition();
        enabled = false;
    }

    protected virtual void Sort(List<Transform> list)
    {
        list.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
    }

    // Lays the children out in cells of cellWidth x cellHeight, maxPerLine per row (or column when Vertical).
    public virtual void Reposition()
    {
        if (Application.isPlaying && !mInitDone && NGUITools.GetActive(this)) { mReposition = true; return; }
        if (!mInitDone) Init();
        mReposition = false;

        Transform myTrans = transform;
        List<Transform> list = new List<Transform>();
        for (int i = 0; i < myTrans.childCount; ++i)
        {
            Transform t = myTrans.GetChild(i);
            if (t != null && (!hideInactive || NGUITools.GetActive(t.gameObject))) list.Add(t);
        }
        if (sorted) Sort(list);

        int x = 0, y = 0;
        foreach (Transform t in list)
        {
            float depth = t.localPosition.z;
            t.localPosition = arrangement == Arrangement.Horizontal
                ? new Vector3(cellWidth * x, -cellHeight * y, depth)
                : new Vector3(cellWidth * y, -cellHeight * x, depth);
            if (++x >= maxPerLine && maxPerLine > 0) { x = 0; ++y; }
        }

        if (keepWithinPanel && mPanel != null) mPanel.ConstrainTargetToBounds(myTrans, true);
        if (onReposition != null) onReposition();
    }
}

public class UIScrollView : MonoBehaviour
{
    public enum Movement { Horizontal, Vertical, Unrestricted, Custom }

    public Movement movement = Movement.Horizontal;
    public Vector2 customMovement = new Vector2(1f, 0f);
    bool mHasStart;
    Vector3 mStartPos;

    internal bool canMoveHorizontally
    {
        get { return movement == Movement.Horizontal || movement == Movement.Unrestricted || (movement == Movement.Custom && customMovement.x != 0f); }
    }

    internal bool canMoveVertically
    {
        get { return movement == Movement.Vertical || movement == Movement.Unrestricted || (movement == Movement.Custom && customMovement.y != 0f); }
    }

    protected virtual void Awake() { mStartPos = transform.localPosition; mHasStart = true; }

    // Moves the view back to where it started (content at its top/left edge), undoing any drag or centring.
    public void ResetPosition()
    {
        if (!mHasStart) return;
        MoveRelative(mStartPos - transform.localPosition);
    }

    // A drag moves the view along the axes it may move on; on release a centring child snaps it to the nearest child.
    internal void Drag(Vector2 delta) => MoveRelative(new Vector3(canMoveHorizontally ? delta.x : 0f, canMoveVertically ? delta.y : 0f, 0f));

    internal void Press(bool pressed)
    {
        if (pressed) return;
        UICenterOnChild center = GetComponentInChildren<UICenterOnChild>();
        if (center != null) center.Recenter();
    }

    // Moves the panel and shifts its clip offset the other way, so the visible region stays put.
    internal void MoveRelative(Vector3 relative)
    {
        transform.localPosition += relative;
        UIPanel panel = GetComponent<UIPanel>();
        if (panel != null) panel.clipOffset -= new Vector2(relative.x, relative.y);
    }
}

// Hands presses and drags on a child of a scroll view on to that view.
public class UIDragScrollView : MonoBehaviour
{
    void OnPress(bool pressed) { UIScrollView sv = NGUITools.FindInParents<UIScrollView>(gameObject); if (sv != null) sv.Press(pressed); }
    void OnDrag(Vector2 delta) { UIScrollView sv = NGUITools.FindInParents<UIScrollView>(gameObject); if (sv != null) sv.Drag(delta); }
}

public class UICenterOnChild : MonoBehaviour
{
    public delegate void OnFinished();

    public float springStrength = 8f;
    public OnFinished onFinished;
    GameObject mCenteredObject;

    public GameObject centeredObject { get { return mCenteredObject; } }

    protected virtual void OnEnable() { Recenter(); }

    UIScrollView ScrollView { get { return NGUITools.FindInParents<UIScrollView>(gameObject); } }

    // Offset, in the scroll view's space, from the panel's centre to target.
    static Vector3 OffsetFromCenter(UIScrollView sv, Transform target)
    {
        UIPanel panel = sv.GetComponent<UIPanel>();
        Vector3 p = sv.transform.InverseTransformPoint(target.position);
        Vector2 c = panel != null ? new Vector2(panel.clipRange.x, panel.clipRange.y) : Vector2.zero;
        return new Vector3(p.x - c.x, p.y - c.y, 0f);
    }

    // Centres on the child of this object that is nearest to the panel's centre.
    public void Recenter()
    {
        UIScrollView sv = ScrollView;
        if (sv == null) return;
        Transform best = null;
        float min = float.MaxValue;
        for (int i = 0; i < transform.childCount; ++i)
        {
            Transform t = transform.GetChild(i);
            if (!t.gameObject.activeInHierarchy) continue;
            float d = OffsetFromCenter(sv, t).sqrMagnitude;
            if (d < min) { min = d; best = t; }
        }
        if (best != null) CenterOn(best);
    }

    // Moves the scroll view at once so that target sits at the panel's centre, then calls onFinished.
    public void CenterOn(Transform target)
    {
        UIScrollView sv = ScrollView;
        if (target == null || sv == null) return;
        mCenteredObject = target.gameObject;
        Vector3 offset = OffsetFromCenter(sv, target);
        if (!sv.canMoveHorizontally) offset.x = 0f;
        if (!sv.canMoveVertically) offset.y = 0f;
        sv.MoveRelative(-offset);
        if (onFinished != null) onFinished();
    }
}
