/*
 * Builds a main-menu page of thumbnails, one per non-separator item in the "MiniGames" training
 * category, and shows a description tool tip over whichever thumbnail is hovered. InitPage fills
 * the thumbnail container and creates the tool tip object. LayoutPage sizes the container to the
 * page's main content area. Each GUI pass goes through PassOnGUIPage to the container, and
 * OnThumbnailHover, registered as the container's hover callback, moves the shared tool tip onto
 * the hovered element.
 */
using UnityEngine;
using TeldeTix.Mobile;
using TrainingCategoryItem = SVClient.TrainingCategoryItem;
using static Game;
using GUIElement = TeldeTix.Mobile.GUIElement;

public class MMPageMiniGames : MMPageBase
{
    /// <summary>
    /// Created in InitPage, so the GUI and hover methods expect InitPage to have run first.
    /// </summary>
    protected ToolTip toolTip;
    protected SVGUIGroupContainerView thumbnailContainer = new SVGUIGroupContainerView();

    public MMPageMiniGames()
    {
    }

    /// <summary>
    /// Parallel to toolTipText: the thumbnail built for the j-th non-separator item takes entry j
    /// of both arrays.
    /// </summary>
    private static readonly string[] thumbsTextures = {
		"thumbs/HyacinthFlower",
		"thumbs/Sunrise",
		"thumbs/CityAtNight",
		"thumbs/HomeBuilding",
		"thumbs/TreeSeasons",
		"thumbs/SpaceShuttle"
	};

	private static readonly string[] toolTipText = {
		"Increase coherence to make a gorgeous hyacinth bloom and wow you with its showy ultramarine flowers. Once your hyacinth has bloomed, the game will repeat from the beginning, and you will see an increased Play Count at the top right of the screen every time you play it through.",
		"Increase coherence - use the breath pacer if you wish - to power the sunrise, raising the sun from the horizon into the sky. When you're successful, the game will repeat from the beginning and you will see an increased Play Count at the top right every time you play this game through.",
		"Increase coherence to enjoy navigating through a twinkling and busy cityscape. Once you have completed the tour, the game will repeat from the beginning, and you will see an increased Play Count at the top right of the screen every time you play it through.",
		"Use your breath to increase coherence and build a dream house from the ground up. Begin from scratch in the morning, and by maintaining coherence, you'll be able to park in your own garage at nightfall. Once you have built your house, the game will repeat from the beginning, and you will see an increased Play Count at the top right of the screen every time you play it through and park your car.",
		"It's spring! To move through the year, increase coherence using breathing and other techniques. You'll enjoying spring showers, lush summer foliage, fall thunderstorms and the bare beauty of winter - if you relax enough! Once you have moved through all the seasons, the game will repeat from the beginning, and you will see an increased Play Count at the top right of the screen for every \"year\" you experience.",
		"Use your breath to complete your alien mission by maintaining coherence: The higher your coherence, the more quickly you'll find your way to the docking station in the mothership. Once your shuttle has docked successfully, the game will repeat from the beginning, and you will see an increased Play Count at the top right of the screen every time you play it through."
	};

