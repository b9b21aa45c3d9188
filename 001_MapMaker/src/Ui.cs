using UnityEngine;

namespace MapMaker;

/// <summary>
/// The look of the window and the editor panel, and their resize grip. The styles are made
/// on first use, inside OnGUI, where GUI.skin is there to copy.
/// </summary>
internal static class Ui
{
    /// <summary>The grip's size in the window's bottom-right corner, which the windows keep clear.</summary>
    private const float GripSize = 12f;

    public static readonly Color Gold = new(1, .8f, .1f);

    private static GUIStyle _window, _bold, _centered, _small, _smallWrap, _wrap, _listItem, _iconItem,
        _gridItem, _gridName, _gridNameOn, _gridNone;
    /// <summary>The window being resized, 0 for none.</summary>
    private static int _resizing;

    public static GUIStyle Window => _window ??= new GUIStyle(GUI.skin.window);
    public static GUIStyle Bold => _bold ??= new GUIStyle(GUI.skin.label) { fontStyle = FontStyle.Bold };
    public static GUIStyle Centered => _centered ??= new GUIStyle(GUI.skin.label) { alignment = TextAnchor.MiddleCenter };
    public static GUIStyle Small => _small ??= new GUIStyle(GUI.skin.label) { fontSize = 11 };
    public static GUIStyle SmallWrap => _smallWrap ??= new GUIStyle(Small) { wordWrap = true };
    public static GUIStyle Wrap => _wrap ??= new GUIStyle(GUI.skin.label) { wordWrap = true };
    /// <summary>A list row: a toggle that reads as a button, pressed while chosen.</summary>
    public static GUIStyle ListItem => _listItem ??= new GUIStyle(GUI.skin.button) { alignment = TextAnchor.MiddleLeft };
    /// <summary>A list row with room on its left for a 26×26 icon at 4,3.</summary>
    public static GUIStyle IconItem => _iconItem ??= new GUIStyle(ListItem)
    {
        fixedHeight = 32, padding = new RectOffset(34, 4, 2, 2)
    };
    /// <summary>A 68×110 grid cell: the picture and the name are drawn over it.</summary>
    public static GUIStyle GridItem => _gridItem ??= new GUIStyle(GUI.skin.button);
    public static GUIStyle GridName => _gridName ??= new GUIStyle(GUI.skin.label)
    {
        alignment = TextAnchor.UpperCenter, fontSize = 10, wordWrap = true
    };
    public static GUIStyle GridNameOn => _gridNameOn ??= Colored(GridName, Gold);
    /// <summary>"no model" in place of a picture.</summary>
    public static GUIStyle GridNone => _gridNone ??= Colored(new GUIStyle(Centered) { fontSize = 10 }, Color.gray);

    private static GUIStyle Colored(GUIStyle from, Color color)
    {
        var style = new GUIStyle(from);
        style.normal.textColor = color;
        return style;
    }

    /// <summary>
    /// Resizes the window by its bottom-right corner, never below minSize. Called before
    /// GUI.Window with the window's id, so a press on the grip is taken before the window's
    /// controls see it.
    /// </summary>
    public static void Resize(int windowId, ref Rect rect, Vector2 minSize)
    {
        var e = Event.current;
        var grip = new Rect(rect.x + rect.width - GripSize, rect.y + rect.height - GripSize, GripSize, GripSize);
        if (e.type == EventType.MouseDown && e.button == 0 && grip.Contains(e.mousePosition))
        {
            _resizing = windowId;
            e.Use();
        }
        else if (_resizing == windowId && e.rawType == EventType.MouseUp)
            _resizing = 0;
        else if (_resizing == windowId && e.type == EventType.MouseDrag)
        {
            rect.width = Mathf.Max(minSize.x, e.mousePosition.x - rect.x);
            rect.height = Mathf.Max(minSize.y, e.mousePosition.y - rect.y);
            e.Use();
        }
    }

    /// <summary>Draws the grip in the window's corner (inside the window: its own coordinates).</summary>
    public static void Grip(Rect rect) =>
        GUI.Label(new Rect(rect.width - GripSize - 2, rect.height - GripSize - 4, GripSize + 2, GripSize + 4), "◢", Small);

    /// <summary>A frame of the given thickness just inside r.</summary>
    public static void Outline(Rect r, float thickness, Color c)
    {
        var was = GUI.color;
        GUI.color = c;
        foreach (var side in new[]
        {
            new Rect(r.x, r.y, r.width, thickness), new Rect(r.x, r.yMax - thickness, r.width, thickness),
            new Rect(r.x, r.y, thickness, r.height), new Rect(r.xMax - thickness, r.y, thickness, r.height)
        })
            GUI.DrawTexture(side, Texture2D.whiteTexture, ScaleMode.StretchToFill);
        GUI.color = was;
    }
}
