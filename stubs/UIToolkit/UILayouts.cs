// Stand-in for the sprite UI library's containers: a full-screen background with children, and a
// vertical list. A hidden container hides what it holds; one out of focus takes no touches.
using System.Collections.Generic;
using UnityEngine;

public class UIAbstractContainer : UIObject
{
    internal readonly List<UIObject> mChildren = new List<UIObject>();

    public bool inFocus = true;

    internal bool InFocus { get { return inFocus && (mContainer == null || mContainer.InFocus); } }

    public void addChild(UIObject child)
    {
        child.mContainer = this;
        mChildren.Add(child);
    }
}

public class UIBackgroundLayout : UIAbstractContainer
{
    public UISprite background;

    public UIBackgroundLayout(UIToolkit manager, string filename, int depth)
    {
        mToolkit = manager;
        background = manager.addSprite(filename, 0, 0, depth);
        background.mContainer = this;
        width = background.width;
        height = background.height;
    }

    public void addText(UITextInstance text)
    {
        text.mContainer = this;
    }
}

public class UIScrollableVerticalLayout : UIAbstractContainer
{
    public enum UIContainerAlignMode
    {
        Left,
        Center,
        Right,
    }

    private readonly int mSpacing;

    public UIContainerAlignMode alignMode;
    public bool pagingEnabled;
    public float pageWidth;

    public UIScrollableVerticalLayout(int spacing)
    {
        mSpacing = spacing;
    }

    public bool _hidden
    {
        get { return hidden; }
        set { hidden = value; }
    }

    public void beginUpdates()
    {
    }

    /// <summary>
    /// Stacks the children from the top, spaced apart.
    /// </summary>
    public void endUpdates()
    {
        float top = 0f;
        foreach (UIObject child in mChildren)
        {
            child.position = new Vector3(position.x, position.y - top, child.position.z);
            top += child.height + mSpacing;
        }
    }

    public void setSize(float width, float height)
    {
        this.width = width;
        this.height = height;
    }
}
