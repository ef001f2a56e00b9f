/*
 * Connects SVClient to the native engine through appHandle for the steps after connecting, the
 * current session, pause handles, forwarding of data channel updates to devices, the built-in link
 * property providers and the breath pacer. Every call that starts, stops or pauses a session, and
 * every pause release, is followed by SyncCurrentSession, which re-reads the session from the
 * engine into the shared currentSession object and raises the status event. Pointers the engine
 * hands out (string lists, session attributes) are read with Marshal.PtrToStructure and released
 * through the matching engine call in a finally block. The generic and feedback link properties
 * are found through delegating providers whose targets RetrieveLoadedFeedbackChannelSet sets.
 */
using System;
using System.Runtime.InteropServices;
using TeldeTix;
using TeldeTix.BFBLibInterop;
using TeldeTix.Biofeedback;
using TeldeTix.Data;
using TeldeTix.Links;
using TeldeTix.Links.Enumeration;
using TeldeTix.Session;

/// <summary>
/// Connection steps, the current session, the built-in link properties and the breath pacer.
/// </summary>
public partial class SVClient
{
    public event Action MeasurementAdded;

    public event Action MeasurementRemoved;

    public event Action<IBreathPacer> CurrentBehaviourChanged;

    public event Action<IBreathPacer> AdaptiveBehaviourAllowednessChanged;

    /// <summary>
    /// Changed only after the engine accepts the change in the setter; starting false,
    /// CurrentBehaviour reports Regular until adaptive behaviour is enabled.
    /// </summary>
    private bool adaptiveBehaviourAllowed = false;

    /// <summary>
    /// Runs once the loading logo has been drawn: loads the users and the measurement data, then
    /// opens the first section.
    /// </summary>
    private void PostConnect()
    {
        LoadUserList();
        LoadCurrentUser();
        RequestMeasurementData(true);
        // OnConnected runs last, after the user list, current user and measurement data have been
        // requested.
        OnConnected();
    }

    /// <summary>
    /// Takes over the feedback classes the engine has loaded; the first one is the primary.
    /// </summary>
    private void RetrieveLoadedFeedbackChannelSet()
    {
        // Cleared first, so each early return below leaves no channel set and no delegate target,
        // rather than those of the previous feedback class.
        loadedFeedbackChannelSet = null;
        activeGenericLinkPropertyProvider.Delegatee = null;
        activeFeedbackLinkPropertyProvider.Delegatee = null;

        IntPtr list;
        int primaryFeedbackClassIndex;
        BFBLibResult result = SVPrototypeApplicationGetLoadedFeedbackClassList(appHandle, out list, out primaryFeedbackClassIndex);
        // Returning before the try means the release in finally only runs once the engine has
        // handed out a list.
        if (!result || list == IntPtr.Zero)
            return;
        try
        {
            var names = (SVStringList)Marshal.PtrToStructure(list, typeof(SVStringList));
            // An index outside 0..Size-1 is rejected before any entry is read.
            if (primaryFeedbackClassIndex < 0 || primaryFeedbackClassIndex >= names.Size)
                return;
            // Entries points at a packed array of SVString structures, so with index 2 the entry
            // is read at Entries plus twice the marshaled size of SVString.
            var name = (string)(SVString)Marshal.PtrToStructure(new IntPtr(names.Entries.ToInt64() + primaryFeedbackClassIndex * Marshal.SizeOf(typeof(SVString))), typeof(SVString));
            // A primary class that is unnamed or not active yields no channel set.
            if (string.IsNullOrEmpty(name) || !IsFeedbackClassActive(name))
                return;

            // Only the primary class goes into the set; the other loaded classes are not taken
            // over.
            loadedFeedbackChannelSet = new FeedbackChannelHandleSet(new FeedbackChannelHandle(name));
            activeGenericLinkPropertyProvider.Delegatee = this.GetLinkPropertyProviderForFeedback<GenericLinkProperty>(name);
            activeFeedbackLinkPropertyProvider.Delegatee = this.GetLinkPropertyProviderForFeedback<FeedbackLinkProperty>(name);
        }
        finally
        {
            // Runs for the early returns inside the try as well, so the list is handed back in
            // every case.
            SVPrototypeApplicationReleaseStringList(appHandle, ref list);
        }
    }

