/*
 * Shows a Show/Hide toggle button that collapses or restores a BottomGraphsManager's graph panel
 * and places itself next to that panel. The toggle's Off side means the graphs are shown and the
 * On side means they are hidden; InitializeToggleButtonState brings the button into line with the
 * manager's current height and enabled flag. Hide and restore both change the manager with its
 * events unsubscribed, because the manager's change events call back into
 * InitializeToggleButtonState. Layout is lazy: padding or state changes set needsLayout, and the
 * next OnGUI or GUIRect read recomputes the position.
 */
using UnityEngine;
using TeldeTix.Mobile;

[AddComponentMenu("TeldeTix/Mobile/GUI/Misc/Show-Hide Bottom Graphs Button")]
public class ShowHideBottomGraphsButton : MonoBehaviour {

  #region state

  private BottomGraphsManager bottomGraphsManager = null;
  /// <summary>
  /// Starts in the Off state, which this class treats as graphs visible.
  /// </summary>
  private ToggleButton toggleButton = new ToggleButton(false);
  private float rightPadding = 0.0f;
  private float topPadding = 0.0f;
  private float bottomPadding = 0.0f;
  private bool needsLayout = true;
  private bool visible = true;

  #endregion
  #region public events

  // Delegate for the event that is fired after the bottom graphs are shown or hidden.
  public delegate void BottomGraphsVisibilityChangedDelegate(ShowHideBottomGraphsButton sender);

  // Event that's fired after the bottom graphs are shown or hidden.
  public event BottomGraphsVisibilityChangedDelegate BottomGraphsVisibilityChanged;

  #endregion
  #region property interface

  public bool ShowHideButtonVisible
  {
    get { return visible; }
    set { visible = value; }
  }

  /// <summary>
  /// True for Off or FromOnToOff. Setting a new value toggles the button and then runs the matching
  /// restore or hide; setting the current value does nothing.
  /// </summary>
  public bool BottomGraphsVisible
  {
    get {
      return ((toggleButton.ToggleState == ToggleButton.ToggleStateType.Off) ||
              (toggleButton.ToggleState == ToggleButton.ToggleStateType.FromOnToOff));
    }
    set {
      bool currentValue = this.BottomGraphsVisible;
      if (currentValue == value) {
        return;
      }
      toggleButton.Toggle();
      if (value == true) {
        RestoreBottomGraphs();
      } else {
        HideBottomGraphs();
      }
    }
  }

  public BottomGraphsManager BottomGraphsManager
  {
    get { return bottomGraphsManager; }
    set {
      bottomGraphsManager = value;
      InitializeToggleButtonState();
    }
  }

  /// <summary>
  /// Hides the button while no manager is set. A manager that is enabled with any height above zero
  /// is snapped to full height and titled "Hide". Anything else is collapsed to zero height and
  /// disabled. The toggle is flipped only when it sits on the wrong side, so calling this twice
  /// leaves it unchanged.
  /// </summary>
  private void InitializeToggleButtonState()
  {
    toggleButton.Visible = (bottomGraphsManager != null);
    if (bottomGraphsManager != null) {
      // The height and enabled writes below would raise the manager's change events, whose
      // handlers call this method again.
      DisableEvents();
      if (bottomGraphsManager.VisibleHeightPercent > 0.0f &&
          bottomGraphsManager.enabled) {
        toggleButton.Title = "Hide";
        bottomGraphsManager.VisibleHeightPercent = 1.0f;
        if (toggleButton.ToggleState ==  ToggleButton.ToggleStateType.On ||
            toggleButton.ToggleState ==  ToggleButton.ToggleStateType.FromOffToOn) {
          toggleButton.Toggle();
        }
      } else {
        toggleButton.Title = "Show";
        bottomGraphsManager.VisibleHeightPercent = 0.0f;
        bottomGraphsManager.enabled = false;
        if (toggleButton.ToggleState == ToggleButton.ToggleStateType.Off ||
            toggleButton.ToggleState == ToggleButton.ToggleStateType.FromOnToOff) {
          toggleButton.Toggle();
        }
      }
      // Subscribing only after the earlier unsubscribe keeps each handler attached once, even when
      // this runs repeatedly.
      EnableEvents();
    }
    needsLayout = true;
  }

  #endregion
  #region monobehavior

  void Awake()
  {
    toggleButton.ButtonKind = ToggleButton.Kind.UpDown;
    toggleButton.FontSize = TeldeTix.Screen.AdjustFontSize(8);
    InitializeToggleButtonState();
  }

  void OnGUI()
  {
    if (!visible) {
      return;
    }
    
    // Lower than the slider's 301.
    GUI.depth = 300;
    if (needsLayout && bottomGraphsManager != null) {
      OnBottomGraphsLayoutChanged(bottomGraphsManager);
    }

    // ContentColor is nullable; without it the current GUI color is left as it is.
    if (bottomGraphsManager != null && bottomGraphsManager.ContentColor != null) {
        GUI.color = (Color)bottomGraphsManager.ContentColor;
    }

    toggleButton.OnGUI();
    // A transitional state, read after the button's own GUI pass, triggers the matching action:
    // moving toward Off shows the graphs and moving toward On hides them.
    switch (toggleButton.ToggleState) {
      case ToggleButton.ToggleStateType.FromOnToOff:
        RestoreBottomGraphs();
        break;
      case ToggleButton.ToggleStateType.FromOffToOn:
        HideBottomGraphs();
        break;
    }
  }

  #endregion
  #region public interface

