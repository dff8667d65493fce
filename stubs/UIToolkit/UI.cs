// Stand-in for the sprite UI library's UI class, with host calls for tests and tries: UI.touch
// presses a button, UI.slide moves a slider and UI.showing lists what shows.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UI
{
    private static readonly List<UIObject> mElements = new List<UIObject>();

    public static bool isHD { get { return false; } }

    internal static T Add<T>(T element, UIToolkit manager, string filename, int xPos, int yPos, int depth) where T : UIObject
    {
        element.mToolkit = manager;
        element.position = new Vector3(xPos, -yPos, depth);
        UISprite sprite = element as UISprite;
        if (sprite != null)
        {
            sprite.mImage = filename;
        }
        mElements.RemoveAll(e => !e.Alive);
        mElements.Add(element);
        return element;
    }

    /// <summary>
    /// Host call: fires the nth showing button, under no container out of focus, whose image or
    /// attached text is the given one; false when there is none.
    /// </summary>
    public static bool touch(string imageOrText, int nth = 0)
    {
        UIButton button = mElements.OfType<UIButton>()
            .Where(b => b.Touchable && (b.mImage == imageOrText || b.mTexts.Any(t => t.Alive && t.text == imageOrText)))
            .ElementAtOrDefault(nth);
        if (button == null)
        {
            return false;
        }
        button.Touch();
        return true;
    }

    /// <summary>
    /// Host call: sets the nth showing slider with that image to the value and fires its onChange.
    /// </summary>
    public static bool slide(string image, float value, int nth = 0)
    {
        UISlider slider = mElements.OfType<UISlider>()
            .Where(s => s.Touchable && s.mImage == image)
            .ElementAtOrDefault(nth);
        if (slider == null)
        {
            return false;
        }
        slider.Slide(value);
        return true;
    }

    /// <summary>
    /// Host call: the images and texts that show, in creation order.
    /// </summary>
    public static List<string> showing()
    {
        return mElements.Where(e => e.Showing).Select(e => e is UITextInstance ? ((UITextInstance)e).text : ((UISprite)e).mImage).ToList();
    }
}
