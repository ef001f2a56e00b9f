/*
 * Draws a caption band for a group of GUIElements. Its preferred size is the caption's text size
 * plus padding, scaled to a given width while keeping its aspect ratio, and then extra spacing is
 * added below. When drawing, the caption band is inset by titleOffset at each side. The items are
 * stored and returned, but only the caption is drawn.
 */
using UnityEngine;
using TeldeTix.Mobile;

using GUIElement = TeldeTix.Mobile.GUIElement;

public class SVGUIElementGroup : GUIElement {

    protected GUIElement[] items;

    protected string caption;
    protected GUIStyle labelStyle = new GUIStyle();
    protected Vector2 captionPadding = new Vector2(5, 5);

    protected int afterGroupSpacing = 20;
    protected int titleOffset = 30;

    #region Constructors
    public SVGUIElementGroup(
        string _caption, 
        GUIElement[] _items
        ) {

        items = _items;
        caption = _caption;

        Font din20 = (Font)Resources.Load("Fonts/DIN 20");

        labelStyle.clipping = TextClipping.Overflow;
        labelStyle.alignment = TextAnchor.MiddleCenter;
        labelStyle.font = din20;
        labelStyle.wordWrap = false;
        labelStyle.normal.textColor = new Color(1, 1, 1);
        labelStyle.normal.background = (Texture2D)ResourceLoader.Instance.Get("gui/title_bg");

    }
    #endregion //Constructors

    #region Properties
    public int AfterGroupSpacing {
        get {
            return afterGroupSpacing;
        }
        set {
            // Negative values are ignored, leaving the previous spacing in place.
            if (value >= 0) {
                afterGroupSpacing = value;
            }
        }
    }

    public int TitleOffset {
        get {
            return titleOffset;
        }
        set {
            if (value >= 0) {
                titleOffset = value;
            }
        }
    }
    #endregion //Properties

    public GUIElement[] GetAllItems() {
        return items;
    }

    public int GetItemCount() {
        return items.Length;
    }

    /// <summary>
    /// An empty caption gives (0,0). E.g. text 90 by 20 plus 5 padding per side gives 100 by 30,
    /// ratio 3.33; at width 300 the height is 90, and adding 20 spacing makes it 110.
    /// </summary>
    public override Vector2 GetSizeThatFits(Vector2 size) {

        Vector2 idealSize = new Vector2(0,0);

        if (caption != string.Empty) {

            idealSize = labelStyle.CalcSize(new GUIContent(caption));
            idealSize.x += captionPadding.x * 2;
            idealSize.y += captionPadding.y * 2;

            float ratio = idealSize.x/idealSize.y;

            // A non-positive width keeps the caption's natural padded size.
            if (size.x > 0) {

                idealSize.x = size.x;
                idealSize.y = idealSize.x / ratio;

            }

            idealSize.y += afterGroupSpacing;

        }

        return idealSize;

    }

    #region Protected Methods

    protected override void Layout() {


    }
    protected override void PassOnGUI() {

        // The spacing reserved below the caption in GetSizeThatFits is cut from the bottom of the
        // label area.
        Rect labelRect = bounds;
        labelRect.height -= afterGroupSpacing;
        // The side inset is applied only when something would remain, e.g. width 50 with offset 30
        // keeps the full width.
        if (labelRect.width - titleOffset*2 > 0) {
            labelRect.width -= (titleOffset*2);
            labelRect.x += titleOffset;
        }

        GUI.Label(
            labelRect,
                    caption,
                    labelStyle
        );

    }
    protected override void PassOnPostRender() {}

    #endregion //Protected Methods
}