  public void HideBottomGraphs()
  {
    // Handlers are detached while the manager is changed, so the height and enabled writes do not
    // call InitializeToggleButtonState in the middle of this work.
    needsLayout = true;
    DisableEvents();
    toggleButton.Title = "Show";
    bottomGraphsManager.ClearLineGraphs();
    bottomGraphsManager.VisibleHeightPercent = 0.0f;
    bottomGraphsManager.enabled = false;
    EnableEvents();

    // Listeners are told only after the manager is updated and its handlers are attached again.
    if (BottomGraphsVisibilityChanged != null) {
      BottomGraphsVisibilityChanged(this);
    }
  }

  public void RestoreBottomGraphs()
  {
    needsLayout = true;
    DisableEvents();
    toggleButton.Title = "Hide";
    bottomGraphsManager.VisibleHeightPercent = 1.0f;
    bottomGraphsManager.enabled = true;
    EnableEvents();

    if (BottomGraphsVisibilityChanged != null) {
      BottomGraphsVisibilityChanged(this);
    }
  }

  #endregion
  #region implementation

  /// <summary>
  /// Both branches give the button a frame first and then read Bounds, so the size used for
  /// placement is the one the button reports for that frame.
  /// </summary>
  private void OnBottomGraphsLayoutChanged(BottomGraphsManager sender)
  {
    needsLayout = false;
    Rect r = new Rect();
    Rect vacantArea;
    // While collapsed, the button sits in the bottom-right corner of the screen, inset by the
    // right and bottom padding.
    if (BottomGraphsVisible == false) {
      r.width = TeldeTix.Screen.Width;
      r.height = TeldeTix.Screen.Height;
      toggleButton.Frame = r;
      r.width = toggleButton.Bounds.width;
      r.height = toggleButton.Bounds.height;
      r.x = TeldeTix.Screen.Width - rightPadding - r.width;
      r.y = TeldeTix.Screen.Height - bottomPadding - r.height;
    } else {
      vacantArea = bottomGraphsManager.SliderGraphVacantAreaScreenRect;
      // Flips y from bottom-up to top-down screen coordinates.
      vacantArea.y = TeldeTix.Screen.Height - vacantArea.yMax;

      Rect guiRect = bottomGraphsManager.GUIRect;
      // Height is the vacant height minus top and bottom padding, but at least 2.25 mm. A vacant
      // height of 100 px with 10 px paddings gives 80 px, unless 2.25 mm converts to more pixels
      // than that.
      r.size = new Vector2(
        guiRect.width - rightPadding,
        Mathf.Max(
          TeldeTix.Screen.MillimetersToPixels(2.25f),
          vacantArea.height - topPadding - bottomPadding));
      toggleButton.Frame = r;
      r.width = toggleButton.Bounds.width;
      r.height = toggleButton.Bounds.height;
      // Right-aligned to the manager's GUI rect and dropped topPadding below the top of the vacant
      // area.
      r.x = bottomGraphsManager.GUIRect.xMax - rightPadding - r.width;
      r.y = vacantArea.y + topPadding;
    }
    toggleButton.Position = r.position;
  }

  private void OnBottomGraphsVisibleHeightPercentChanged(BottomGraphsManager sender)
  {
    InitializeToggleButtonState();
  }

  private void OnBottomGraphsEnablednessChanged(BottomGraphsManager sender)
  {
    InitializeToggleButtonState();
  }

  private void EnableEvents()
  {
    if (bottomGraphsManager != null) {
      bottomGraphsManager.LayoutChanged +=
        OnBottomGraphsLayoutChanged;
      bottomGraphsManager.VisibleHeightPercentChanged +=
        OnBottomGraphsVisibleHeightPercentChanged;
      bottomGraphsManager.EnablednessChanged +=
        OnBottomGraphsEnablednessChanged;
    }
  }

  private void DisableEvents()
  {
    if (bottomGraphsManager != null) {
      bottomGraphsManager.LayoutChanged -=
        OnBottomGraphsLayoutChanged;
      bottomGraphsManager.VisibleHeightPercentChanged -=
        OnBottomGraphsVisibleHeightPercentChanged;
      bottomGraphsManager.EnablednessChanged -=
        OnBottomGraphsEnablednessChanged;
    }
  }

  /// <summary>
  /// Detaches from the manager so its events no longer reach this component.
  /// </summary>
  void OnDestroy()
  {
    DisableEvents();
  }

  #endregion
  #region value types

  // value types

  public float RightPadding
  {
    get { return rightPadding; }
    set {
      // Approximately skips relayout for differences within float tolerance.
      if (Mathf.Approximately(rightPadding, value)) {
        return;
      }
      rightPadding = value;
      needsLayout = true;
    }
  }

  public float TopPadding
  {
    get { return topPadding; }
    set {
      if (Mathf.Approximately(topPadding, value)) {
        return;
      }
      topPadding = value;
      needsLayout = true;
    }
  }

  public float BottomPadding
  {
    get { return bottomPadding; }
    set {
      if (Mathf.Approximately(bottomPadding, value)) {
        return;
      }
      bottomPadding = value;
      needsLayout = true;
    }
  }

  /// <summary>
  /// Runs any pending layout first. Returns an all-zero rect while the button is hidden, which
  /// happens when no manager is set.
  /// </summary>
  public Rect GUIRect
  {
    get {
      Rect rect = new Rect();
      if (needsLayout && bottomGraphsManager != null) {
        OnBottomGraphsLayoutChanged(bottomGraphsManager);
      }
      if (toggleButton.Visible) {
        rect.position = toggleButton.Position;
        rect.size = toggleButton.Bounds.size;
      }
      return rect;
    }
  }

  #endregion
}
