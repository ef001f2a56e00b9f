using UnityEngine;
using System;
using TeldeTix.Mobile;

public class GraphTrainingPageSmoothness : GraphTrainingPageBase {

  /// <summary>
  /// PlayerPrefs key for whether the heart-rate graph is shown; 1 means shown, and a missing key
  /// reads as 0, so the graph starts hidden.
  /// </summary>
  private const string BottomGraphVisibilityPrefName =
    "GraphTrainingScreen_HeartRateSmoothness_ShowBottomGraph";

  // Graph objects.
  private SmoothnessGraph smoothnessGraph;
  private HeartRateGraph heartRateGraph;

  // GUI-related.
  private ToggleButton toggleBottomGraphVisibilityButton =
    new ToggleButton(false);

  public GraphTrainingPageSmoothness() : base() {
    // Load background column channel set.
    string feedback = ActiveUser.instance.Feedback ==
        "SimpleHRV" ? "SimpleHRV" :
        "HRV";

    // The channel set is only loaded when the feedback class is active; "SimpleHRV" is kept for
    // that user setting, and any other value maps to "HRV".
    if (SVClient.instance.IsFeedbackClassActive(feedback)) {
      // Background column channel set...
      SVClient.instance.LoadFeedbackChannelSet(
          new TeldeTix.FeedbackChannelHandleSet(
              new TeldeTix.FeedbackChannelHandle(
                  feedback)));
    }

    // Smoothness graph GUI.
    GameObject smoothnessGraphObject =
        new GameObject("Heart Rate Smoothness Line Graph");
    GameObject lineGraphsObject =
        GameObject.Find("/GUI Layout/Line Graphs");

    smoothnessGraphObject.transform.parent = lineGraphsObject.transform;
    CreateCameraForTheGraph(smoothnessGraphObject);

    smoothnessGraphObject.AddComponent(
        "SmoothnessGraph");
    smoothnessGraph = (SmoothnessGraph)
        smoothnessGraphObject.GetComponent("SmoothnessGraph");
    smoothnessGraph.LabelText =
        TeldeTix.Project.Config.Current.SmoothnessWordingCapitalized;
    smoothnessGraph.DrawBorder = false;
    smoothnessGraph.ShowYAxisLabelsOnTheRight = true;

    smoothnessGraph.CommentsMinimalInterval = 1;
    smoothnessGraph.CommentsMinimalIntervalIsAbsolute = false;
    smoothnessGraph.CommentLineColor = new Color(
        0.905f, 0.807f, 0.286f, 1f);

    toggleBottomGraphVisibilityButton.ButtonKind =
        ToggleButton.Kind.UpDown;

    // Bottom graph GUI.
    heartRateGraph = HeartRateGraph.Create(
        lineGraphsObject, "Heart Rate Line Graph",
        HeartRateGraph.Measurement.Smooth);

    heartRateGraph.AxisMin = new Vector2(0f, 50f);
    heartRateGraph.AxisMax = new Vector2(120f, 90f);
    heartRateGraph.LabelText = "Heart Rate";
    heartRateGraph.DrawBorder = true;
    heartRateGraph.AxisLabelPrecision = new Vector2(2f, 0f);
    heartRateGraph.ShowYAxisLabelsOnTheRight = true;
    heartRateGraph.AutoAddsPauseMarkers = false;

    heartRateGraph.ToggleAutorangeButtonPercentHeight =
        heartRateGraph.ToggleAutorangeButtonPercentHeight * 1.3f;
    heartRateGraph.Visible =
        PlayerPrefs.GetInt(BottomGraphVisibilityPrefName, 0) > 0;
    UpdateToggleBottomGraphVisibilityButton();

    // Toggle toggle bottom graph visibility button back to normal state.
    if (!heartRateGraph.Visible) {
      // The button is created with its toggle state set to false; toggling it here when the graph
      // is hidden makes the next click report FromOnToOff, which shows the graph.
      toggleBottomGraphVisibilityButton.Toggle();
    }
  }

