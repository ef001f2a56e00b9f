using UnityEngine;
using System;
using System.Linq;
using TeldeTix;
using TeldeTix.Activation;
using TeldeTix.Data;

using TeldeTix.Diagnostics;

public abstract class GraphTrainingPageBase {
  protected readonly TeldeTix.FeedbackChannelHandleSet UsedFeedbackChannelSet;

  private StopWatch timer;
  private StopWatch Timer {
    get {
      if (timer != null) { return timer; }
      timer = new StopWatch();
      // The timer is created paused, so CurrentTime stays still until Start is called.
      timer.Pause();
      return timer;
    }
  }

  protected Rect contentRect = new Rect(0, 0, 0, 0);
  protected bool guiNeedsLayout = false;

  protected bool isRunning = false;
  protected bool isPaused = false;
  protected bool enabled = true;
  protected bool modal = false;
  /// <summary>
  /// Camera.main is read during field initialisation, so building a page throws if the scene has no
  /// camera tagged main.
  /// </summary>
  protected float cameraDepth = Camera.main.depth;
  protected int guiDepth = 0;
  protected bool animated;

  #region Constructors
  public GraphTrainingPageBase() {
    // This set is only verified and is not filtered by NeedsLoading. It feeds UsedFeedback and is
    // never loaded itself.
    UsedFeedbackChannelSet = GetFeedbackChannelSet(
      GetType(),
      new FeedbackChannelFilter {
        VerifyChannelsExist = true,
        ActivationManager = SVClient.instance
      });

    // If we're in Calibration Screen Mode, we shouldn't even try to
    // load this feedback
    if (!GraphTrainingLayout.instance.CalibrationScreenMode) {

      // Load requests come from this second pass, which skips attributes whose NeedsLoading is
      // false.
      var usedFeedbackChannelSet = GetFeedbackChannelSet(
        GetType(),
        new FeedbackChannelFilter {
          ExcludeNotLoadableChannels = true,
          VerifyChannelsExist = true,
          ActivationManager = SVClient.instance
        });

      if (usedFeedbackChannelSet != null) {
        SVClient.instance.LoadFeedbackChannelSet(usedFeedbackChannelSet);
      }

    }

  }

  public virtual void PassUpdate() {
  }

  // Returns true if the page can be loaded.
  // Returns false in exactly the cases in which our constructor would throw exceptions.
  // (If our constructor threw exceptions in those cases)
  public static bool CanPageLoad(Type type) {
    // Uses the same filter as the loading pass in the constructor, so any exception from
    // GetFeedbackChannelSet counts as "cannot load".
    try {
      var fcs = GetFeedbackChannelSet(
        type,
        new FeedbackChannelFilter {
          ExcludeNotLoadableChannels = true,
          VerifyChannelsExist = true,
          ActivationManager = SVClient.instance
        });

      return true;
    }
    catch(Exception) {
    }
    return false;
  }

