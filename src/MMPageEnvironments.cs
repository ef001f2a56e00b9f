/*
 * Builds the Environments menu page. InitPage turns each non-separator item of the client's
 * "Environments" training category into a MediaThumbnail, pairs it by position with a thumbnail
 * path and tool tip text from the static tables, and loads the thumbnails into a container that
 * scrolls only vertically. LayoutPage places the container in the main content rect and sets the
 * left bar label, and PassOnGUIPage draws it each GUI pass. The container calls OnThumbnailHover,
 * which positions and shows a ToolTip component over the hovered thumbnail. toolTip stays null
 * until InitPage runs, so InitPage must come before drawing or hover handling.
 */
using UnityEngine;
using static Game;
using TeldeTix;
using TeldeTix.Mobile;
using TrainingCategoryItem = SVClient.TrainingCategoryItem;


/// <summary>
/// The Environments page.
/// </summary>
public class MMPageEnvironments : MMPageBase
{

    /// <summary>
    /// The thumbnails textures.
    /// </summary>
    private static readonly string[] thumbsTextures = new string[]
    {
        "thumbs/breath_spirals", "thumbs/shape_shifter", "thumbs/StreamingWater", "thumbs/FloralPattern", "thumbs/RowboatSunset", "thumbs/RedPlasma", "thumbs/DNAMetal",
"thumbs/CloudsVideo", "thumbs/TropicalOcean", "thumbs/audio", "thumbs/audio", "thumbs/audio", "thumbs/audio", "thumbs/audio"
 
    };

    /// <summary>
    /// The tool tip text.
    /// </summary>
    private static readonly string[] toolTipText = new string[]
    {
        "The particles move up as you breathe in and your heart rate increases, and move down as you exhale and your heart rate slows. High coherence will expand the disc you see into spiraling waves.",
	"Increase coherence to brighten the shape. Maintain coherence to see the shape shift into a new form.",
	"Increase coherence to make the stream appear. Exhale, lowering your heart rate, to bring a rich blue color to the stream. Breathe regularly and watch the colors change with your breathing.",
	"Keep an artistic vine growing and moving through colorful textures and spaces - all you need to do is breathe easily (use the pacer if you'd like) to increase coherence, moving the slider at the bottom right through the blue and toward the green.",
	"Bring in the tide with your mind! The ocean waves will roll in and lap the shore as you increase coherence and move the slider at the bottom right of the screen through the blue and toward the green region.",
	"Make undulating red plasma appear by maintaining coherence. Slow the plasma by dropping your heart rate.",
	"Increase coherence to make the waves turn blue in color.",
	"Increase coherence to make the clouds move.",
        "Increase coherence to make the wind blow and to hear the waves.",
        "Close your eyes and relax into your chair. Increase coherence to increase the volume.",
        "Close your eyes and relax into your chair. Increase coherence to increase the volume.",
        "Close your eyes and relax into your chair. Increase coherence to increase the volume.",
        "Close your eyes and relax into your chair. Increase coherence to increase the volume.",
        "Increase coherence to slow the clicks. Fast clicks are a warning sign! Leave this running in the background while you listen to some music or watch a movie. Keep the clicks slow. If the clicks speed up remember to relax."
        
    };    
    
    
    public MMPageEnvironments() : base()
    {
    }

    /// <summary>
    /// The main content container view.
    /// </summary>
    protected SVGUIGroupContainerView thumbnailContainer = new SVGUIGroupContainerView();

    /// <summary>
    /// The tool tip.
    /// </summary>
    protected ToolTip toolTip = null;

