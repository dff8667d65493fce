// Stand-in for the sprite UI library: the common members of its elements (sprites, buttons,
// sliders, texts and containers), their positions, visibility and animations. The art is missing,
// so every sprite is a blank placeholder of one fixed size.
using System;
using System.Collections;
using UnityEngine;

public class UIObject
{
    internal UIToolkit mToolkit;
    internal UIAbstractContainer mContainer;
    internal bool mDestroyed;

    public UIObject parentUIObject;
    public bool hidden;
    public Vector3 position;
    public Vector3 scale = new Vector3(1f, 1f, 1f);
    public Vector3 localScale = new Vector3(1f, 1f, 1f);
    public float zIndex;
    public Color color = Color.white;
    public float width = 64f;
    public float height = 64f;
    public bool gameObjectOriginInCenter;

    /// <summary>
    /// Alive and visible, with every container and parent above it showing too.
    /// </summary>
    internal bool Showing
    {
        get
        {
            return Alive && !hidden && color.a > 0f && (mContainer == null || mContainer.Showing)
                && (parentUIObject == null || parentUIObject.Showing);
        }
    }

    /// <summary>
    /// Showing, and under no container that is out of focus.
    /// </summary>
    internal bool Touchable { get { return Showing && (mContainer == null || mContainer.InFocus); } }

    internal bool Alive { get { return !mDestroyed && (mToolkit is null || mToolkit); } }

    public Vector3 localPosition
    {
        get { return position - ParentOrigin; }
        set { position = ParentOrigin + value; }
    }

    private UIObject Parent { get { return parentUIObject ?? mContainer; } }
    private Vector3 ParentOrigin { get { return Parent != null ? Parent.position : new Vector3(0f, 0f, 0f); } }
    private float ParentWidth { get { return Parent != null ? Parent.width : Screen.width; } }
    private float ParentHeight { get { return Parent != null ? Parent.height : Screen.height; } }

    /// <summary>
    /// Places the top left corner at x, y from the parent's (else the screen's) top left; y grows
    /// negative downward. Positions are the parent's plus the local ones.
    /// </summary>
    private void Place(float x, float y)
    {
        localPosition = new Vector3(x, -y, localPosition.z);
    }

    public void positionFromTopLeft(float top, float left) { Place(left * ParentWidth, top * ParentHeight); }
    public void positionFromTop(float top) { Place((ParentWidth - width) / 2f, top * ParentHeight); }
    public void positionFromBottom(float bottom) { Place((ParentWidth - width) / 2f, (1f - bottom) * ParentHeight - height); }
    public void positionFromBottomLeft(float bottom, float left) { Place(left * ParentWidth, (1f - bottom) * ParentHeight - height); }
    public void positionFromBottomRight(float bottom, float right) { Place((1f - right) * ParentWidth - width, (1f - bottom) * ParentHeight - height); }
    public void positionFromRight(float right) { Place((1f - right) * ParentWidth - width, (ParentHeight - height) / 2f); }
    public void positionFromCenter(float top, float left) { Place((ParentWidth - width) / 2f + left * ParentWidth, (ParentHeight - height) / 2f + top * ParentHeight); }
    public void positionCenter() { positionFromCenter(0f, 0f); }

    public void centerize()
    {
        position = position + new Vector3(-width / 2f, height / 2f, 0f);
    }

    public UIAnimation alphaFromTo(float duration, float from, float to, Func<float, float> ease)
    {
        return Animate(duration, ease, t => color = new Color(color.r, color.g, color.b, Mathf.Lerp(from, to, t)));
    }

    public UIAnimation scaleFromTo(float duration, Vector3 from, Vector3 to, Func<float, float> ease)
    {
        return Animate(duration, ease, t => scale = Vector3.Lerp(from, to, t));
    }

    public UIAnimation positionFromTo(float duration, Vector3 from, Vector3 to, Func<float, float> ease)
    {
        return Animate(duration, ease, t => localPosition = Vector3.Lerp(from, to, t));
    }

    public UIAnimation positionTo(float duration, Vector3 to, Func<float, float> ease)
    {
        return positionFromTo(duration, localPosition, to, ease);
    }

    private UIAnimation Animate(float duration, Func<float, float> ease, Action<float> apply)
    {
        UIAnimation animation = new UIAnimation(duration, ease, apply);
        mToolkit.mAnimations.Add(animation);
        return animation;
    }
}

/// <summary>
/// Runs on its toolkit's updates; once its time has run it leaves its end value, or its start value
/// when it autoreverses.
/// </summary>
public class UIAnimation
{
    private readonly float mDuration;
    private readonly Func<float, float> mEase;
    private readonly Action<float> mApply;
    private float mElapsed;

    public bool autoreverse;

    internal UIAnimation(float duration, Func<float, float> ease, Action<float> apply)
    {
        mDuration = duration;
        mEase = ease;
        mApply = apply;
        apply(ease(0f));
    }

    internal bool Done { get { return mElapsed >= (autoreverse ? 2f : 1f) * mDuration; } }

    internal void Tick(float deltaTime)
    {
        mElapsed = Math.Min(mElapsed + deltaTime, (autoreverse ? 2f : 1f) * mDuration);
        float t = mElapsed / mDuration;
        mApply(mEase(t > 1f ? 2f - t : t));
    }

    public IEnumerator chain()
    {
        while (!Done)
        {
            yield return null;
        }
    }
}

public static class Easing
{
    public static class Linear
    {
        public static float easeIn(float t) { return t; }
        public static float easeInOut(float t) { return t; }
    }
}