  // NOTE - If we are filtering out channels that don't exist, then it is possible to return
  // a Primary channel that is missing (either because it doesn't exist, or because we filtered it out)
  // even if we have a channel attribute that is ShouldLoad + !Optional
  // In that situation, we should probably return a null feedbackChannelSet, because
  // we don't have anything better we can do.
  public static FeedbackChannelHandleSet GetFeedbackChannelSet(Type type, FeedbackChannelFilter filter = default(FeedbackChannelFilter)) {

    if (filter.VerifyChannelsExist) {
      // NOTE : We will eventually require that classManifestRoot be set here
      // because of the notion of Activated Feedback.  Until then... we don't
      // strictly NEED a Class Manifest Root, except to verify that feedback
      // channels we are trying to load exist.
      if (filter.ActivationManager == null || filter.ActivationManager.FeedbackClassRegistry == null) {
        // Verifying needs a registry; without one, the lookups further down would fail with a null
        // reference instead.
        throw new ArgumentException();
      }
    }

    // With inherit true, attributes declared on base page classes are included too.
    var feedbackChannelAttributes = (FeedbackChannelAttribute[])type.GetCustomAttributes(typeof(FeedbackChannelAttribute), inherit: true);

    // "We don't care what feedback channel you give us; we'll give you a null."
    if (feedbackChannelAttributes.Length == 0) {
      return null;
    }

    // We'll take it from here - first see if they overrode anything:
    FeedbackChannelAttribute primaryFeedbackChannelAttribute = null;
    FeedbackChannelAttribute fallbackFeedbackChannelAttribute = null;
    foreach (var fca in feedbackChannelAttributes) {
      // Skipped attributes take part in neither the primary nor the fallback choice.
      if (filter.ExcludeNotLoadableChannels && !fca.NeedsLoading) { continue; }

      // Once both roles are found, the rest of this loop can stop. Other attributes are handled in
      // the last loop.
      if (primaryFeedbackChannelAttribute != null && fallbackFeedbackChannelAttribute != null) {
        break;
      }

      else if (fca is PrimaryFeedbackChannelAttribute) {
        if (primaryFeedbackChannelAttribute != null) {
          throw new InvalidOperationException();
        }
        primaryFeedbackChannelAttribute = fca;

        // Same rule for every attribute: starting and target levels are both set or both absent.
        if (primaryFeedbackChannelAttribute.HasStartingLevel != primaryFeedbackChannelAttribute.HasTargetLevel) {
          throw new InvalidOperationException();
        }

        if (filter.VerifyChannelsExist) {
          var @class = filter.ActivationManager.FeedbackClassRegistry.FindFeedbackClass(primaryFeedbackChannelAttribute.ClassName);
          // Channel numbers are zero based. A class with 2 channels accepts 0 and 1 and rejects 2.
          if (@class == null ||
            primaryFeedbackChannelAttribute.ChannelNumber >= @class.ChannelCount ||
            !filter.ActivationManager.IsFeedbackClassActive(@class.Name)) {
            throw new InvalidOperationException();
          }
        }
      }
      else if (fca is FallbackFeedbackChannelAttribute) {
        if (fallbackFeedbackChannelAttribute != null) {
          throw new InvalidOperationException();
        }
        fallbackFeedbackChannelAttribute = fca;

        if (fallbackFeedbackChannelAttribute.HasStartingLevel != fallbackFeedbackChannelAttribute.HasTargetLevel) {
          throw new InvalidOperationException();
        }

        if (filter.VerifyChannelsExist) {
          var @class = filter.ActivationManager.FeedbackClassRegistry.FindFeedbackClass(fallbackFeedbackChannelAttribute.ClassName);
          if (@class == null ||
            fallbackFeedbackChannelAttribute.ChannelNumber >= @class.ChannelCount ||
            !filter.ActivationManager.IsFeedbackClassActive(@class.Name)) {
            throw new InvalidOperationException();
          }
        }
      }
    }

    // You can't override the Fallback Channel without overriding the Primary channel.
    if (fallbackFeedbackChannelAttribute != null && primaryFeedbackChannelAttribute == null) {
      throw new InvalidOperationException();
    }

    // OK, now we can tell if they overrode something:
    // If not, it should (must) be the only attribute they gave us to inherit,
    // (and we set it)
    // If we don't set it, AND the attribute(s) he gave us that we can't possibly set as
    // Optional is NOT optional, then we throw InvalidOperationException
    if (primaryFeedbackChannelAttribute == null) {
      // With no explicit primary, a lone attribute is promoted to primary. Two or more unmarked
      // attributes are ambiguous and throw. The count includes attributes the filter skipped.
      if (feedbackChannelAttributes.Length != 1) {
        throw new InvalidOperationException();
      }
      primaryFeedbackChannelAttribute = feedbackChannelAttributes[0];

      if (primaryFeedbackChannelAttribute.HasStartingLevel != primaryFeedbackChannelAttribute.HasTargetLevel) {
        throw new InvalidOperationException();
      }

      if (filter.VerifyChannelsExist) {
        var @class = filter.ActivationManager.FeedbackClassRegistry.FindFeedbackClass(primaryFeedbackChannelAttribute.ClassName);
        if (@class == null ||
          primaryFeedbackChannelAttribute.ChannelNumber >= @class.ChannelCount ||
          !filter.ActivationManager.IsFeedbackClassActive(@class.Name)) {

          // Only an unmarked attribute can be dropped here. An explicit primary that fails
          // verification always throws above.
          if (primaryFeedbackChannelAttribute.Optional) {
            primaryFeedbackChannelAttribute = null;
          }
          else {
            throw new InvalidOperationException();
          }
        }
      }
      if (filter.ExcludeNotLoadableChannels && primaryFeedbackChannelAttribute != null && !primaryFeedbackChannelAttribute.NeedsLoading) {
        return null;
      }

    }

    // If the primary feedback channel otherwise doesn't exist, or we've filtered it out...
    if(primaryFeedbackChannelAttribute == null) {
      // Callers must handle null: the constructor does, and UsedFeedback returns null.
      return null;
    }

    var className = primaryFeedbackChannelAttribute.ClassName;
    var channelNumber = primaryFeedbackChannelAttribute.ChannelNumber;
    FeedbackChannelCalibrationSettings? primaryFeedbackCalibrationSettings;

    // HasTargetLevel decides on its own, because the earlier checks already require both levels to
    // be set or both unset.
    if (primaryFeedbackChannelAttribute.HasTargetLevel) {
      primaryFeedbackCalibrationSettings = new FeedbackChannelCalibrationSettings(
        primaryFeedbackChannelAttribute.StartingLevel, primaryFeedbackChannelAttribute.TargetLevel);
    }
    else {
      // No calibration is passed when the attribute gave no levels.
      primaryFeedbackCalibrationSettings = new FeedbackChannelCalibrationSettings?();
    }
    var primaryFeedbackChannelHandle = new FeedbackChannelHandle(className, channelNumber, primaryFeedbackCalibrationSettings);
    FeedbackChannelHandleSet feedbackChannelSet = null;


    if (fallbackFeedbackChannelAttribute != null) {
      var cName = fallbackFeedbackChannelAttribute.ClassName;
      var cNumber = fallbackFeedbackChannelAttribute.ChannelNumber;
      FeedbackChannelCalibrationSettings? fallbackFeedbackCalibrationSettings;

      if (fallbackFeedbackChannelAttribute.HasTargetLevel) {
        fallbackFeedbackCalibrationSettings = new FeedbackChannelCalibrationSettings(
          fallbackFeedbackChannelAttribute.StartingLevel,
          fallbackFeedbackChannelAttribute.TargetLevel);
      }
      else {
        fallbackFeedbackCalibrationSettings = new FeedbackChannelCalibrationSettings?();
      }
      var fallbackFeedbackChannelHandle = new FeedbackChannelHandle(cName, cNumber, fallbackFeedbackCalibrationSettings);

      feedbackChannelSet = new FeedbackChannelHandleSet(primaryFeedbackChannelHandle, fallbackFeedbackChannelHandle);
    }
    else {
      feedbackChannelSet = new FeedbackChannelHandleSet(primaryFeedbackChannelHandle);
    }

    // NOW we can start to extract the data from the Graph Training Page
    foreach (var fca in feedbackChannelAttributes) {
      if (filter.ExcludeNotLoadableChannels && !fca.NeedsLoading) { continue; }

      // Reference identity is used on purpose: the overloaded == compares by name and number and
      // would also skip a different attribute for the same channel.
      if (ReferenceEquals(fca, primaryFeedbackChannelAttribute)) { continue; }
      if (ReferenceEquals(fca, fallbackFeedbackChannelAttribute)) { continue; }

      if (fca.HasStartingLevel != fca.HasTargetLevel) {
        throw new InvalidOperationException();
      }

      if (filter.VerifyChannelsExist) {
        var @class = filter.ActivationManager.FeedbackClassRegistry.FindFeedbackClass(fca.ClassName);
        if (@class == null ||
          fca.ChannelNumber >= @class.ChannelCount ||
          !filter.ActivationManager.IsFeedbackClassActive(@class.Name)) {

          // An optional extra channel that is missing or inactive is left out without failing the
          // whole set.
          if (fca.Optional) {
            continue;
          }
          throw new InvalidOperationException();
        }
      }

      var ccName = fca.ClassName;
      var ccNumber = fca.ChannelNumber;
      FeedbackChannelCalibrationSettings? calibrationSettings;
      if (fca.HasTargetLevel) {
        calibrationSettings = new FeedbackChannelCalibrationSettings(fca.StartingLevel, fca.TargetLevel);
      }
      else {
        calibrationSettings = new FeedbackChannelCalibrationSettings?();
      }
      var feedbackChannelHandle = new FeedbackChannelHandle(ccName, ccNumber, calibrationSettings);

      feedbackChannelSet.Add(feedbackChannelHandle);
    }

    return feedbackChannelSet;
  }
  #endregion