    public ISession CurrentSession
    {
        get { return currentSession; }
    }

    private void StartSession(string sessionType, string sessionSubtype)
    {
        // Both strings are engine allocations, freed in the finally block whether or not the start
        // call succeeds.
        var type = SVString.Alloc(sessionType);
        var subtype = SVString.Alloc(sessionSubtype);
        try
        {
            new BFBLibResult(SVPrototypeApplicationStartSession(appHandle, type, subtype));
        }
        finally
        {
            SVString.TryFree(ref type);
            SVString.TryFree(ref subtype);
        }
        // Re-read so currentSession and the status event reflect what the engine actually started.
        SyncCurrentSession();
    }

    private void StopCurrentSession()
    {
        // The engine refuses to stop when no session runs.
        if (currentSession == null || currentSession.Status == SessionStatus.Stopped || currentSession.Status == SessionStatus.None)
            return;
        new BFBLibResult(SVPrototypeApplicationStopCurrentSession(appHandle));
        SyncCurrentSession();
    }

    /// <summary>
    /// Reads the current session from the engine and signals a change of its status. Without
    /// session attributes the status is None.
    /// </summary>
    private void SyncCurrentSession()
    {
        // Created lazily with status None so the first sync has a from-status to compare against.
        if (currentSession == null)
            currentSession = new ConcreteSession { Status = SessionStatus.None };
        var fromStatus = currentSession.Status;

        IntPtr attributesHandle;
        BFBLibResult result = SVPrototypeApplicationGetCurrentSessionAttributes(appHandle, out attributesHandle);
        if (!result || attributesHandle == IntPtr.Zero)
        {
            // Only the status is reset; Time, Type and Subtype keep the values of the last
            // successful read.
            currentSession.Status = SessionStatus.None;
        }
        else
        {
            try
            {
                var attributes = (SVPrototypeApplicationSessionAttributes)Marshal.PtrToStructure(attributesHandle, typeof(SVPrototypeApplicationSessionAttributes));
                currentSession.Status = attributes.SessionStatus;
                currentSession.Time = (float)attributes.SessionLength;
                // A null type or subtype pointer becomes a null string instead of being marshaled.
                currentSession.Type = attributes.SessionType == IntPtr.Zero ? null : (string)(SVString)Marshal.PtrToStructure(attributes.SessionType, typeof(SVString));
                currentSession.Subtype = attributes.SessionSubtype == IntPtr.Zero ? null : (string)(SVString)Marshal.PtrToStructure(attributes.SessionSubtype, typeof(SVString));
            }
            finally
            {
                SVPrototypeApplicationReleaseCurrentSessionAttributes(appHandle, ref attributesHandle);
            }
        }

        // The event fires only when the status differs from before the read; a sync that reads the
        // same status raises nothing, while the legacy sync runs every time.
        if (fromStatus != currentSession.Status && CurrentSessionStatusChanged != null)
            CurrentSessionStatusChanged(currentSession, fromStatus, currentSession.Status);
        SyncLegacySessionStatus();
    }

    /// <summary>
    /// Pauses the current session until the returned handle is closed; null if the engine refuses.
    /// </summary>
    public ISessionPauseHandle AcquireCurrentSessionPauseHandle()
    {
        IntPtr pause;
        BFBLibResult result = SVPrototypeApplicationAcquirePause(appHandle, out pause);
        if (!result || pause == IntPtr.Zero)
            return null;
        // Kept in sessionPauseHandles until its Close removes it, which lets
        // CloseAllCurrentSessionPauseHandles reach every open pause.
        var handle = new SessionPauseHandle(pause);
        sessionPauseHandles.Add(handle);
        SyncCurrentSession();
        return handle;
    }

    private void CloseAllCurrentSessionPauseHandles()
    {
        // Iterates a copy because each Close removes its handle from sessionPauseHandles.
        foreach (var handle in sessionPauseHandles.ToArray())
            handle.Close();
    }

    /// <summary>
    /// Passes a channel update on to the devices, whose listeners follow single measurements.
    /// </summary>
    private void OnDataChannelUpdated(string measurementId, IDataChannel dataChannel)
    {
        // Every device gets the update, including devices that have no listener for this
        // measurement.
        foreach (Device device in deviceList)
            device.OnDataChannelUpdated(measurementId, dataChannel);
    }

