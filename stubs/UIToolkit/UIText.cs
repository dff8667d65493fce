// Stand-in for the sprite UI library's bitmap-font texts.
using UnityEngine;

public enum UITextAlignMode
{
    Left,
    Center,
    Right,
}

public enum UITextVerticalAlignMode
{
    Top,
    Middle,
    Bottom,
}

public class UIText
{
    private readonly UIToolkit mManager;

    /// <summary>
    /// The font and texture names are ignored here, whereas UIToolkit loads its glyphs from them.
    /// </summary>
    public UIText(UIToolkit manager, string fontFilename, string textureFilename)
    {
        mManager = manager;
    }

    public UITextInstance addTextInstance(string text, float xPos, float yPos, float scale = 1f, int depth = 1)
    {
        return addTextInstance(text, xPos, yPos, scale, depth, Color.white);
    }

    public UITextInstance addTextInstance(string text, float xPos, float yPos, float scale, int depth, Color color,
                                          UITextAlignMode alignMode = UITextAlignMode.Left,
                                          UITextVerticalAlignMode verticalAlignMode = UITextVerticalAlignMode.Top)
    {
        UITextInstance instance = UI.Add(new UITextInstance(), mManager, null, (int)xPos, (int)yPos, depth);
        instance.text = text;
        instance.color = color;
        return instance;
    }
}

public class UITextInstance : UIObject
{
    public string text;

    public void clear()
    {
        mDestroyed = true;
    }
}