  protected string UsedFeedback {
    get {
      if (UsedFeedbackChannelSet == null) { return null; }
      // Comes from the verified but unfiltered set, so it can name a class the loading pass
      // skipped.
      return UsedFeedbackChannelSet.PrimaryFeedbackChannelHandle.ClassName;
    }
  }

  public void PassOnGUI() {
    if (guiNeedsLayout) {
      LayoutPage();
    }
    PassOnGUIPage();
  }

  protected abstract void LayoutPage();

  protected abstract void PassOnGUIPage();

  public void Layout(Rect _contentRect) {
    // Keeps its own copy of the rectangle, separate from the caller's.
    contentRect = new Rect(_contentRect);
    LayoutPage();
  }

  protected float CurrentTime {
    get {
      return Timer.Time;
    }
  }

  /// <summary>
  /// Size = 1 sets the minimum size of the layout.
  /// </summary>
  [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Size = 1)]
  public struct FeedbackChannelFilter {
    public bool ExcludeNotLoadableChannels { get; set; }

    public bool VerifyChannelsExist { get; set; }
    public TeldeTix.Activation.IFeedbackActivationManager ActivationManager { get; set; }
  }

  /// <summary>
  /// Start the current page. Derived class should call this method to set isRunning to true.
  /// </summary>
  public virtual bool Start(float startTime = 0) {
    if (isRunning)
      return false;
    // Timer starts counting at startTime, so a page can resume from an earlier count.
    Timer.Start(startTime);
    isRunning = true;

    return true;
  }

  /// <summary>
  /// Stop the current page. Derived class should call this method to reset isRunning to false.
  /// Also reset the timer.
  /// </summary>
  public virtual bool Stop() {
    var result = false;
    if (isRunning) {
      isRunning = false;
      isPaused = false;
      result = true;
      // Resetting to 0 and pausing puts the timer back into the same state as a newly created one.
      Timer.Start(0.0f);
      Timer.Pause();
    }

    return result;
  }

  /// <summary>
  /// Reset the page: stop it and, if it was running, start it again from the current time.
  /// </summary>
  public virtual void Reset() {
    // Read before Stop, because Stop sets the timer back to zero.
    var countTime = Timer.Time;
    if (Stop())
      Start(countTime);
  }

  /// <summary>
  /// Pause the page.
  /// Derived class should call this method to set isPaused to true.
  /// </summary>
  public virtual bool Pause() {
    var xResult = false;
    // Pause and Resume do nothing while stopped, so pausing never changes an idle page.
    if (!isPaused && isRunning) {
      isPaused = true;
      xResult = true;
      Timer.Pause();
    }
    return xResult;
  }

  /// <summary>
  /// Resume the page.
  /// Derived class should call this method to reset isPaused to false.
  /// </summary>
  public virtual bool Resume() {
    var xResult = false;
    if (isPaused && isRunning) {
      isPaused = false;
      xResult = true;
      Timer.Resume();
    }
    return xResult;
  }

  /// <summary>
  /// Clean up objects when destroying page instances.
  /// </summary>
  public virtual void Destroy() { }

  /// <summary>
  /// Returns the padding on the right-hand side of this page.
  /// </summary>
  public virtual float RightPadding {
    get { return 0.0f; }
  }

  public virtual bool Enabled {
    get {
      return enabled;
    }
    set {
      enabled = value;
    }
  }

  public virtual bool Modal {
    get {
      return modal;
    }
    set {
      modal = value;
    }
  }

  protected static void CreateCameraForTheGraph(GameObject go) {
    // The string overload of AddComponent is used. If no camera ends up on the object, the setup
    // below is skipped.
    go.AddComponent("Camera");
    var camera = (Camera)go.GetComponent("Camera");
    if (camera != null) {
      // With no clearing and an empty culling mask this camera draws no scene objects and does not
      // clear what was drawn before.
      camera.clearFlags = CameraClearFlags.Nothing;
      camera.cullingMask = 0;
    }
  }

  /// <summary>
  /// Adds a comment. This is not the same as an event marker. Derived classes may set the text color etc.
  /// </summary>
  public virtual void AddComment(string commentText) {

  }

  public virtual float CameraDepth {
    get {
      return cameraDepth;
    }
    set {
      cameraDepth = value;
    }
  }

  public virtual int GUIDepth {
    get {
      return guiDepth;
    }
    set {
      guiDepth = value;
    }
  }

  /// <summary>
  /// Whether the page contains UI elements with animation effects.
  /// </summary>
  public bool Animated {
    get {
      return animated;
    }
    set {
      animated = value;
    }
  }

  static protected float? GetMeasurementValue(string measurementId) {
    // Returns null when no client exists or it is not connected, so nothing is read from a
    // disconnected device.
    var validClient = (SVClient.instance != null && SVClient.instance.IsConnected());
    if (!validClient) {
      return null;
    }

    IDataChannel channel = SVClient.instance.GenericDevice.GetDataChannel(measurementId);
    if (channel == null)
      return null;

    return channel.Data;
  }

  public abstract void PassOnPostRenderPage();
}
