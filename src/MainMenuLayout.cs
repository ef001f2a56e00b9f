/*
 * Lays out and draws the main menu screen: a left navigation bar, an optional bottom navigation
 * bar, page backgrounds and the current page's content. Awake keeps a single instance, and Start
 * resets shared GUI state and requests layout. Update polls the screen size, forwards updates to
 * MainMenuNav and shows or hides a calibration status dialog. Layout is deferred: LayoutAll and
 * SetNeedsLayout only set guiNeedsLayout, and the next OnGUI runs LayoutGUI. LayoutGUI computes
 * the rectangles, assigns frames to the factory components and passes the content areas to
 * MainMenuNav, after which OnGUI draws everything in a fixed order.
 */
using System;
using UnityEngine;
using TeldeTix;
using TeldeTix.Mobile;

public class MainMenuLayout : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake; any later copy removes itself.
    /// </summary>
    public static MainMenuLayout instance;
    public GUIStyle Style;

    /// <summary>
    /// Read and cleared only inside OnGUI, so rectangles are recomputed at most once per OnGUI call
    /// and only after a request.
    /// </summary>
    private bool guiNeedsLayout = false;

    // The proportion of screen covered by the left navigation bar
    private float leftBarPercentX = .27f;
    // The proportion of screen covered by the bottom nav bar
    private float bottomBarPercentY = .065f;

    private Rect leftBarRect = new Rect(0, 0, 0, 0);
    private Rect bottomBarRect = new Rect(0, 0, 0, 0);
    private Rect mainBackgroundRect = new Rect(0, 0, 0, 0);
    private Rect mainRect = new Rect(0, 0, 0, 0);

    // Cached source resolution for when it changes and we can't track it 
    // via change event.
    private int screenWidth     = TeldeTix.Screen.Width;
    /// <summary>
    /// Cached at construction and compared in each Update, so a resolution change triggers
    /// LayoutAll even without a resize event.
    /// </summary>
    private int screenHeight    = TeldeTix.Screen.Height;

    /// <summary>
    /// Reused every frame: Update re-initialises it while the calibration condition holds and hides
    /// it otherwise.
    /// </summary>
    DialogWindow statusAlertWnd = new DialogWindow();

    #region Unity
    void Start()
    {
        var version = TeldeTix.Project.Config.CurrentVersion.Value;

        SessionReview.Clear();
        GUIUtilities.Instance.Reset();
        
        // Window metrics are refreshed before LayoutAll, which itself only flags layout; frames
        // are first computed in the next OnGUI.
        WindowLayout.OnWindowResize();
        FontScale();
        LayoutAll();

        MainMenuNav.instance.Init();
        // Update overwrites this flag every frame, so the value set here only holds until the
        // first Update.
        MainMenuNav.instance.Enabled = true;
    }

    void Awake()
    {
        if (instance != null)
        {
            Debug.Log("Destroying duplicate MainMenuLayout");
            // Destroy(this) removes only this component, not its GameObject, and the early return
            // keeps instance pointing at the first copy.
            Destroy(this);
            return;
        }

        instance = this;
    }

    // Update is called once per frame
    void Update()
    {
        if (screenWidth != TeldeTix.Screen.Width || screenHeight != TeldeTix.Screen.Height)
        {
            screenWidth = TeldeTix.Screen.Width;
            screenHeight = TeldeTix.Screen.Height;
            LayoutAll();
        }
        
        MainMenuNav.instance.PassUpdate();

        // The dialog appears only when all five conditions hold: the pausing status equals -1, the
        // status is not from finger sensors, and its text contains the case-sensitive fragment
        // "calibrat" (matching "calibrating" or "calibration"). The main menu page must also be
        // shown, with no modal open.
        if (StatusAlert.GetStatusAsPausing() == -1 &&
           !StatusAlert.IsFromFingerSensors() && StatusAlert.GetStatusString().Contains("calibrat") &&
            MainMenuNav.instance.GetCurrentPage() == MainMenuNav.MMPage.MainMenu &&
           !TeldeTix.Mobile.GUIUtilities.Instance.IsModal)
        {
            // Init and Build run on every frame the condition holds, so the device and status text
            // stay current, and navigation stays disabled meanwhile.
            statusAlertWnd.Init(mainRect, StatusAlert.GetDeviceString(), StatusAlert.GetStatusString(), true, DialogWindow.Type.NoButtons);
            statusAlertWnd.Build();
            statusAlertWnd.ShowWindow(true);

            statusAlertWnd.IsStatusAlert = true;
            MainMenuNav.instance.Enabled = false;
        }
        else
        {
            // Otherwise navigation is re-enabled every frame, overriding any other code that
            // disabled MainMenuNav.
            statusAlertWnd.ShowWindow(false);
            statusAlertWnd.IsStatusAlert = false;
            MainMenuNav.instance.Enabled = true;
        }
    }

    void LayoutGUI()
    {
        // Example: with a standard size of 1000x600 and no extra height, the left bar is 270 wide
        // and 600 tall. A bottom bar with content is 0.065*600 = 39 tall, and the main rect
        // becomes 730x561.
        int extraHeight      = WindowLayout.GetExtraHeight();

        int standardWidth    = WindowLayout.GetStandardWidth();
        int standardHeight   = WindowLayout.GetStandardHeight();

        // Left Nav Bar
        leftBarRect   = new Rect(0, 0, leftBarPercentX * (float)standardWidth, standardHeight + extraHeight);

        // Bottom Nav Bar - may not be used
        float bottomBarHeight = MMComponentFactory.Instance.ExternalNavigationBar.HasContent ? (bottomBarPercentY * standardHeight) : 0;
        // The height is 0 when the external bar has no content, which leaves the main area at full
        // height. The bar's x, y and width use the actual screen size, while its height uses the
        // standard height.
        bottomBarRect = new Rect(leftBarRect.width, TeldeTix.Screen.Height - bottomBarHeight, TeldeTix.Screen.Width - leftBarRect.width, bottomBarHeight);

        // Main Background (where custom content is placed)

        mainBackgroundRect = new Rect(leftBarRect.width, 0, TeldeTix.Screen.Width - leftBarRect.width, TeldeTix.Screen.Height);

        // If the MoreInfoReview page, then we want the 
        // background to cover the entire screen including the side nav bar
        if (MainMenuNav.instance.moreInfoReviewPage)
        {
            // The left bar rect is still computed, but OnGUI skips drawing both bars on this page.
            mainBackgroundRect = new Rect(0, 0, TeldeTix.Screen.Width, TeldeTix.Screen.Height);
        }
        
        // Main Rect
        float mainWidth = standardWidth - leftBarRect.width;
        float mainHeight = standardHeight - bottomBarRect.height;

        mainRect = new Rect(0, 0, mainWidth, mainHeight);

        // This is the background area minus the bottom bar; MainMenuNav receives it, not
        // mainBackgroundRect, as the page background.
        Rect _mainBackgroundRect = new Rect(mainBackgroundRect.x, mainBackgroundRect.y, mainBackgroundRect.width, TeldeTix.Screen.Height - bottomBarRect.height);
        // CenterCenter places the standard-sized content rect in the middle of the background
        // region above the bottom bar.
        mainRect = Calc.AlignRectInRect(mainRect,
                                        new Rect(mainBackgroundRect.x,
                                                mainBackgroundRect.y,
                                                mainBackgroundRect.width,
                                                mainBackgroundRect.height - bottomBarHeight),
                                        Calc.Align.CenterCenter, new Vector2(0, 0), true);

        // Adjust Frames for global elements

        // Left bar
        Vector2 size = MMComponentFactory.Instance.NavigationBar.GetSizeThatFits(new Vector2(leftBarRect.width, TeldeTix.Screen.Height));
        // Each bar's frame uses the size the bar reports it needs within the allotted space, not
        // the allotted rect itself.
        MMComponentFactory.Instance.NavigationBar.Frame = new Rect(0, 0, size.x, size.y);

        // Bottom bar
        size = MMComponentFactory.Instance.ExternalNavigationBar.GetSizeThatFits(new Vector2(mainBackgroundRect.width, bottomBarRect.height));
        MMComponentFactory.Instance.ExternalNavigationBar.Frame = new Rect(mainBackgroundRect.x, bottomBarRect.y, size.x, size.y);

        // Content Background
        MMComponentFactory.Instance.PageBackground.Frame = mainBackgroundRect;

        // Background
        MMComponentFactory.Instance.Background.Frame = new Rect(0, 0, TeldeTix.Screen.Width, TeldeTix.Screen.Height);

        // Now show pages 

        // Content
        MainMenuNav.instance.LayoutAll(
            mainRect,
            _mainBackgroundRect
        );

    }

    public void SetLeftBarLabel(string txt)
    {
        MMComponentFactory.Instance.NavigationBar.Text = txt;
    }

    public void SetLeftBarCaption(string txt)
    {
        MMComponentFactory.Instance.NavigationBar.Caption = txt;
    }

    void OnGUI()
    {
        TeldeTix.Screen.GUI.LoadPixelMatrix();

        if (guiNeedsLayout)
        {
            // Layout runs here rather than in Update or LayoutAll, so a request takes effect on
            // the next OnGUI call.
            LayoutGUI();
            guiNeedsLayout = false;
        }

        //GUI.enabled checked for modal windows to disable main menu nav
        GUI.enabled = !GUIUtilities.Instance.IsModal;
        statusAlertWnd.GUIWindow();
        
        // Background
        MMComponentFactory.Instance.Background.OnGUI();

        // Content Background
        MMComponentFactory.Instance.PageBackground.OnGUI();

        // Left Nav Bar
        if (!MainMenuNav.instance.moreInfoReviewPage)
        {
            // The nav bar's Enabled mirrors the modal state, but the bar is drawn with GUI.enabled
            // set to MainMenuNav.Ready. The saved value is then restored so the rest of OnGUI
            // follows the modal state again.
            bool savedGUIEnabled = GUI.enabled;

            MMComponentFactory.Instance.NavigationBar.Enabled = GUI.enabled;

            GUI.enabled = MainMenuNav.instance.Ready;
            MMComponentFactory.Instance.NavigationBar.OnGUI();
            GUI.enabled = savedGUIEnabled;

            // The bottom bar is drawn only when no modal window is open.
            if (GUI.enabled)
            {
                // AcceptsUserInput is driven by the page's input lock only for this draw and
                // restored afterwards; with no page object it is left unchanged.
                bool savedEnableUserInput = MMComponentFactory.Instance.ExternalNavigationBar.AcceptsUserInput;

                MMPageBase page = MMComponentFactory.Instance.PageObject;
                if (page != null)
                {
                    MMComponentFactory.Instance.ExternalNavigationBar.AcceptsUserInput = !page.UserInputLocked;
                }

                // Bottom Nav Bar
                MMComponentFactory.Instance.ExternalNavigationBar.OnGUI();

                if (page != null)
                {
                    MMComponentFactory.Instance.ExternalNavigationBar.AcceptsUserInput = savedEnableUserInput;
                }
            }
        }

        // Content
        MainMenuNav.instance.PassOnGUI();
    }

    void FontScale()
    {
    }

    int GetFontSizeFloor(int fontSize)
    {
        return 14;
    }

    #endregion

    public void SetNeedsLayout()
    {
        // Requests a recompute without refreshing window metrics, unlike LayoutAll.
        guiNeedsLayout = true;
    }

    // Public interface to implement the resize of the GUI
    public void LayoutAll()
    {
        // Refreshes window metrics right away but only flags the rectangles, which are rebuilt in
        // the next OnGUI.
        WindowLayout.OnWindowResize();
        guiNeedsLayout = true;
    }

    void OnApplicationPause(bool pauseStatus)
    {
        // Only pausing dismisses the external bar; resuming does nothing here.
        if (pauseStatus)
            MMComponentFactory.Instance.DismissExternalNavigationBar();
    }
}
