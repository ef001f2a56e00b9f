/*
 * Builds the Inner Tube menu page from the fixed thumbData table. InitPage makes one
 * MediaThumbnail per entry, each carrying a Game.Display named "InnerTube" whose SettingsFile is
 * the entry's setting string, and adds them as one untitled group to a container that scrolls only
 * vertically. LayoutPage sets the left bar label and the container frame, and PassOnGUIPage draws
 * the container. OnThumbnailHover positions a ToolTip over the hovered thumbnail, and since
 * toolTip is null until InitPage runs, InitPage must come before drawing or hover handling.
 */
using UnityEngine;
using static Game;
using TeldeTix;
using TeldeTix.Mobile;


/// <summary>
/// The InnerTube page.
/// </summary>
public class MMPageInnerTube : MMPageBase
{
    /// <summary>
    /// Holds one pack's display name, the setting string that becomes the display's SettingsFile,
    /// the thumbnail texture path and the tool tip text. In the table, each tool tip text repeats
    /// its pack name.
    /// </summary>
    public struct ThumbData
    {
        public string name;
        public string setting;
        public string tex;
        public string toolTipText;

        /// <summary>
        /// Initialises a new instance of the <see cref="ThumbData"/> struct.
        /// </summary>
        /// <param name="_name">Name.</param>
        /// <param name="_setting">Settings.</param>
        /// <param name="_tex">Thumbnail texture.</param>
        /// <param name="tt">Tool tip text.</param>
        public ThumbData(string _name, string _setting, string _tex, string tt)
        {
            name = _name;
            setting = _setting;
            tex = _tex;
            toolTipText = tt;
        }
    }

    /// <summary>
    /// The thumbnails data.
    /// </summary>
    protected readonly ThumbData[] thumbData = new ThumbData[]
    {
        new ThumbData("Standard - Original Inner Tube", " ", "thumbs/standard", "Standard - Original Inner Tube"),
        new ThumbData("Pack 1 - Space Station", "/mesh:meshes\\ship_pack1.x /settings:settings\\tld_pack1.txt", "thumbs/pack1", "Pack 1 - Space Station"),
        new ThumbData("Pack 2 - Alien World", "/mesh:meshes\\ship_pack2.x /settings:settings\\tld_pack2.txt", "thumbs/pack2", "Pack 2 - Alien World"),
        new ThumbData("Pack 3 - Futuristic Dungeon", "/mesh:meshes\\ship_pack3.x /settings:settings\\tld_pack3.txt", "thumbs/pack3", "Pack 3 - Futuristic Dungeon"),
    };

    /// <summary>
    /// The main content container view.
    /// </summary>
    protected SVGUIGroupContainerView thumbnailContainer = new SVGUIGroupContainerView();

    /// <summary>
    /// The tool tip.
    /// </summary>
    protected ToolTip toolTip = null;


    public MMPageInnerTube() : base()
    {
    }