    private void OnSpectralDataChannelUpdated(string measurementId, ISpectralDataChannel dataChannel)
    {
        foreach (Device device in deviceList)
            device.OnSpectralDataChannelUpdated(measurementId, dataChannel);
    }

    ConcreteLinkPropertyProvider<UtilLinkProperty> UtilLinkPropertyProvider
    {
        get
        {
            // Created on first use; clearing and updating skip it while it has never been
            // requested.
            if (utilLinkPropertyProvider == null)
            {
                utilLinkPropertyProvider = new ConcreteLinkPropertyProvider<UtilLinkProperty>(GenericDevice, this, utilLinkPropertyConfigurationSettings);
            }
            return utilLinkPropertyProvider;
        }
    }

    public ILinkProperty FindLinkProperty(UtilLinkProperty link)
    {
        return UtilLinkPropertyProvider.FindLinkProperty(link);
    }

    public ILinkProperty FindLinkProperty(GenericLinkProperty link)
    {
        // Answers from whichever provider RetrieveLoadedFeedbackChannelSet delegated to for the
        // primary feedback class.
        return activeGenericLinkPropertyProvider.FindLinkProperty(link);
    }

    public ILinkProperty FindLinkProperty(FeedbackLinkProperty link)
    {
        return activeFeedbackLinkPropertyProvider.FindLinkProperty(link);
    }

    private void ClearBuiltinLinkProperties()
    {
        if (utilLinkPropertyProvider != null)
        {
            utilLinkPropertyProvider.ClearLinkProperties();
        }
        foreach (var provider in genericLinkPropertyProviders.Values)
            provider.ClearLinkProperties();
        foreach (var provider in feedbackLinkPropertyProviders.Values)
            provider.ClearLinkProperties();
    }

    private void UpdateBuiltinLinkProperties()
    {
        // While the generic device's last error is a pausing error, no provider is updated at all.
        if (GenericDevice.LastErrorKind == DeviceErrorKind.PausingError)
        {
            return;
        }
        if (utilLinkPropertyProvider != null)
        {
            utilLinkPropertyProvider.Update();
        }
        foreach (var provider in genericLinkPropertyProviders.Values)
            provider.Update();
        foreach (var provider in feedbackLinkPropertyProviders.Values)
            provider.Update();
    }

    /// <summary>
    /// The pacer's breath time in seconds, or null when the engine cannot tell.
    /// </summary>
    public float? BreathPacerBreathTime
    {
        get
        {
            double breathTime;
            BFBLibResult result = SVPrototypeApplicationGetBreathPacerBreathTime(appHandle, out breathTime);
            // A failed engine call gives null; otherwise the double is narrowed to float.
            if (!result)
                return null;
            return (float)breathTime;
        }
    }

    public BreathPacerBehaviour? CurrentBehaviour
    {
        get
        {
            // Null while disconnected; otherwise derived from the local flag, not queried from the
            // engine.
            if (!IsConnected())
                return null;
            return adaptiveBehaviourAllowed ? BreathPacerBehaviour.Adaptive : BreathPacerBehaviour.Regular;
        }
    }

    public bool AdaptiveBehaviourAllowed
    {
        get { return adaptiveBehaviourAllowed; }
        set
        {
            // Setting the current value makes no engine call and raises no event.
            if (value == adaptiveBehaviourAllowed)
                return;
            BFBLibResult result = value ? SVPrototypeApplicationBreathPacerEnableAdaptiveBehaviour(appHandle) : SVPrototypeApplicationBreathPacerDisableAdaptiveBehaviour(appHandle);
            // If the engine refuses, the flag and both events stay as they were.
            if (!result)
                return;
            adaptiveBehaviourAllowed = value;
            // The allowedness event fires before the current-behaviour event, and both pass this
            // client as the pacer.
            if (AdaptiveBehaviourAllowednessChanged != null)
                AdaptiveBehaviourAllowednessChanged(this);
            if (CurrentBehaviourChanged != null)
                CurrentBehaviourChanged(this);
        }
    }
}
