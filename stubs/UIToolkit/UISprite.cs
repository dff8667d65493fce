// Stand-in for the sprite UI library's sprites, buttons and sliders, and the toolkit that makes
// them and runs their animations.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UIToolkit : MonoBehaviour
{
    internal readonly List<UIAnimation> mAnimations = new List<UIAnimation>();

    public int layer;

    public UISprite addSprite(string filename, int xPos, int yPos, int depth = 1, bool gameObjectOriginInCenter = false)
    {
        UISprite sprite = UI.Add(new UISprite(), this, filename, xPos, yPos, depth);
        sprite.gameObjectOriginInCenter = gameObjectOriginInCenter;
        return sprite;
    }

    private void Update()
    {
        foreach (UIAnimation animation in mAnimations.ToArray())
        {
            animation.Tick(Time.deltaTime);
            if (animation.Done)
            {
                mAnimations.Remove(animation);
            }
        }
    }
}

public class UISprite : UIObject
{
    internal string mImage;
    internal readonly List<UITextInstance> mTexts = new List<UITextInstance>();

    public void addText(UITextInstance text)
    {
        text.parentUIObject = this;
        mTexts.Add(text);
    }

    public void destroy()
    {
        mDestroyed = true;
    }

    /// <summary>
    /// The frames are blank placeholders like every sprite, so playing them changes nothing shown.
    /// </summary>
    public void addSpriteAnimation(string name, float frameTime, params string[] filenames)
    {
    }

    public void playSpriteAnimation(string name, int loopCount)
    {
    }
}

public class UIButton : UISprite
{
    public event Action<UIButton> onTouchUpInside;
    public object userData;

    /// <summary>
    /// The highlighted image is ignored here, whereas UIToolkit shows it while the button is
    /// pressed.
    /// </summary>
    public static UIButton create(UIToolkit manager, string filename, string highlightedFilename, int xPos, int yPos, int depth = 1)
    {
        return UI.Add(new UIButton(), manager, filename, xPos, yPos, depth);
    }

    internal void Touch()
    {
        if (onTouchUpInside != null)
        {
            onTouchUpInside(this);
        }
    }
}

public enum UISliderLayout
{
    Horizontal,
    Vertical,
}

public class UISlider : UISprite
{
    public event Action<UISlider, float> onChange;
    public float value;

    /// <summary>
    /// Only the knob image is kept here, and the track, layout and hide flag are ignored, though
    /// UIToolkit draws the track along the layout.
    /// </summary>
    public static UISlider create(UIToolkit manager, string knobFilename, string trackFilename, int xPos, int yPos, UISliderLayout layout, int depth, bool hideTrackIfNotPressed)
    {
        return UI.Add(new UISlider(), manager, knobFilename, xPos, yPos, depth);
    }

    internal void Slide(float newValue)
    {
        value = Math.Clamp(newValue, 0f, 1f);
        if (onChange != null)
        {
            onChange(this, value);
        }
    }
}
