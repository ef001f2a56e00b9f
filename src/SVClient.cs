#define DEVELOP_LAPTOP

using System;
#if DEVELOP_LAPTOP || DEVELOP_MONO
#endif
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Xml;
using System.Xml.Serialization;
using System.Timers;
using System.Diagnostics;
using TeldeTix.Biofeedback;
using TeldeTix.Input;
using TeldeTix.Links;
using TeldeTix.Links.Enumeration;
using TeldeTix.Alive.Links.Enumeration;

using TeldeTix;
using TeldeTix.Activation;
using TeldeTix.Session;
using TeldeTix.Extensions;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using TeldeTix.BFBLibInterop;
using Navigation = Nav;
using String = TeldeTix.Localization.String;
using TeldeTix.Mobile;
using TeldeTix.SessionStatistics;

/// <summary>
/// Client side of interface to TeldeTix application
/// </summary>
public partial class SVClient : Singleton<SVClient>, IKeyboardMonitor, IFeedbackActivationManager, IProductActivationManager, IBreathPacer, IFeedbackClassRegistry, IDeviceManager, IMeasurementRegistry, ITrainingCategoryManager,
                        ILinkPropertyProvider<UtilLinkProperty>, ILinkPropertyProviderRegistry<GenericLinkProperty>, ISessionManager, ILinkPropertyProvider<LegacyLinkProperty>,
                        ILinkPropertyProviderRegistry<FeedbackLinkProperty>, ISessionStatisticProvider
{
    public event KeyboardEventHandler KeyStateChanged;

    /// <summary>
    /// Subscribers notified when a heart beat is detected.
    /// </summary>
    private event HeartBeatEventDelegate HeartBeatEventImpl;

    public event HeartBeatEventDelegate HeartBeatEvent
    {
        add
        {
            if (HeartBeatEventImpl == null)
            {
                SubscribeToUrgentMeasurement("HEARTBEATMARKERS", OnHeartBeatDetected);
            }

            HeartBeatEventImpl += value;
        }
        remove
        {
            HeartBeatEventImpl -= value;
            if (HeartBeatEventImpl == null)
            {
                UnsubscribeToUrgentMeasurement("HEARTBEATMARKERS", OnHeartBeatDetected);
            }
        }
    }

    /// <summary>
    /// USER SYSTEM EVENT DELEGATE:
    /// Handler function to user system events like login, logout, ...
    /// </summary>
    public event UserSystemEventDelegate UserSystemEventHandler;

    /// <summary>
    /// USER SYSTEM EVENT DELEGATE:
    /// Handler function to new session events
    /// </summary>
    public event NewSessionEventDelegate NewSessionEventHandler;

    /// <summary>
    /// Signals a change of the breath time.
    /// </summary>
    public event BreathPacerBreathTimeChangedDelegate BreathTimeChanged;


    /// <summary>
    /// remember subses review result for performance
    /// </summary>
    private Dictionary<string, AdvancedMutableSubSessionReview> subSessionReviews = new Dictionary<string, AdvancedMutableSubSessionReview>();

    /// <summary>
    /// Request subsession data as AdvancedMutableSubSessionReview.
    /// </summary>
    ///
    /// <param name="summary">Specifies the session summary to request review data for.</param>
    ///
    /// <returns>Null or AdvancedMutableSubSessionReview instance. Null is returned if the summary
    /// is not ready or has no file name.</returns>
    public SubSessionReview GetSubSessionReview(SessionReview.Summary summary)
    {
        AdvancedMutableSubSessionReview target = null;
        if (summary.CurrentState == SessionReview.Summary.State.Ready && summary.FileName != string.Empty && !subSessionReviews.TryGetValue(summary.FileName, out target))
        {
            target = new AdvancedMutableSubSessionReview(summary.FileName, summary.SubSessionCount);
            subSessionReviews.Add(summary.FileName, target);
        }
        return target;
    }

    /// <summary>
    /// clears the review data cache
    /// </summary>
    public void ClearSubSessionReview()
    {
        subSessionReviews = new Dictionary<string, AdvancedMutableSubSessionReview>();
    }

    /// <summary>
    /// Fills the cached review of the session file with the engine's sub-session statistics of the
    /// measurement (all measurements when empty). The query runs one frame after the start.
    /// </summary>
    IEnumerator RequestSubSessionReviewData(string sessionFileName, string measurementId, int subsessionStartIndex, int subsessionCount)
    {
        yield return null;

        // The review must already be registered under this session file name. Results for
        // unknown sessions are dropped.
        AdvancedMutableSubSessionReview review;
        if (!subSessionReviews.TryGetValue(sessionFileName, out review))
        {
            UnityEngine.Debug.LogError("Unknown session filename detected while processing subsession review (" + sessionFileName + ")");
            yield break;
        }
        // Handles start out empty so that the finally block only releases what was actually
        // allocated.
        IntPtr list = IntPtr.Zero;
        var userName = default(SVString);
        var fileName = default(SVString);
        var id = default(SVString);
        try
        {
            userName = SVString.Alloc(ActiveUser.instance.GetName());
            fileName = SVString.Alloc(sessionFileName);
            // An empty measurementId leaves id as the default SVString. In the same way, the
            // sub-session name is always passed as an empty SVString.
            if (!string.IsNullOrEmpty(measurementId))
            {
                id = SVString.Alloc(measurementId);
            }
            BFBLibResult result = SVPrototypeApplicationGetSubsessionList(appHandle, userName, fileName, default(SVString), id, subsessionStartIndex, subsessionCount, out list);
            if (!result || list == IntPtr.Zero)
            {
                yield break;
            }
            var subsessions = (SVPrototypeApplicationSubsessionList)Marshal.PtrToStructure(list, typeof(SVPrototypeApplicationSubsessionList));
            int subsessionSize = Marshal.SizeOf(typeof(SVPrototypeApplicationSubsession));
            int statisticListSize = Marshal.SizeOf(typeof(SVPrototypeApplicationMeasurementStatisticList));
            int statisticSize = Marshal.SizeOf(typeof(SVPrototypeApplicationMeasurementStatisticData));
            // End pointer = start + Size * entry size. For example, 3 entries of 40 bytes starting
            // at 0x1000 end at 0x1078. The loop walks by the entry size until it reaches this
            // address, so Size 0 runs no iterations.
            IntPtr iter = subsessions.Entries;
            IntPtr endIter = new IntPtr(subsessions.Entries.ToInt64() + (long)subsessions.Size * subsessionSize);
            for (; iter != endIter; iter = new IntPtr(iter.ToInt64() + subsessionSize))
            {
                var entry = (SVPrototypeApplicationSubsession)Marshal.PtrToStructure(iter, typeof(SVPrototypeApplicationSubsession));
                var name = (string)(SVString)Marshal.PtrToStructure(entry.Name, typeof(SVString));
                // Subsessions are created lazily by their index within the session. PutSubSession
                // grows the array if the index is past its current length.
                var subsession = review[entry.IndexWithinSession] as MutableSubSessionReview.MutableSubSession;
                if (subsession == null)
                {
                    subsession = new MutableSubSessionReview.MutableSubSession(name);
                    review.PutSubSession(entry.IndexWithinSession, subsession);
                }
                // Name and times are overwritten only while the subsession is still pending. Once
                // it is complete or partially complete, its metadata stays fixed.
                if (subsession.CurrentState == SubSessionReview.SubSession.State.None || subsession.CurrentState == SubSessionReview.SubSession.State.PendingCompletion || subsession.CurrentState == SubSessionReview.SubSession.State.PendingPartialCompletion)
                {
                    subsession.StartTime = (float)entry.StartTime;
                    subsession.EndTime = (float)entry.EndTime;
                    subsession.Name = name;
                }
                // Counts the measurements reported for this subsession. Entries with an empty ID
                // are not counted. It is compared with CompletedMeasurementsCount afterwards to
                // decide completeness.
                int measurementCount = 0;
                IntPtr statisticListIter = entry.StatisticTable.Entries;
                IntPtr statisticListEnd = new IntPtr(entry.StatisticTable.Entries.ToInt64() + (long)entry.StatisticTable.Size * statisticListSize);
                for (; statisticListIter != statisticListEnd; statisticListIter = new IntPtr(statisticListIter.ToInt64() + statisticListSize))
                {
                    var statisticList = (SVPrototypeApplicationMeasurementStatisticList)Marshal.PtrToStructure(statisticListIter, typeof(SVPrototypeApplicationMeasurementStatisticList));
                    var statisticMeasurementId = (string)statisticList.MeasurementId;
                    if (string.IsNullOrEmpty(statisticMeasurementId))
                    {
                        continue;
                    }
                    var measurement = subsession[statisticMeasurementId] as MutableSubSessionReview.MutableSubSession.MutableMeasurement;
                    if (measurement == null)
                    {
                        measurement = new MutableSubSessionReview.MutableSubSession.MutableMeasurement(statisticMeasurementId);
                        measurement.CurrentState = SubSessionReview.SubSession.Measurement.State.Existent;
                        subsession.AddMeasurement(measurement);
                    }
                    else if (measurement.CurrentState == SubSessionReview.SubSession.Measurement.State.Pending)
                    {
                        measurement.CurrentState = SubSessionReview.SubSession.Measurement.State.PendingExistent;
                    }
                    measurementCount++;
                    // A measurement with no statistic entries is recorded as existing but not
                    // Ready. The subsession then stays partially complete.
                    if (statisticList.Entries == IntPtr.Zero || statisticList.Size == 0)
                    {
                        continue;
                    }
                    // The Ready guard makes each measurement add to the completion counter only
                    // once, even when the same subsession is reported again.
                    if (measurement.CurrentState != SubSessionReview.SubSession.Measurement.State.Ready)
                    {
                        measurement.CurrentState = SubSessionReview.SubSession.Measurement.State.Ready;
                        subsession.CompletedMeasurementsCount = subsession.CompletedMeasurementsCount + 1;
                    }
                    IntPtr statisticIter = statisticList.Entries;
                    IntPtr statisticEnd = new IntPtr(statisticList.Entries.ToInt64() + (long)statisticList.Size * statisticSize);
                    for (; statisticIter != statisticEnd; statisticIter = new IntPtr(statisticIter.ToInt64() + statisticSize))
                    {
                        var statistic = (SVPrototypeApplicationMeasurementStatisticData)Marshal.PtrToStructure(statisticIter, typeof(SVPrototypeApplicationMeasurementStatisticData));
                        var statisticType = (string)statistic.StatisticType;
                        if (string.IsNullOrEmpty(statisticType))
                        {
                            continue;
                        }
                        // Count acts as the "unrecognised type" marker returned by the parser. Such
                        // statistics are skipped.
                        var statisticKind = GetSubSessionMeasurementStatisticFromString(statisticType);
                        if (statisticKind != SubSessionReview.SubSession.Measurement.Statistic.Count)
                        {
                            measurement[statisticKind] = (float)statistic.StatisticValue;
                        }
                    }
                    // If the engine did not supply Change, it is derived as End minus Start. A
                    // missing Start or End counts as 0; for example, Start 62 and End 70 gives 8.
                    float change;
                    if (!measurement.TryGetValue(SubSessionReview.SubSession.Measurement.Statistic.Change, out change))
                    {
                        float start = 0f;
                        float end = 0f;
                        measurement.TryGetValue(SubSessionReview.SubSession.Measurement.Statistic.Start, out start);
                        measurement.TryGetValue(SubSessionReview.SubSession.Measurement.Statistic.End, out end);
                        measurement[SubSessionReview.SubSession.Measurement.Statistic.Change] = end - start;
                    }
                }
                // Measurements still Pending after this pass were not in the engine's reply, so
                // they are marked NonExistent.
                for (int i = 0; i < subsession.MeasurementCount; ++i)
                {
                    var measurement = subsession[i] as MutableSubSessionReview.MutableSubSession.MutableMeasurement;
                    if (measurement.CurrentState == SubSessionReview.SubSession.Measurement.State.Pending)
                    {
                        measurement.CurrentState = SubSessionReview.SubSession.Measurement.State.NonExistent;
                    }
                }
                // The subsession is complete once every reported measurement is Ready. The review
                // as a whole becomes complete when the number of completed subsessions reaches
                // SubSessionCount. The state guard keeps a subsession from being counted twice.
                if (subsession.CompletedMeasurementsCount >= measurementCount)
                {
                    if (subsession.CurrentState != SubSessionReview.SubSession.State.Complete)
                    {
                        subsession.CurrentState = SubSessionReview.SubSession.State.Complete;
                        review.CompletedSubSessionsCount = review.CompletedSubSessionsCount + 1;
                        if (review.CompletedSubSessionsCount >= review.SubSessionCount)
                        {
                            review.CurrentState = AdvancedMutableSubSessionReview.State.Complete;
                        }
                    }
                }
                else
                {
                    subsession.CurrentState = SubSessionReview.SubSession.State.PartiallyComplete;
                }
                // Runs after each subsession so that waiting result sets can pick up the
                // statistics that just arrived.
                review.CheckPendingResultSets();
            }
        }
        finally
        {
            // Runs on every exit from the try, including the early breaks, so the native strings
            // and the list are always released.
            SVString.TryFree(ref userName);
            SVString.TryFree(ref fileName);
            SVString.TryFree(ref id);
            if (list != IntPtr.Zero)
            {
                SVPrototypeApplicationReleaseSubsessionList(appHandle, ref list);
            }
        }
    }
    
    /// <summary>
    /// converts a string to the corresponding value
    /// </summary>
    /// <param name="statistic">One of "Average", "Max", "Min", "Change", "Start", "End"</param>
    /// <returns>value that corresponds to the string</returns>
    public static SubSessionReview.SubSession.Measurement.Statistic GetSubSessionMeasurementStatisticFromString(string statistic)
    {
        var result = SubSessionReview.SubSession.Measurement.Statistic.Count;
        switch (statistic)
        {
            case "Average":
                result = SubSessionReview.SubSession.Measurement.Statistic.Average;
                break;
            case "Max":
                result = SubSessionReview.SubSession.Measurement.Statistic.Max;
                break;
            case "Min":
                result = SubSessionReview.SubSession.Measurement.Statistic.Min;
                break;
            case "Change":
                result = SubSessionReview.SubSession.Measurement.Statistic.Change;
                break;
            case "Start":
                result = SubSessionReview.SubSession.Measurement.Statistic.Start;
                break;
            case "End":
                result = SubSessionReview.SubSession.Measurement.Statistic.End;
                break;
        }
        return result;
    }

    private void OnDisconnect()
    {
        subSessionReviews.Clear();
    }

    private void OnConnected()
    {
        // Without a current user the engine's users are listed first.
        Nav.instance.OpenSection(ActiveUser.instance.GetUserDataLoaded() ? Nav.Section.MultiSessionReview : Nav.Section.ChooseUser);
    }

    /// <summary>
    /// reloads data from all stored sessions to populate charts in the mobile review
    /// </summary>
    public void Reload()
    {
        if (Navigation.instance.GetCurrentSection() == Navigation.Section.MultiSessionReview)
        {
            SessionReview.Clear();
            Navigation.instance.OpenSection(Navigation.Section.MultiSessionReview);
        }
    }

    /// <summary>
    /// List of users.
    /// </summary>
    private List<string> userList = new List<string>();
    private string userSessionsDirectoryPath = string.Empty;
    private string rootDataDirectoryPath = string.Empty;

    ILinkPropertyProviderEvents<LegacyLinkProperty> ILinkPropertyProvider<LegacyLinkProperty>.Events
    {
        get { return LegacyLinkPropertyProvider.Events; }
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return MeasurementByIdMap.Values.GetEnumerator();
    }

    ILinkPropertyProvider<FeedbackLinkProperty> ILinkPropertyProviderRegistry<FeedbackLinkProperty>.GetLinkPropertyProviderForFeedback(string feedback)
    {
        if (FeedbackClassRegistry.HasFeedbackClass(feedback) == false)
        {
            throw new ArgumentException(feedback + " feedback class is not supported");
        }
        if (IsFeedbackClassActive(feedback) == false)
        {
            throw new ArgumentException(feedback + " feedback class is not active");
        }
        ConcreteLinkPropertyProvider<FeedbackLinkProperty> provider = null;
        if (feedbackLinkPropertyProviders.TryGetValue(feedback, out provider))
        {
            return provider;
        }
        IDictionary<FeedbackLinkProperty, LinkPropertyConfigurationSettings> configurationSettings = null;
        if (feedbackLinkPropertyProviderConfigurationSettingsDictionary.TryGetValue(feedback, out configurationSettings) == false)
        {
            return null;
        }
        provider = new ConcreteLinkPropertyProvider<FeedbackLinkProperty>(GenericDevice, this, configurationSettings);
        feedbackLinkPropertyProviders.Add(feedback, provider);
        return provider;
    }

    IEnumerator<LinkPropertyProviderRegistryEntry<FeedbackLinkProperty>> IEnumerable<LinkPropertyProviderRegistryEntry<FeedbackLinkProperty>>.GetEnumerator()
    {
        return new LinkPropertyProviderRegistryEnumerator<FeedbackLinkProperty>(feedbackLinkPropertyProviders.GetEnumerator());
    }

    ILinkPropertyProvider<GenericLinkProperty> ILinkPropertyProviderRegistry<GenericLinkProperty>.GetLinkPropertyProviderForFeedback(string feedback)
    {
        if (FeedbackClassRegistry.HasFeedbackClass(feedback) == false)
        {
            throw new ArgumentException(feedback + " feedback class is not supported");
        }
        if (IsFeedbackClassActive(feedback) == false)
        {
            throw new ArgumentException(feedback + " feedback class is not active");
        }
        ConcreteLinkPropertyProvider<GenericLinkProperty> provider = null;
        if (genericLinkPropertyProviders.TryGetValue(feedback, out provider))
        {
            return provider;
        }
        IDictionary<GenericLinkProperty, LinkPropertyConfigurationSettings> configurationSettings = null;
        if (genericLinkPropertyProviderConfigurationSettingsDictionary.TryGetValue(feedback, out configurationSettings) == false)
        {
            return null;
        }
        provider = new ConcreteLinkPropertyProvider<GenericLinkProperty>(GenericDevice, this, configurationSettings);
        genericLinkPropertyProviders.Add(feedback, provider);
        return provider;
    }

    IEnumerator<LinkPropertyProviderRegistryEntry<GenericLinkProperty>> IEnumerable<LinkPropertyProviderRegistryEntry<GenericLinkProperty>>.GetEnumerator()
    {
        return new LinkPropertyProviderRegistryEnumerator<GenericLinkProperty>(genericLinkPropertyProviders.GetEnumerator());
    }

    ILinkPropertyProviderEvents<UtilLinkProperty> ILinkPropertyProvider<UtilLinkProperty>.Events
    {
        get { return UtilLinkPropertyProvider.Events; }
    }

    ILinkPropertyProviderEvents<GenericLinkProperty> ILinkPropertyProvider<GenericLinkProperty>.Events
    {
        get { return activeGenericLinkPropertyProvider.Events; }
    }

    ILinkPropertyProviderEvents<FeedbackLinkProperty> ILinkPropertyProvider<FeedbackLinkProperty>.Events
    {
        get { return activeFeedbackLinkPropertyProvider.Events; }
    }

    private void ClearAllLinkProperties()
    {
        ClearBuiltinLinkProperties();
        ClearLegacyLinkProperties();
    }

    private void UpdateAllLinkProperties()
    {
        UpdateBuiltinLinkProperties();
        UpdateLegacyLinkProperties();
    }

    ConcreteLinkPropertyProvider<LegacyLinkProperty> LegacyLinkPropertyProvider
    {
        get
        {
            if (legacyLinkPropertyProvider == null)
            {
                legacyLinkPropertyProvider = new ConcreteLinkPropertyProvider<LegacyLinkProperty>(GenericDevice, this, legacyLinkPropertyConfigurationSettings);
            }
            return legacyLinkPropertyProvider;
        }
    }

    public ILinkProperty FindLinkProperty(LegacyLinkProperty link)
    {
        return LegacyLinkPropertyProvider.FindLinkProperty(link);
    }

    private void ClearLegacyLinkProperties()
    {
        if (legacyLinkPropertyProvider != null)
        {
            legacyLinkPropertyProvider.ClearLinkProperties();
        }
    }

    private void UpdateLegacyLinkProperties()
    {
        if (GenericDevice.LastErrorKind == DeviceErrorKind.PausingError)
        {
            return;
        }
        if (legacyLinkPropertyProvider != null)
        {
            legacyLinkPropertyProvider.Update();
        }
    }

    /// <summary>
    /// Current state of keys reported by the application.
    /// </summary>
    private IDictionary<KeyCode, KeyStatus> keys = new Dictionary<KeyCode, KeyStatus>();

    public bool GetKeyDown(KeyCode key)
    {
        KeyStatus keyStatus;
        if (keys.TryGetValue(key, out keyStatus) == false)
        {
            return false;
        }
        return keyStatus.FrameNumber == Time.frameCount && keyStatus.State == KeyState.Down;
    }

    public bool GetKeyUp(KeyCode key)
    {
        KeyStatus keyStatus;
        if (keys.TryGetValue(key, out keyStatus) == false)
        {
            return false;
        }
        return keyStatus.FrameNumber == Time.frameCount && keyStatus.State == KeyState.Up;
    }

    public bool GetKey(KeyCode key)
    {
        KeyStatus keyStatus;
        if (keys.TryGetValue(key, out keyStatus) == false)
        {
            return false;
        }
        return keyStatus.State == KeyState.Down;
    }

    /// <summary>
    /// TranslateVirtualKeyCode converts Virtual key code into Unity KeyCode
    /// </summary>
    /// <param name="virtualKeyCode">Virtual key code value</param>
    /// <returns>Translated Unity KeyCode or null of there is no matching Unity KeyCode for provided Virtual key code</returns>
    static KeyCode? TranslateVirtualKeyCode(uint virtualKeyCode)
    {
        // Check if virtual key code is in KeyCode.Keypad0..KeyCode.Keypad9 range
        // Unity and Windows key code mapping: http://msdn.microsoft.com/en-us/library/dd375731%28VS.85%29.aspx
        if (96 <= virtualKeyCode && virtualKeyCode <= 105)
        {
            // KeyCode.Keypad0 = 256
            return (KeyCode)(256 + (virtualKeyCode - 96));
        }
        // Check if virtual key code is in 0..9 range
        else if (48 <= virtualKeyCode && virtualKeyCode <= 57)
        {
            // KeyCode.Alpha0 = 48, virtual key code for 0 is 48
            return (KeyCode)(48 + (virtualKeyCode - 48));
        }
        // Check if virtual key code is in A..Z range
        else if (65 <= virtualKeyCode && virtualKeyCode <= 90)
        {
            // KeyCode.a = 97, virtual key code for a is 65
            return (KeyCode)(97 + (virtualKeyCode - 65));
        }
        else if (virtualKeyCode == 162)
        {
            // KeyCode.LeftControl = 306; virtual key code for left control is 162
            return KeyCode.LeftControl;
        }
        else if (virtualKeyCode == 163)
        {
            // KeyCode.RightControl = 305; virtual key code for right control is 163
            return KeyCode.RightControl;
        }
        else if (virtualKeyCode == 160)
        {
            // KeyCode.LeftShift = 304; virtual key code for left shift is 160
            return KeyCode.LeftShift;
        }
        else if (virtualKeyCode == 161)
        {
            // KeyCode.RightShift = 303; virtual key code for right shift is 161
            return KeyCode.RightShift;
        }

        // KeyCode.None
        return null;
    }

    void ParseKeystroke(XmlElement rootElement)
    {
        XmlAttribute virtualKeyCodeAttribute = rootElement.Attributes["VirtualKeyCode"];
        if (virtualKeyCodeAttribute == null)
        {
            UnityEngine.Debug.LogError("VirtualKeyCode attribute is missing");
            return;
        }
        if (string.IsNullOrEmpty(virtualKeyCodeAttribute.Value))
        {
            UnityEngine.Debug.LogError("VirtualKeyCode attribute value is empty");
            return;
        }
        UInt32 virtualKeyCode;
        if (UInt32.TryParse(virtualKeyCodeAttribute.Value, out virtualKeyCode) == false)
        {
            UnityEngine.Debug.LogError("Invalid VirtualKeyCode attribute value: " + virtualKeyCodeAttribute.Value);
            return;
        }
        var key = TranslateVirtualKeyCode(virtualKeyCode);
        if (key == null)
        {
            UnityEngine.Debug.LogError("Unknown virtual key code: " + virtualKeyCode);
            return;
        }
        KeyStatus oldKeyStatus;
        if (keys.TryGetValue(key.Value, out oldKeyStatus) == true)
        {
            keys.Remove(key.Value);
        }
        XmlAttribute keyStateAttribute = rootElement.Attributes["State"];
        if (keyStateAttribute == null)
        {
            UnityEngine.Debug.LogError("State attribute is missing");
            return;
        }
        if (string.IsNullOrEmpty(keyStateAttribute.Value))
        {
            UnityEngine.Debug.LogError("State attribute value is empty");
            return;
        }
        var eventArgs = new KeyboardEventArgs();
        eventArgs.Key = key.Value;
        if (string.Compare(keyStateAttribute.Value, "up", StringComparison.OrdinalIgnoreCase) == 0)
        {
            eventArgs.KeyState = KeyState.Up;
        }
        else if (string.Compare(keyStateAttribute.Value, "down", StringComparison.OrdinalIgnoreCase) == 0)
        {
            eventArgs.KeyState = KeyState.Down;
        }
        else
        {
            UnityEngine.Debug.LogError("State attribute value cannot be recognized: " + keyStateAttribute.Value);
            return;
        }
        XmlAttribute shiftAttribute = rootElement.Attributes["Shift"];
        if (shiftAttribute != null)
        {
            if (string.IsNullOrEmpty(shiftAttribute.Value))
            {
                UnityEngine.Debug.LogError("Shift attribute value is empty");
                return;
            }
            if (string.Compare(shiftAttribute.Value, "yes", StringComparison.OrdinalIgnoreCase) == 0)
            {
                eventArgs.Modifiers |= EventModifiers.Shift;
            }
            else if (string.Compare(shiftAttribute.Value, "no", StringComparison.OrdinalIgnoreCase) != 0)
            {
                UnityEngine.Debug.LogError("Shift attribute value cannot be recognized: " + shiftAttribute.Value);
                return;
            }
        }
        XmlAttribute controlAttribute = rootElement.Attributes["Control"];
        if (controlAttribute != null)
        {
            if (string.IsNullOrEmpty(controlAttribute.Value))
            {
                UnityEngine.Debug.LogError("Control attribute value is empty");
                return;
            }
            if (string.Compare(controlAttribute.Value, "yes", StringComparison.OrdinalIgnoreCase) == 0)
            {
                eventArgs.Modifiers |= EventModifiers.Control;
            }
            else if (string.Compare(controlAttribute.Value, "no", StringComparison.OrdinalIgnoreCase) != 0)
            {
                UnityEngine.Debug.LogError("Control attribute value cannot be recognized: " + controlAttribute.Value);
                return;
            }
        }
        if (oldKeyStatus.State != eventArgs.KeyState)
        {
            keys[eventArgs.Key] = new KeyStatus{ FrameNumber = Time.frameCount + 1, State = eventArgs.KeyState };
        }
        else
        {
            keys[eventArgs.Key] = oldKeyStatus;
        }
        if (KeyStateChanged != null)
        {
            KeyStateChanged(this, eventArgs);
        }
    }

    public void RequestProductActivation(string productName)
    {
        RequestProduct(productName);
    }

    public void RequestProductInformation(string productName)
    {
        RequestProduct(productName);
    }

    public IProduct GetProduct(string productName)
    {
        Product product = null;
        products.TryGetValue(productName, out product);
        return product;
    }

    /// <summary>
    /// Map associating product names and product instances.
    /// </summary>
    private Dictionary<string, Product> products = new Dictionary<string, Product>();

    private void RequestProduct(string productName)
    {
        Product product = null;
        if (products.TryGetValue(productName, out product))
        {
            return;
        }
        product = new Product { Name = productName, Status = ProductStatus.Registered };
        products.Add(productName, product);
    }

    public bool IsFeedbackClassActive(string feedbackClassName)
    {
        return FeedbackClassRegistry.HasFeedbackClass(feedbackClassName);
    }

    /// <summary>
    /// Devices in order as they appear in Session Settings Devices screen.
    /// </summary>
    private List<Device> deviceList = new List<Device>();


    public IFeedbackClassRegistry FeedbackClassRegistry
    {
        get { return this; }
    }

    /// Property is true if current TeldeTix version is Clinical.
    public bool IsClinicalVersion
    {
        get
        {
            return true;
        }
    }

    /// Property is true if current TeldeTix version is Pioneer.
    public bool IsPioneerVersion
    {
        get
        {
            return true;
        }
    }

    /// <summary>
    /// Feedback classes in order as they appear in Session Settings Feedback screen.
    /// </summary>
    private List<FeedbackClassImpl> feedbackList = new List<FeedbackClassImpl>();


    /// <summary>
    /// Available feedback data sources
    /// </summary>
    private Dictionary<string, DataChannel> dataChannels = new Dictionary<string, DataChannel>();

    /// <summary>
    /// Available spectral data sources
    /// </summary>
    private Dictionary<string, SpectralDataChannel> spectralDataChannels = new Dictionary<string, SpectralDataChannel>();

    /// <summary>
    /// Urgent measurement subscribers
    /// </summary>
    private Dictionary<string, UrgentMeasurementEvent> urgentMeasurementSubscribers = new Dictionary<string, UrgentMeasurementEvent>();

    private readonly SVPrototypeApplicationScalarMeasurementReadingBufferSample[] scalarMeasurementReadingBufferSamples = new SVPrototypeApplicationScalarMeasurementReadingBufferSample[32];

    private IntPtr appHandle = IntPtr.Zero;

    /// <summary>
    /// Interface to signal current session status
    /// </summary>
    /// <param name="sessionStatus">Current session status</param>
    public event OnSessionStatusChanged CurrentSessionStatusChanged;

    /// <summary>
    /// Current session type
    /// </summary>
    private string currentSessionType = string.Empty;

    /// <summary>
    /// Current session sub type
    /// </summary>
    private string currentSessionSubType = string.Empty;

    private bool logoNeedsDrawing = true;

    private String deviceAuthenticationMessage = string.Empty;

    private List<TrainingCategory> trainingCategoryList = new List<TrainingCategory>();

    private Dictionary<TrainingCategoryFilteringParameters, Dictionary<StatisticParameter, RequestResult<StatisticData>>> sessionStatisticsByCategory = new Dictionary<TrainingCategoryFilteringParameters, Dictionary<StatisticParameter, RequestResult<StatisticData>>>();

    private Dictionary<SessionTypeFilteringParameters, Dictionary<StatisticParameter, RequestResult<StatisticData>>> sessionStatisticsBySessionType = new Dictionary<SessionTypeFilteringParameters, Dictionary<StatisticParameter, RequestResult<StatisticData>>>();

    private Dictionary<TrainingCategoryComplexFilteringParameters, Dictionary<StatisticParameter, RequestResult<StatisticData>>> sessionStatisticsByCategoryComplex = new Dictionary<TrainingCategoryComplexFilteringParameters, Dictionary<StatisticParameter, RequestResult<StatisticData>>>();

    private BerrymedHeartRateSourceMode berrymedCurrentHeartRateSourceMode = BerrymedHeartRateSourceMode.OnlyBerrymedReported;

    private float berrymedCurrentSimpleSmoothnessMultiplier = 1f;

    private List<SessionPauseHandle> sessionPauseHandles = new List<SessionPauseHandle>();

    private IDictionary<string, ConcreteLinkPropertyProvider<FeedbackLinkProperty>> feedbackLinkPropertyProviders = new Dictionary<string, ConcreteLinkPropertyProvider<FeedbackLinkProperty>>();

    private IDictionary<string, ConcreteLinkPropertyProvider<GenericLinkProperty>> genericLinkPropertyProviders = new Dictionary<string, ConcreteLinkPropertyProvider<GenericLinkProperty>>();

    private DelegatingLinkPropertyProvider<GenericLinkProperty> activeGenericLinkPropertyProvider = new DelegatingLinkPropertyProvider<GenericLinkProperty>();

    private DelegatingLinkPropertyProvider<FeedbackLinkProperty> activeFeedbackLinkPropertyProvider = new DelegatingLinkPropertyProvider<FeedbackLinkProperty>();

    private void Recalibrate(IDevice device, string feedback)
    {
        if (FeedbackClassRegistry.HasFeedbackClass(feedback) == false)
        {
            throw new ArgumentException(feedback + " feedback class is not supported");
        }
        if (IsFeedbackClassActive(feedback) == false)
        {
            throw new ArgumentException(feedback + " feedback class is not active");
        }
        UnityEngine.Debug.LogError("Method not implemented");
    }
}