  protected override void LayoutPage() {
    // Start with entire screen rect.
    var rect = contentRect;

    // Padding.
    float padding = 0.015f * rect.height;
    rect.x += padding;
    rect.y += padding;
    rect.width -= 2 * padding;
    rect.height -= 2 * padding;

    // Internal rect.
    var graphRect = rect;

    // Show bottom graph?
    toggleBottomGraphVisibilityButton.AutoFitsByWidth = false;
    toggleBottomGraphVisibilityButton.AutoFitsByHeight = false;
    if (heartRateGraph.Visible) {
      if (heartRateGraph.HasToggleAutoRangeButton) {
        // Bottom graph has an autorange button, so we position our
        // show/hide bottom graph button to the left of it.

        // Preallocate half the space to our bottom graph.
        graphRect.height = (rect.height - padding) / 2;

        // Layout our bottom graph for this height.
        heartRateGraph.Layout(graphRect);

        // Position toggle bottom graph button to left of bottom graph button.
        var autorangeButtonCocoaFrame =
            Calc.RectToGUI(heartRateGraph.ToggleAutoRangeButtonFrame);
        var graphCocoaFrame = heartRateGraph.GraphRect;

        toggleBottomGraphVisibilityButton.AutoFitsByHeight = true;
        // The button spans from the graph's left edge up to the autorange button, on the same row
        // and at the same height.
        toggleBottomGraphVisibilityButton.Frame = new Rect(
            graphCocoaFrame.x, autorangeButtonCocoaFrame.y,
            autorangeButtonCocoaFrame.x - graphCocoaFrame.x,
            autorangeButtonCocoaFrame.height);

        // Move below bottom graph.
        graphRect.y += graphRect.height + padding;

      } else { // HasToggleAutorangeButton == false.
        // Bottom graph doesn't have an autorange button, so we position
        // below its horizontal rect and to the left.

        // Reserve space at top for our toggle bottom graph button.
        var maxBottomGraphHeightPercent = 0.08f;
        toggleBottomGraphVisibilityButton.Frame = new Rect(
            0, 0, rect.width, maxBottomGraphHeightPercent * rect.height);

        // Preallocate space for our bottom graph.
        graphRect.height =
            (rect.height - toggleBottomGraphVisibilityButton.Bounds.height -
              2 * padding) / 2;

        // Layout our bottom graph for this height.
        heartRateGraph.Layout(graphRect);

        // Position toggle bottom graph button.
        var graphCocoaFrame = heartRateGraph.GraphRect;
        // Position is measured from the screen bottom while GraphRect is top-down, so the y is
        // flipped through Screen.height.
        toggleBottomGraphVisibilityButton.Position =
            new Vector2(graphCocoaFrame.x,
                Screen.height - graphCocoaFrame.yMax - padding -
                  toggleBottomGraphVisibilityButton.Bounds.height);

        // Move below bottom graph...
        // ...or below toggle bottom graph button, whichever is farther down.
        graphRect.y = Mathf.Max(heartRateGraph.Frame.yMax,
          (Screen.height - toggleBottomGraphVisibilityButton.Position.y)) +
          padding;
      }
    } else { // heartRateGraph.Visible == false.
      // Position toggle bottom graph button just under top of page.
      float maxBottomGraphHeight =
          0.08f * rect.height;
      toggleBottomGraphVisibilityButton.Frame = new Rect(
          0, 0, rect.width, maxBottomGraphHeight);
      toggleBottomGraphVisibilityButton.Position = new Vector2(
          rect.x,
          Screen.height - rect.y -
            toggleBottomGraphVisibilityButton.Bounds.height);

      // Move our main graph below toggle bottom graph button.
      graphRect.y += padding + toggleBottomGraphVisibilityButton.Bounds.height;
    }

    // Layout our main graph.
    graphRect.height = rect.yMax - graphRect.y;
    smoothnessGraph.Layout(graphRect);

    // The heart-rate graph is laid out even when hidden, so its autorange button sits over the
    // main graph area instead of a stale place.
    if (!heartRateGraph.Visible) {
      // We layout our bottom graph anyway,
      // to hide it's autorange button off-screen.
      heartRateGraph.Layout(graphRect);
    }
  }