    /// <summary>
    /// Initialises this page.
    /// </summary>
    public override void InitPage(MainMenuNav.MMPage page)
    {
        Debug.Log("InitPage MainMenu");

        // The array length assumes that exactly SeparatorItemCount items equal SeparatorItem, so
        // every other item gets one slot.
        ITrainingCategory category = SVClient.instance.FindCategory("Environments");
        TeldeTix.Mobile.GUIElement[] elements = new TeldeTix.Mobile.GUIElement[category.ItemCount - category.SeparatorItemCount];

        // i walks every category item, but element counts only the thumbnails made, so both tables
        // are indexed by thumbnail position. For items [A, separator, B], B is element 1 and gets
        // the second texture and tip.
        for (int i = 0, element = 0; i < category.ItemCount; ++i)
        {
            ITrainingCategoryItem categoryItem = category.GetItemAt(i);
            // Separators are found by reference comparison with the category's SeparatorItem, and
            // they get no thumbnail.
            if (categoryItem == category.SeparatorItem)
            {
                continue;
            }

            // The index is clamped to the last entry, so element 14 onward reuses "thumbs/audio"
            // instead of indexing past the table.
            string thumbUrl = thumbsTextures[Mathf.Min(element, thumbsTextures.Length - 1)];

            // Past the fourteen tip texts, a thumbnail gets an empty tip rather than reusing the
            // last one.
            string tipText = string.Empty;
            if (element < toolTipText.Length)
            {
                tipText = toolTipText[element];
            }

            // The cast requires each non-separator item to be an SVClient.TrainingCategoryItem,
            // and CalibrationAllowed is set for every thumbnail.
            elements[element] = new MediaThumbnail(new Parameters<TrainingCategoryItem>() { Data = (TrainingCategoryItem)categoryItem, CalibrationAllowed = true, }, categoryItem.UserFriendlyName, thumbUrl, tipText);
            ++element;
        }

        thumbnailContainer.AddElements(elements);
        thumbnailContainer.InterElementSpacing = new Vector2(10, 18);
        thumbnailContainer.ElementHoverCallback = new SVGUIGroupContainerView.ElementStateDelegate(OnThumbnailHover);
        thumbnailContainer.ElementSelectionCallback = new SVGUIGroupContainerView.ElementStateDelegate(OnThumbnailSelected);
            thumbnailContainer.Title = "Environments. Select an Effect or Video Clip";
            thumbnailContainer.AllowHorizontalScrolling = false;

        // The tool tip lives on its own new GameObject and is added and fetched by type name. It
        // fades in and out over half a second after a 0.3 second wait, keeps a fixed offset from
        // the hovered thumbnail instead of following the cursor, and treats MaxWidth as a fixed
        // width.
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
        string strLeftBarText = "Choose an effect or video clip from the the thumbnails to the right.\n\nScroll down for more effects and clips.";

        MainMenuLayout.instance.SetLeftBarLabel(strLeftBarText);

        // mainContentRect comes from MMPageBase, and the container takes it as its frame on every
        // layout.
        thumbnailContainer.Frame = mainContentRect;
    }

    /// <summary>
    /// Draws the GUI for the page
    /// </summary>
    public override void PassOnGUIPage()
    {
        // This runs on every pass before the container draws, so the tool tip starts each pass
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

            // Only the on-screen visible part of the thumbnail is tracked, so a thumbnail partly
            // scrolled out of view gets an area matching what is shown.
            Rect visibleAreaOnScreen = thumbnailContainer.GetVisibleScreenRect(element);

            toolTip.AreaToTrack = visibleAreaOnScreen;

            if (!toolTip.FollowsMouseCursor)
            {
                toolTip.MaxWidth = element.Frame.width;
                var visibleRect = thumbnailContainer.GetVisibleRect(element);
                // The vertical offset is the title's y minus the thumbnail height that is not
                // visible. With a frame 200 high, 150 visible and TitleRect.y of 170, the offset
                // is 170 - 50 = 120. The cast holds because InitPage adds only MediaThumbnail
                // elements.
                toolTip.OffsetRelativeToTheTrackedAreaOrigin = new Vector2(0, ((MediaThumbnail)element).TitleRect.y - (element.Frame.height - visibleRect.height));
            }

            // The text comes from Unity's GUI.tooltip for the current GUI pass, not from the
            // element's own data.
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