    public override void InitPage(MainMenuNav.MMPage page)
    {
        UnityEngine.Debug.Log("InitPage MainMenu");
        TeldeTix.ITrainingCategory category = SVClient.instance.FindCategory("MiniGames");
        UnityEngine.Debug.Log(category.ItemCount - category.SeparatorItemCount);

        GUIElement[] elements = new GUIElement[category.ItemCount - category.SeparatorItemCount];
        // i walks every category item, while j advances only for non-separators, so separators
        // leave no gaps. With 8 items and 2 separators, elements has 6 slots and j runs 0..5. The
        // loop also stops once j reaches the length of thumbsTextures.
        for (int i = 0, j = 0; i < category.ItemCount && j < elements.Length && j < thumbsTextures.Length; ++i)
        {
            TeldeTix.ITrainingCategoryItem item = category.GetItemAt(i);
            if (item == category.SeparatorItem)
                continue; //ignore separators

            // Calibration is allowed for every mini game built here.
            elements[j] = new MediaThumbnail(
                 new Game.Parameters<TrainingCategoryItem>()
                 { Data = (TrainingCategoryItem)item, CalibrationAllowed = true },
                item.UserFriendlyName, thumbsTextures[j], toolTipText[j]);
            ++j;
        }

        thumbnailContainer.AddElements(elements);
        thumbnailContainer.InterElementSpacing = new Vector2(10, 18);
        thumbnailContainer.ElementHoverCallback = this.OnThumbnailHover;
        thumbnailContainer.ElementSelectionCallback = this.OnThumbnailSelected;
        thumbnailContainer.Title = "Mini Games. Select an Effect or Video Clip";
        thumbnailContainer.AllowHorizontalScrolling = false;

        // The tool tip lives on its own new GameObject and is found again by component name.
        GameObject go = new GameObject("ToolTip Object");
        go.AddComponent("ToolTip");
        toolTip = ((ToolTip)go.GetComponent("ToolTip"));
        toolTip.FadeInTime = 0.5f;
        toolTip.FadeOutTime = 0.5f;
        toolTip.TimeToWaitBeforeDisplay = 0.3f;
        toolTip.HidesIfHoveringOverTheTrackedArea = false;
        // With cursor following off, OnThumbnailHover always takes its repositioning branch.
        toolTip.FollowsMouseCursor = false;
        toolTip.UseMaxWidthAsFixed = true;
    }

    public override void LayoutPage()
    {
        string leftSideBarText = "Choose an effect or video clip from the the thumbnails to the right.\n\nScroll down for more effects and clips.";
        MainMenuLayout.instance.SetLeftBarLabel(leftSideBarText);
        // mainContentRect comes from MMPageBase, so the container follows the base page's layout.
        thumbnailContainer.Frame = mainContentRect;
    }

    public override void PassOnGUIPage()
    {
        ((MonoBehaviour)toolTip).enabled = GUI.enabled;
        thumbnailContainer.PassOnGUI(); // pass the OnGUI call to the container
    }

    protected void OnThumbnailHover(GUIElement element)
    {
        // A null element means nothing is hovered, and the tool tip is switched off.
        if (null != element) {
            // turn the tool tip on
            if (!((MonoBehaviour)toolTip).enabled)
                ((MonoBehaviour)toolTip).enabled = true;
            // show it for the element
            Rect rect = thumbnailContainer.GetVisibleScreenRect(element);
            // Tracks only the on-screen part of the thumbnail, so a partly scrolled-out thumbnail
            // gets a smaller area.
            toolTip.AreaToTrack = rect;
            // reposition the tool tip if it is not following the mouse cursor
            if (!toolTip.FollowsMouseCursor) {
                toolTip.MaxWidth = element.Frame.width;
                Rect elementVisibleRect = thumbnailContainer.GetVisibleRect(element);
                // Frame height minus visible height is the hidden amount, and it is subtracted
                // from the title's y. For example, with frame height 200, visible height 150 and
                // TitleRect.y 160, the offset is 160 - 50 = 110 from the tracked area's origin.
                toolTip.OffsetRelativeToTheTrackedAreaOrigin =
                    new Vector2(0f, (((MediaThumbnail)element).TitleRect.y - (element.Frame.height - elementVisibleRect.height)));
            }
            // GUI.tooltip is Unity's tool tip string from the current GUI pass, so the text comes
            // from whichever control set it.
            toolTip.Text = GUI.tooltip;
        }
        else { // no element is hovered over ..
            if (((MonoBehaviour)toolTip).enabled)
                ((MonoBehaviour)toolTip).enabled = false;
        }
    }

    protected void OnThumbnailSelected(GUIElement element)
    {
    }
}
