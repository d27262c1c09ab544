// Stand-in for NGUI 3's widgets and panels (UIRect, UIWidget, UILabel, UISprite, UITexture, UIPanel, UIRoot, ...): they keep what is set.
using System.Collections.Generic;
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
    public abstract float alpha { get; set; }
}

public class UIWidget : UIRect
{
    Color mColor = Color.white;
    int mWidth = 100, mHeight = 100, mDepth;
    public bool autoResizeBoxCollider;

    public Color color { get { return mColor; } set { mColor = value; } }
    public override float alpha { get { return mColor.a; } set { mColor.a = value; } }
    public int width { get { return mWidth; } set { mWidth = value < 2 ? 2 : value; if (autoResizeBoxCollider) ResizeCollider(); } }
    public int height { get { return mHeight; } set { mHeight = value < 2 ? 2 : value; if (autoResizeBoxCollider) ResizeCollider(); } }
    public int depth { get { return mDepth; } set { mDepth = value; } }

    // Fits a BoxCollider on the same object to the widget's size.
    public void ResizeCollider()
    {
        BoxCollider box = GetComponent<BoxCollider>();
        // Only the size changes here, taken from width and height. NGUI's collider update also
        // moves the centre to suit the widget's pivot.
        if (box != null) box.size = new Vector3(mWidth, mHeight, box.size.z);
    }

    /// <summary>
    /// This is empty in the stub. NGUI rounds the widget's position and size to whole pixels, and
    /// simple sprites and textures take their image's size.
    /// </summary>
    public virtual void MakePixelPerfect() { }
}

public class UIBasicSprite : UIWidget
{
    float mFillAmount = 1f;
    public float fillAmount { get { return mFillAmount; } set { mFillAmount = Mathf.Clamp01(value); } }
}

public class UISprite : UIBasicSprite
{
    public string spriteName { get; set; }
    public UIAtlas atlas { get; set; }
}

public class UITexture : UIBasicSprite
{
    public Texture mainTexture { get; set; }
    public Shader shader { get; set; }
}

public class UILabel : UIWidget
{
    public enum Overflow { ShrinkContent, ResizeFreely }

    string mText = "";
    public string text { get { return mText; } set { mText = value ?? ""; } }
    public int fontSize { get; set; } = 16;
    public Overflow overflowMethod { get; set; }
    public int maxLineCount { get; set; }
}

public class UIAtlas : MonoBehaviour { }

public class UISpriteAnimation : MonoBehaviour { }

public class UIPanel : UIRect
{
    float mAlpha = 1f;
    public override float alpha { get { return mAlpha; } set { mAlpha = Mathf.Clamp01(value); } }
    public int depth { get; set; }
    public Vector2 clipOffset { get; set; }
    public Vector4 baseClipRegion { get; set; } = new Vector4(0f, 0f, 300f, 200f);
    // The clip region as NGUI 3.0 reports it: centre (baseClipRegion plus clipOffset) and size.
    public Vector4 clipRange
    {
        get { Vector4 r = baseClipRegion; return new Vector4(r.x + clipOffset.x, r.y + clipOffset.y, r.z, r.w); }
    }

    // Moving a target back inside the clip region is not modelled: nothing moves.
    public bool ConstrainTargetToBounds(Transform target, bool immediate) { return false; }
}

public class UIRoot : MonoBehaviour
{
    public static List<UIRoot> list = new List<UIRoot>();
    public int manualHeight = 720;
    public int minimumHeight = 320;
    public int maximumHeight = 1536;

    protected virtual void OnEnable() { list.RemoveAll(r => r == null); if (!list.Contains(this)) list.Add(this); }
    protected virtual void OnDisable() { list.Remove(this); }
}

public class UIAnchor : MonoBehaviour
{
    public Vector2 pixelOffset;
}

public class UIStretch : MonoBehaviour
{
    public enum Style { Horizontal }
    public Style style;
    public GameObject container;
}