    /// <summary>
    /// Initialises this page.
    /// </summary>
    public override void InitPage(MainMenuNav.MMPage page)
    {
        // el advances once per table entry, so the order of thumbData is the order of the
        // thumbnails.
        TeldeTix.Mobile.GUIElement[] elements = new TeldeTix.Mobile.GUIElement[thumbData.Length];

        int el = 0;
        foreach (ThumbData td in thumbData)
        {
            // Every pack uses the same display name and differs only in SettingsFile. The first
            // entry passes a single space instead of a mesh and settings pair.
            elements[el++] = new MediaThumbnail(new Parameters<Game.Display>
            {
                Data = new Game.Display
                {
                    Name = "InnerTube",
                    SettingsFile = td.setting,
                },
                CalibrationAllowed = true,
            }, td.name, td.tex, td.toolTipText);
        }

        // The thumbnails are added as a single group with an empty title rather than as a flat
        // element list.
        SVGUIElementGroup group = new SVGUIElementGroup(string.Empty, elements);
        thumbnailContainer.AddGroup(group);
        thumbnailContainer.InterElementSpacing = new Vector2(10, 18);
        thumbnailContainer.ElementHoverCallback = new SVGUIGroupContainerView.ElementStateDelegate(OnThumbnailHover);
        thumbnailContainer.ElementSelectionCallback = new SVGUIGroupContainerView.ElementStateDelegate(OnThumbnailSelected);
        thumbnailContainer.Title = "Inner Tube - Select a Pack";
        thumbnailContainer.AllowHorizontalScrolling = false;

        // The tool tip setup matches the Environments page: half-second fades, a 0.3 second wait,
        // a fixed offset from the thumbnail, and MaxWidth used as a fixed width.
        GameObject toolTipObject = new GameObject("ToolTip Object");
        toolTipObject.AddComponent("ToolTip");
        toolTip = (ToolTip)toolTipObject.GetComponent("ToolTip");
        toolTip.FadeInTime = 0.5f;
        toolTip.FadeOutTime = 0.5f;
        toolTip.TimeToWaitBeforeDisplay = 0.3f;
        toolTip.HidesIfHoveringOverTheTrackedArea = false;
        toolTip.FollowsMouseCursor = false;
        toolTip.UseMaxWidthAsFixed = true;
    }

    /// <summary>
    /// Lays out this page.
    /// </summary>
    public override void LayoutPage()
    {
        //Text and box to be on left side of pager area:
        string strLeftBarText = "Choose a Inner Tube Pack from the thumbnails to the right.\n\nScroll down for more packs.";

        MainMenuLayout.instance.SetLeftBarLabel(strLeftBarText);

        thumbnailContainer.Frame = mainContentRect;
    }

    /// <summary>
    /// Draws the GUI for the page
    /// </summary>
    public override void PassOnGUIPage()
    {
        // This runs before the container draws on every pass, so the tool tip starts each pass
        // switched off whenever the GUI is disabled.
        toolTip.enabled = GUI.enabled;

        thumbnailContainer.PassOnGUI();
    }

    /// <summary>
    /// Handles the thumbnail hover event.
    /// </summary>
    /// <param name="element">Element.</param>
    protected void OnThumbnailHover(TeldeTix.Mobile.GUIElement element)
    {
        // A null element means no thumbnail is hovered, so the tool tip is then switched off.
        if (null != element)
        {
            if (!toolTip.enabled)
            {
                toolTip.enabled = true;
            }

            // Only the visible part of the thumbnail is tracked, so the area matches what is on
            // screen after scrolling.
            Rect visibleAreaOnScreen = thumbnailContainer.GetVisibleScreenRect(element);

            toolTip.AreaToTrack = visibleAreaOnScreen;

            if (!toolTip.FollowsMouseCursor)
            {
                toolTip.MaxWidth = element.Frame.width;
                var visibleRect = thumbnailContainer.GetVisibleRect(element);
                // The offset subtracts the thumbnail height that is not visible from the title's
                // y. With a frame 120 high, 90 visible and TitleRect.y of 100, the offset is 100 -
                // 30 = 70. Every element here is a MediaThumbnail, so the cast holds.
                toolTip.OffsetRelativeToTheTrackedAreaOrigin = new Vector2(0, ((MediaThumbnail)element).TitleRect.y - (element.Frame.height - visibleRect.height));
            }

            // The text is read from Unity's GUI.tooltip for the current GUI pass, not from the
            // ThumbData entry.
            toolTip.Text = GUI.tooltip;
        }
        else if (toolTip.enabled)
        {
            toolTip.enabled = false;
        }
    }

    /// <summary>
    /// Handles the thumbnail selected event.
    /// </summary>
    /// <param name="element">Element.</param>
    protected void OnThumbnailSelected(TeldeTix.Mobile.GUIElement element)
    {
    }
}
