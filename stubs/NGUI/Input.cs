// Stand-in for NGUI 3's input side: UICamera (host sends presses/clicks as NGUI messages), UIButtonColor, UIButton, UIButtonScale, UIInput.
using System.Collections.Generic;
using UnityEngine;

public class UICamera : MonoBehaviour
{
    public class MouseOrTouch
    {
        public Vector2 pos;
        public Vector2 delta;
        public GameObject current;
    }

    /// <summary>
    /// This list stays in enabling order in this stub, while NGUI sorts it by camera depth, so
    /// mainCamera takes the first enabled one rather than the one NGUI's order puts first.
    /// </summary>
    public static List<UICamera> list = new List<UICamera>();
    public static MouseOrTouch currentTouch;
    static readonly Dictionary<int, MouseOrTouch> mTouches = new Dictionary<int, MouseOrTouch>();

    public static Camera mainCamera
    {
        get
        {
            foreach (UICamera c in list)
            {
                Camera cam = c != null && c.enabled ? c.GetComponent<Camera>() : null;
                if (cam != null) return cam;
            }
            // With no enabled UICamera this stub falls back to Camera.main, where NGUI gives null.
            return Camera.main;
        }
    }

    // Touches currently held down (simulated presses).
    public static int touchCount { get { return mTouches.Count; } }

    public static MouseOrTouch GetTouch(int id)
    {
        MouseOrTouch t;
        if (!mTouches.TryGetValue(id, out t)) { t = new MouseOrTouch(); mTouches[id] = t; }
        return t;
    }

    protected virtual void OnEnable() { list.RemoveAll(c => c == null); if (!list.Contains(this)) list.Add(this); }
    protected virtual void OnDisable() { list.Remove(this); }

    static void Notify(GameObject go, string funcName, object arg)
    {
        if (go != null && go.activeInHierarchy) go.SendMessage(funcName, arg, SendMessageOptions.DontRequireReceiver);
    }

    // Host entry: a press (or release) at Input.mousePosition on go, delivered as NGUI's OnPress message.
    public static void SimulatePress(GameObject go, bool pressed)
    {
        MouseOrTouch touch = GetTouch(0);
        Vector3 mp = Input.mousePosition;
        if (pressed) { touch.pos = new Vector2(mp.x, mp.y); touch.delta = Vector2.zero; }
        touch.current = go;
        currentTouch = touch;
        Notify(go, "OnPress", pressed);
        if (!pressed) mTouches.Remove(0);
        currentTouch = null;
    }

    // Host entry: OnPress(true), OnPress(false), then OnClick, as a tap delivers them.
    public static void SimulateClick(GameObject go)
    {
        SimulatePress(go, true);
        SimulatePress(go, false);
        Vector3 mp = Input.mousePosition;
        currentTouch = new MouseOrTouch { pos = new Vector2(mp.x, mp.y), current = go };
        Notify(go, "OnClick", null);
        currentTouch = null;
    }

    // Host entry: a drag by delta on the object pressed with SimulatePress.
    public static void SimulateDrag(GameObject go, Vector2 delta)
    {
        MouseOrTouch touch = GetTouch(0);
        touch.delta = delta;
        touch.pos += delta;
        currentTouch = touch;
        Notify(go, "OnDrag", delta);
        currentTouch = null;
    }
}

public class UIButtonColor : MonoBehaviour
{
    public GameObject tweenTarget;
    public Color hover = new Color(225f / 255f, 200f / 255f, 150f / 255f, 1f);
    public Color pressed = new Color(183f / 255f, 163f / 255f, 123f / 255f, 1f);
    public Color disabledColor = Color.grey;
    bool mInit;
    Color mDefaultColor = Color.white;

    UIWidget TargetWidget
    {
        get { GameObject go = tweenTarget != null ? tweenTarget : gameObject; return go.GetComponent<UIWidget>(); }
    }

    void Init()
    {
        if (mInit) return;
        mInit = true;
        UIWidget w = TargetWidget;
        if (w != null) mDefaultColor = w.color;
    }

    public Color defaultColor { get { Init(); return mDefaultColor; } set { Init(); mDefaultColor = value; } }

    /// <summary>
    /// The immediate argument is ignored and the color is set at once, whereas NGUI tweens it
    /// unless immediate is set; no hover or pressed color is ever applied, as this stub handles no
    /// OnHover or OnPress.
    /// </summary>
    public void UpdateColor(bool shouldBeEnabled, bool immediate)
    {
        UIWidget w = TargetWidget;
        if (w != null) w.color = shouldBeEnabled ? defaultColor : disabledColor;
    }

    protected virtual void OnEnable() { Init(); }
    protected virtual void OnDisable() { }
}

public class UIButton : UIButtonColor
{
    public static UIButton current;
    public List<EventDelegate> onClick = new List<EventDelegate>();
    bool mIsEnabled = true;

    /// <summary>
    /// Only a flag in this stub, while NGUI's isEnabled also needs an enabled collider and switches
    /// that collider when set; here no collider is read or changed.
    /// </summary>
    public bool isEnabled
    {
        get { return enabled && mIsEnabled; }
        set { mIsEnabled = value; UpdateColor(value, true); }
    }

    protected virtual void OnClick()
    {
        if (current != null || !isEnabled) return;
        current = this;
        try { EventDelegate.Execute(onClick); }
        finally { current = null; }
    }
}

/// <summary>
/// Holds the two scales only and scales nothing, unlike NGUI's UIButtonScale, which tweens its
/// target's scale on hover and press.
/// </summary>
public class UIButtonScale : MonoBehaviour
{
    public Vector3 hover = new Vector3(1.1f, 1.1f, 1.1f);
    public Vector3 pressed = new Vector3(1.05f, 1.05f, 1.05f);
}

public class UIInput : MonoBehaviour
{
    public static UIInput current;
    public UILabel label;
    public int characterLimit;
    public List<EventDelegate> onSubmit = new List<EventDelegate>();
    public List<EventDelegate> onChange = new List<EventDelegate>();
    string mValue = "";
    string mDefaultText = "";

    public string defaultText
    {
        get { return mDefaultText; }
        set { mDefaultText = value ?? ""; UpdateLabel(); }
    }

    public string value
    {
        get { return mValue; }
        set
        {
            string v = value ?? "";
            if (characterLimit > 0 && v.Length > characterLimit) v = v.Substring(0, characterLimit);
            if (v == mValue) return;
            mValue = v;
            UpdateLabel();
            UIInput prev = current;
            current = this;
            EventDelegate.Execute(onChange);
            current = prev;
        }
    }

    protected virtual void Awake()
    {
        if (label == null) label = GetComponentInChildren<UILabel>();
        if (label != null && mDefaultText.Length == 0) mDefaultText = label.text;
    }

    void UpdateLabel()
    {
        if (label != null) label.text = mValue.Length > 0 ? mValue : mDefaultText;
    }

    // Host entry: the user pressed Return; onSubmit runs with UIInput.current set.
    public void Submit()
    {
        UIInput prev = current;
        current = this;
        EventDelegate.Execute(onSubmit);
        current = prev;
    }
}
