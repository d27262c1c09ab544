// Stand-in for NGUI 3's UITweener and its tweens (alpha, scale, position, color), advanced on engine frames.
using System.Collections.Generic;
using UnityEngine;
using AnimationOrTween;

public abstract class UITweener : MonoBehaviour
{
    public enum Method { Linear, EaseIn, EaseOut, EaseInOut }
    public enum Style { Once, Loop, PingPong }

    public static UITweener current;
    public Method method = Method.Linear;
    public Style style = Style.Once;
    public bool ignoreTimeScale = true;
    public float delay;
    public float duration = 1f;
    public List<EventDelegate> onFinished = new List<EventDelegate>();

    bool mStarted;
    float mDelayLeft;
    float mSign = 1f;
    float mFactor;

    float amountPerDelta { get { return (duration > 0f ? 1f / duration : 1000f) * mSign; } }

    public float tweenFactor { get { return mFactor; } set { mFactor = Mathf.Clamp01(value); } }

    public Direction direction { get { return mSign < 0f ? Direction.Reverse : Direction.Forward; } }

    protected virtual void Start() { Update(); }

    protected virtual void Update()
    {
        float delta = ignoreTimeScale ? RealTime.deltaTime : Time.deltaTime;
        if (!mStarted) { mStarted = true; mDelayLeft = delay; }
        if (mDelayLeft > 0f)
        {
            mDelayLeft -= delta;
            if (mDelayLeft > 0f) return;
            // Only the part of this frame that is left after the delay moves the factor. NGUI
            // instead sets a start time of now plus the delay, and once that time has passed it
            // adds the whole frame's delta.
            delta = -mDelayLeft;
            mDelayLeft = 0f;
        }
        mFactor += amountPerDelta * delta;

        if (style == Style.Loop)
        {
            if (mFactor > 1f) mFactor -= Mathf.Floor(mFactor);
        }
        else if (style == Style.PingPong)
        {
            if (mFactor > 1f) { mFactor = 1f - (mFactor - Mathf.Floor(mFactor)); mSign = -mSign; }
            else if (mFactor < 0f) { mFactor = -mFactor; mFactor -= Mathf.Floor(mFactor); mSign = -mSign; }
        }

        if (style == Style.Once && (duration == 0f || mFactor > 1f || mFactor < 0f))
        {
            mFactor = Mathf.Clamp01(mFactor);
            Sample(mFactor, true);
            enabled = false;
            UITweener before = current;
            current = this;
            EventDelegate.Execute(onFinished);
            current = before;
        }
        else Sample(mFactor, false);
    }

    public void Sample(float factor, bool isFinished)
    {
        float val = Mathf.Clamp01(factor);
        switch (method)
        {
            case Method.EaseIn: val = 1f - Mathf.Sin(0.5f * Mathf.PI * (1f - val)); break;
            case Method.EaseOut: val = Mathf.Sin(0.5f * Mathf.PI * val); break;
            case Method.EaseInOut: val = val - Mathf.Sin(2f * Mathf.PI * val) / (2f * Mathf.PI); break;
        }
        // The eased value goes straight to OnUpdate because this stub has no animationCurve. NGUI
        // passes the value through the tween's curve, which by default is a straight line from 0
        // to 1.
        OnUpdate(val, isFinished);
    }

    protected abstract void OnUpdate(float factor, bool isFinished);

    public void Play() { Play(true); }
    public void PlayForward() { Play(true); }
    public void PlayReverse() { Play(false); }

    public void Play(bool forward)
    {
        mSign = forward ? 1f : -1f;
        enabled = true;
        Update();
    }

    public void ResetToBeginning()
    {
        mStarted = false;
        mFactor = mSign < 0f ? 1f : 0f;
        Sample(mFactor, false);
    }
}

public class TweenAlpha : UITweener
{
    public float from = 1f;
    public float to = 1f;
    UIRect mRect;

    UIRect Target
    {
        get
        {
            if (mRect == null) mRect = GetComponent<UIRect>();
            if (mRect == null) mRect = GetComponentInChildren<UIRect>();
            return mRect;
        }
    }

    public float value
    {
        get { return Target != null ? Target.alpha : 1f; }
        set { if (Target != null) Target.alpha = value; }
    }

    protected override void OnUpdate(float factor, bool isFinished) { value = Mathf.Lerp(from, to, factor); }
}

public class TweenScale : UITweener
{
    public Vector3 from = Vector3.one;
    public Vector3 to = Vector3.one;

    public Vector3 value { get { return transform.localScale; } set { transform.localScale = value; } }

    protected override void OnUpdate(float factor, bool isFinished) { value = from * (1f - factor) + to * factor; }
}

public class TweenPosition : UITweener
{
    public Vector3 from;
    public Vector3 to;

    public Vector3 value { get { return transform.localPosition; } set { transform.localPosition = value; } }

    protected override void OnUpdate(float factor, bool isFinished) { value = from * (1f - factor) + to * factor; }
}

public class TweenColor : UITweener
{
    public Color from = Color.white;
    public Color to = Color.white;

    public Color value
    {
        get { UIWidget w = GetComponent<UIWidget>(); return w != null ? w.color : Color.white; }
        set { UIWidget w = GetComponent<UIWidget>(); if (w != null) w.color = value; }
    }

    protected override void OnUpdate(float factor, bool isFinished) { value = Color.Lerp(from, to, factor); }
}