  private void UpdateToggleBottomGraphVisibilityButton() {
    if (heartRateGraph.Visible) {
      toggleBottomGraphVisibilityButton.Title = "Hide Heart Rate";
    } else {
      toggleBottomGraphVisibilityButton.Title = "Show Heart Rate";
    }
  }

  protected override void PassOnGUIPage() {
    bool relayout = false;
    toggleBottomGraphVisibilityButton.OnGUI();
    switch (toggleBottomGraphVisibilityButton.ToggleState) {
      // The states read inverted: FromOnToOff shows the heart-rate graph and FromOffToOn hides it,
      // matching the Toggle made in the constructor.
      case ToggleButton.ToggleStateType.FromOnToOff:
        relayout = true;
        heartRateGraph.Visible = true;
        UpdateToggleBottomGraphVisibilityButton();

        // Save is called right away so the choice survives a crash or kill before the next normal
        // save.
        PlayerPrefs.SetInt(BottomGraphVisibilityPrefName, 1);
        PlayerPrefs.Save();
        break;

      case ToggleButton.ToggleStateType.FromOffToOn:
        relayout = true;
        heartRateGraph.Visible = false;
        UpdateToggleBottomGraphVisibilityButton();

        PlayerPrefs.SetInt(BottomGraphVisibilityPrefName, 0);
        PlayerPrefs.Save();
        break;
    }

    // A relayout is needed because showing or hiding the bottom graph changes every frame on the
    // page.
    if (relayout) {
      LayoutPage();
    }
  }

  public override void PassUpdate() {
  }

  public override bool Start(float startTime = 0.0f) {
    // The graphs follow the session only when the base transition succeeds, so a refused Start,
    // Stop, Pause or Resume leaves them untouched.
    bool result = base.Start(startTime);

    if (result) {
      smoothnessGraph.Run(startTime);
      heartRateGraph.Run(startTime);
    }

    return result;
  }

  public override bool Stop() {
    bool result = base.Stop();

    if (result) {
      smoothnessGraph.ResetAll();
      heartRateGraph.ResetAll();
    }

    return result;
  }

  public override bool Pause() {
    bool result = base.Pause();

    if (result) {
      smoothnessGraph.Pause();
      heartRateGraph.Pause();
    }

    return result;
  }

  public override bool Resume() {
    bool result = base.Resume();

    if (result) {
      smoothnessGraph.Resume();
      heartRateGraph.Resume();
    }

    return result;
  }

  public override void AddComment(string commentText) {
    // Comments go only to the smoothness graph; the heart-rate graph never gets them.
    smoothnessGraph.AddComment(commentText, -1f, false);
  }

  public override void PassOnPostRenderPage() {
  }

  public override void Destroy() {
    base.Destroy();

    UnityEngine.Object.Destroy(smoothnessGraph.gameObject);
    UnityEngine.Object.Destroy(heartRateGraph.gameObject);
  }

  public override bool Enabled {
    set {
      // Graphs are updated only on a real change; base.Enabled is still set every time.
      if (base.Enabled != value) {
        smoothnessGraph.GUIEnabled = value;
        heartRateGraph.GUIEnabled = value;
      }
      base.Enabled = value;
    }
  }

  public override int GUIDepth {
    get { return base.GUIDepth; }
    set {
      base.GUIDepth = value;
      // The getter is read back after setting the base, so both graphs get whatever value the base
      // stored.
      smoothnessGraph.GUIDepth = GUIDepth;
      heartRateGraph.GUIDepth = GUIDepth;
    }
  }
}
