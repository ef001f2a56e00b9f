/*
 * Connects the Unity client to a native application engine reached through the appHandle pointer,
 * then loads the engine's measurements, users, feedback classes and training categories and
 * forwards user, session, breath pacer and feedback channel commands to it. appHandle is the
 * shared gate: IsConnected only checks that it is non-zero, Connect sets it from the connection
 * string, and Disconnect tears down every dependent cache before zeroing it. Lists the engine
 * returns are read by walking a native array of structs and are then released in a finally block,
 * so the release happens even if parsing throws. Each string sent to the engine is allocated as an
 * SVString and freed in a finally block after the call. Connect must run before the other
 * commands, and it calls Disconnect first so that state from an earlier connection never carries
 * over.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using TeldeTix;
using TeldeTix.Activation;
using TeldeTix.BFBLibInterop;
using TeldeTix.Biofeedback;
using TeldeTix.Input;
using TeldeTix.Links;
using TeldeTix.Links.Enumeration;
using TeldeTix.Session;
using TeldeTix.SessionStatistics;
using Range = TeldeTix.Math.Range;
using TeldeTix.Mobile;
using AliveLegacyLinkProperty = TeldeTix.Alive.Links.Enumeration.LegacyLinkProperty;

public partial class SVClient : Singleton<SVClient>, TeldeTix.Input.IKeyboardMonitor, IFeedbackActivationManager,
    IProductActivationManager, IBreathPacer, IFeedbackClassRegistry, IDeviceManager, IMeasurementRegistry,
    ITrainingCategoryManager, ILinkPropertyProviderRegistry<GenericLinkProperty>,
    ILinkPropertyProvider<AliveLegacyLinkProperty>, ILinkPropertyProviderRegistry<FeedbackLinkProperty>,
    ILinkPropertyProvider<GenericLinkProperty>, ISessionManager, ILinkPropertyProvider<UtilLinkProperty>,
    ILinkPropertyProvider<FeedbackLinkProperty>, ISessionStatisticProvider
{    
    /// <summary>
    /// Rebuilds measurementByIdMap by mark and sweep. Every known entry is marked stale, each entry
    /// the engine reports is marked actual again, and CheckNonActualMeasurements then drops
    /// whatever is still stale, along with its data channels. Existing MeasurementImpl objects are
    /// updated in place rather than replaced. isMeasurementRegistryReady and MeasurementAdded are
    /// set only when the whole load succeeds; if the load throws, the sweep and the release still
    /// run but neither is set.
    /// </summary>
    private void LoadMeasurementRegistry()
    {
        UnityEngine.Debug.Log("Loading measurement registry");
        if (measurementByIdMap == null)
            measurementByIdMap = new Dictionary<string, MeasurementImpl>();
        else
        {
            // Every known measurement starts out stale; only the ones the engine lists below
            // become actual again.
            var measurementIds = new List<string>(measurementByIdMap.Keys);
            foreach (var measurementId in measurementIds)
                measurementByIdMap[measurementId].IsActual = false;
        }

        IntPtr measurementRegistryHandle;
        BFBLibResult getRegistryResult = SVPrototypeApplicationGetMeasurementRegistry(appHandle, out measurementRegistryHandle);
        // When the registry can't be read, every entry is still stale, so this sweep removes all
        // of them and their channels.
        if (!getRegistryResult)
        {
            CheckNonActualMeasurements();
            return;
        }

        try
        {
            var registry = (SVPrototypeApplicationMeasurementRegistry) Marshal.PtrToStructure(measurementRegistryHandle, typeof (SVPrototypeApplicationMeasurementRegistry));
            var measurementSize = Marshal.SizeOf(typeof (SVPrototypeApplicationMeasurement));
            var i = registry.Entries;
            // The limit points one past the last struct. For example, with Size 3 and a struct
            // size of 40 bytes, it is Entries + 120 and the loop reads at offsets 0, 40 and 80.
            // Because the test is !=, a Size of 0 reads nothing.
            var itemLimit = new IntPtr(registry.Entries.ToInt64() + registry.Size * measurementSize);
            for (; i != itemLimit; i = new IntPtr(i.ToInt64() + measurementSize))
            {
                var item = (SVPrototypeApplicationMeasurement) Marshal.PtrToStructure(i, typeof (SVPrototypeApplicationMeasurement));

                // The Id field points to an SVString, which is converted to a managed string. Null
                // or empty IDs are logged and skipped, so they never enter the map.
                var id = (string) (SVString) Marshal.PtrToStructure(item.Id, typeof (SVString));
                if (id == null)
                {
                    UnityEngine.Debug.LogError("ID attribute is missing");
                    continue;
                }

                if (id.Length == 0)
                {
                    UnityEngine.Debug.LogError("ID attribute value is empty");
                    continue;
                }

                MeasurementImpl measurement = null;
                var measurementExists = measurementByIdMap.TryGetValue(id, out measurement);
                // An entry that is already actual was set by this same pass, which means the
                // engine listed the ID twice. The later duplicate is skipped, and the first
                // entry's fields are kept.
                if (measurementExists)
                {
                    if (measurement.IsActual)
                    {
                        UnityEngine.Debug.LogError("'" + id + "' measurement already parsed and registered!");
                        continue;
                    }
                }
                else
                {
                    measurement = new MeasurementImpl {Id = id};
                }

                measurement.Name = (string) (SVString) Marshal.PtrToStructure(item.Name, typeof (SVString));
                measurement.Units = (string) (SVString) Marshal.PtrToStructure(item.Units, typeof (SVString));
                measurement.ShortUnits = (string) (SVString) Marshal.PtrToStructure(item.ShortUnits, typeof (SVString));
                measurement.IsSpectral = item.IsSpectral;
                // Range is written only for ranged items. For a reused measurement that is not
                // ranged, the Range it already had is left as it is.
                if (item.IsRanged)
                    measurement.Range = new Range((float) item.Low, (float) item.High);
                measurement.IsActual = true;

                // A new measurement is added only after all its fields are filled. Existing ones
                // were updated in place through the reference taken from the map.
                if (!measurementExists)
                    measurementByIdMap.Add(measurement.Id, measurement);
            }
        }
        finally
        {
            // Runs on success, on failure and on exception alike, so stale entries are always
            // swept and the native registry is always released through its handle.
            CheckNonActualMeasurements();
            SVPrototypeApplicationReleaseMeasurementRegistry(appHandle, ref measurementRegistryHandle);
        }

        isMeasurementRegistryReady = true;
        if (MeasurementAdded != null)
            MeasurementAdded();
    }

    /// <summary>
    /// Removes every measurement whose IsActual is false. For each one it also clears the scalar
    /// and spectral data channels stored under the same ID, marks them not actual and removes them.
    /// The keys are copied into a list first because entries are removed from the dictionary during
    /// the loop, which would break an enumerator over Keys.
    /// </summary>
    private void CheckNonActualMeasurements()
    {
        if (measurementByIdMap == null) return;

        var measurementIds = new List<string>(measurementByIdMap.Keys);
        foreach (var measurementId in measurementIds)
        {
            if (measurementByIdMap[measurementId].IsActual)
                continue;

            measurementByIdMap.Remove(measurementId);

            DataChannel dataChannel = null;
            if (dataChannels.TryGetValue(measurementId, out dataChannel))
            {
                dataChannel.Clear();
                dataChannel.IsActual = false;
                dataChannels.Remove(measurementId);
            }

            SpectralDataChannel spectralDataChannel = null;
            if (spectralDataChannels.TryGetValue(measurementId, out spectralDataChannel))
            {
                spectralDataChannel.Clear();
                spectralDataChannel.IsActual = false;
                spectralDataChannels.Remove(measurementId);
            }
        }
    }

    /// <summary>
    /// Unlike the sweep, this marks every measurement not actual, discards every channel, and sets
    /// the map to null, so the next LoadMeasurementRegistry starts with a fresh dictionary. The
    /// ready flag is cleared first, and MeasurementRemoved fires once at the end. If no map exists,
    /// it returns without raising the event.
    /// </summary>
    private void UnloadMeasurementRegistry()
    {
        if (measurementByIdMap == null) return;
        UnityEngine.Debug.Log("Unloading measurement registry");

        isMeasurementRegistryReady = false;

        var measurementIds = new List<string>(measurementByIdMap.Keys);
        foreach (var measurementId in measurementIds)
        {
            measurementByIdMap[measurementId].IsActual = false;

            DataChannel dataChannel = null;
            if (dataChannels.TryGetValue(measurementId, out dataChannel))
            {
                dataChannel.Clear();
                dataChannel.IsActual = false;
                dataChannels.Remove(measurementId);
            }

            SpectralDataChannel spectralDataChannel = null;
            if (spectralDataChannels.TryGetValue(measurementId, out spectralDataChannel))
            {
                spectralDataChannel.Clear();
                spectralDataChannel.IsActual = false;
                spectralDataChannels.Remove(measurementId);
            }
        }
        measurementByIdMap = null;
        if (MeasurementRemoved != null)
            MeasurementRemoved();
    }

    /// <summary>
    /// Zero while not connected; Connect sets it, and Disconnect resets it.
    /// </summary>
    public IntPtr AppHandle
    {
        get { return appHandle; }
    }

    /// <summary>
    /// Both flags are set before the native call, so a failed call or a null list still reports a
    /// changed, returned list, which is empty at that point. Users with null or empty names are
    /// skipped. The native list is released in the finally block.
    /// </summary>
    private void LoadUserList()
    {
        userList.Clear();

        userListChanged = true;
        userListReturned = true;

        IntPtr usersHandle;
        BFBLibResult getUserListResult = SVPrototypeApplicationGetUserList(appHandle, out usersHandle);
        if (!getUserListResult)
            return;
        if (usersHandle == IntPtr.Zero)
            return;
        try
        {
            var users = (SVPrototypeApplicationUserList) Marshal.PtrToStructure(usersHandle, typeof (SVPrototypeApplicationUserList));
            var userSize = Marshal.SizeOf(typeof (SVPrototypeApplicationUser));
            var i = users.Entries;
            // Computed one past the last struct, the same way as the measurement loop; a Size of 0
            // yields no users.
            var itemLimit = new IntPtr(users.Entries.ToInt64() + users.Size*userSize);
            for (; i != itemLimit; i = new IntPtr(i.ToInt64() + userSize))
            {
                var position = (SVPrototypeApplicationUser) Marshal.PtrToStructure(i, typeof (SVPrototypeApplicationUser));

                var userName = (string) (SVString) Marshal.PtrToStructure(position.Name, typeof (SVString));
                if (string.IsNullOrEmpty(userName))
                    continue;

                userList.Add(userName);
            }
        }
        finally
        {
            SVPrototypeApplicationReleaseUserList(appHandle, ref usersHandle);
        }
    }

    /// <summary>
    /// Null when no set is loaded, after an unload, after Disconnect, or after a failed
    /// LoadFeedbackChannelSet.
    /// </summary>
    public FeedbackChannelHandleSet LoadedFeedbackChannelSet
    {
        get { return loadedFeedbackChannelSet; }
    }

    /// <summary>
    /// A coroutine that raises logoNeedsDrawing and waits one frame at a time until
    /// logoDrawnAtLeastOnce becomes true, then runs postAction. It waits one more frame before
    /// clearing logoNeedsDrawing, so the logo stays requested through the frame after postAction.
    /// </summary>
    private IEnumerator WaitForLogoToDraw(Action postAction)
    {
        logoNeedsDrawing = true;
        logoDrawnAtLeastOnce = false;
        while (!logoDrawnAtLeastOnce)
            yield return null;
        postAction();
        yield return null;
        logoNeedsDrawing = false;
    }

    /// <summary>
    /// Sets the static instance after the base Awake logic, then loads the background and logo
    /// textures from Resources by path.
    /// </summary>
    protected override void OnAwake()
    {
        UnityEngine.Debug.Log("OnAwake.");
        base.OnAwake();

        instance = this;

        backgroundTexture = Resources.Load<Texture>("Mobile/Textures/white");
        logo = Resources.Load<Texture>("Mobile/Textures/LoadingLogo");
    }

    /// <summary>
    /// Always disconnects first, so calling it again replaces the old connection. Device
    /// authentication is checked only on the first call, and later calls reuse deviceAuthenticated.
    /// The connection string is the engine handle written as a decimal integer, for example
    /// "123456". If it doesn't parse, appHandle stays zero, IsConnected is false and nothing loads.
    /// </summary>
    public void Connect(string connectionString)
    {
        UnityEngine.Debug.Log("Connect.");
        Disconnect();

        if (!checkedAuthentication)
            CheckDeviceAuthentication();

        if(deviceAuthenticated)
        { 
            long handleAsInt64;
            if (long.TryParse(connectionString, out handleAsInt64))
                appHandle = new IntPtr(handleAsInt64);

            if (IsConnected())
            {
                LoadDeviceList();       // load all generic devices from the server side
                LoadFeebackClassRegistry(); // load feedback classes from server
                RetrieveRootDataDirectoryPath();
                LoadTrainingCategoryRegistry();
                RetrieveLoadedFeedbackChannelSet();
                // A session the engine still has open (recording or paused) is stopped, so the
                // client starts with no active session.
                CurrentSessionSyncTimer.Start(0);
                SyncCurrentSession();
                if (CurrentSession != null && CurrentSession.Status != SessionStatus.None)
                    StopCurrentSession();

                // PostConnect is deferred until the loading logo has been drawn at least once.
                StartCoroutine(WaitForLogoToDraw(PostConnect));
            }
        }
        else
        {
            // With no authentication, no engine data is loaded, and the loading logo is no longer
            // requested.
            logoNeedsDrawing = false;
        }
    }

    public bool IsConnected()
    {
        return appHandle != IntPtr.Zero;
    }

    /// <summary>
    /// Authentication of the connection is treated as the same thing as holding a non-zero handle.
    /// </summary>
    public bool IsAuth()
    {
        return IsConnected();
    }

    /// <summary>
    /// Only logs the message; nothing is transmitted.
    /// </summary>
    public void Send(string msgData, bool useDebugLog = true)
    {
        if (useDebugLog)
            UnityEngine.Debug.Log("Sent: " + msgData);
    }

    /// <summary>
    /// Splits a six-digit query into two-digit parts and multiplies them with offsets: a is the
    /// digits above 10000, b is the middle pair and c is the last pair. For example, 123456 gives
    /// a=12, b=34, c=56, so the result is 13 × 36 × 59 = 27612.
    /// </summary>
    public long CreateSocketAuthenticationResponse(long query)
    {
        var temp = query;
        var a = temp / 10000;
        temp -= a * 10000;
        var b = temp / 100;
        temp -= b * 100;
        var c = temp;
        var outRangeVal = (a + 1) * (b + 2) * (c + 3);
        return outRangeVal;
    }

    /// <summary>
    /// Unity's integer Random.Range excludes its maximum, so each part is 0 to 98. Values below 10
    /// get 10 added, giving 10 to 98, so each part fills exactly two digits. For example, parts 12,
    /// 34 and 56 give 123456, and a drawn 5 becomes 15.
    /// </summary>
    public long CreateSocketAuthenticationQuery()
    {
        var a = UnityEngine.Random.Range(0, 99);
        var b = UnityEngine.Random.Range(0, 99);
        var c = UnityEngine.Random.Range(0, 99);

        if (a < 10)
            a += 10;
        if (b < 10)
            b += 10;
        if (c < 10)
            c += 10;

        var query = a*10000 + b*100 + c;
        if (query > 999999)
            query = 239487;
        return query;
    }

    /// <summary>
    /// Recomputes the expected answer from the query and compares it exactly with the answer
    /// received.
    /// </summary>
    public bool VerifySocketAuthenticationResponse(long query, long response)
    {
        var result = CreateSocketAuthenticationResponse(query);
        return (result == response);
    }

    /// <summary>
    /// Asks the launcher app to answer an authentication query and verifies the answer. Without
    /// an answer the user needs the launcher app; without a verified answer, a purchase.
    /// </summary>
    private void CheckDeviceAuthentication()
    {
        long query = CreateSocketAuthenticationQuery();
        long response;
        bool answered = Launcher.LauncherApp.TryAnswerAuthenticationQuery(query, out response);
        // Authenticated only when the launcher answered and the answer matches. needLauncher is
        // set only when there was no answer, while needPurchaseLink is set whenever authentication
        // failed, including when there was no answer.
        deviceAuthenticated = answered && VerifySocketAuthenticationResponse(query, response);
        needLauncher = !answered;
        needPurchaseLink = !deviceAuthenticated;
        if (!deviceAuthenticated)
        {
            deviceAuthenticationMessage = answered
                ? "This device is not licensed to run this program."
                : "This device could not be authenticated: the launcher app did not answer. Please install and start the launcher app.";
        }
        // Set whatever the outcome, so Connect never repeats the check during this run, even after
        // a failure.
        checkedAuthentication = true;
    }


    /// <summary>
    /// Three states: null means pending or not requested, false means the load or parse failed, and
    /// true means success. true is returned once and then reset to null, so a poller sees a success
    /// only once; false persists until the next request.
    /// </summary>
    public bool? IsSessionParsed
    {
        get
        {
            if (sessionParsed == true)
            {
                sessionParsed = null;
                return true;
            }
            return sessionParsed;
        }
    }

    /// <summary>
    /// Clears the ready flag and all data channels in either case. Only when req is true are the
    /// registry and channels reloaded; with false the measurement map is left as it is.
    /// </summary>
    public void RequestMeasurementData(bool req)
    {
        isMeasurementRegistryReady = false;
        ClearAllDataChannels();
        mReceivingMeasurementData = req;
        if (mReceivingMeasurementData)
        {
            LoadMeasurementRegistry();
            UpdateDataChannels();
        }
    }

    /// <summary>
    /// Uses the type and subtype last stored by SVSetSessionType.
    /// </summary>
    public void SVSessionStart()
    {
        StartSession(currentSessionType,currentSessionSubType);
        StatusAlert.SetStatusToCurrent();
    }

    /// <summary>
    /// Closes any pause handle before stopping, so the stop doesn't happen while this client still
    /// holds a pause.
    /// </summary>
    public void SVSessionStop()
    {
        SVSessionResume();
        StopCurrentSession();
    }

    /// <summary>
    /// This client holds at most one pause handle. A second pause is a no-op until SVSessionResume
    /// closes the handle and clears it.
    /// </summary>
    public void SVSessionPause()
    {
        if (pauseHandle != null)
            return;

        pauseHandle = AcquireCurrentSessionPauseHandle();
    }

    public void SVSessionResume()
    {
        if (pauseHandle == null)
            return;

        pauseHandle.Close();
        pauseHandle = null;
    }

    /// <summary>
    /// Maps the session status to the legacy alert flags: no session or None means not started and
    /// not paused, Recording means started, and Paused means started and paused. Any other status
    /// leaves StatusAlert unchanged.
    /// </summary>
    private void SyncLegacySessionStatus()
    {
        if (CurrentSession == null || CurrentSession.Status == SessionStatus.None)
        {
            StatusAlert.SetSessionStarted(false);
            StatusAlert.SetSessionPaused(false);
            return;
        }

        if (CurrentSession.Status == SessionStatus.Recording)
        {
            StatusAlert.SetSessionStarted(true);
            StatusAlert.SetSessionPaused(false);
        }
        else if (CurrentSession.Status == SessionStatus.Paused)
        {
            StatusAlert.SetSessionStarted(true);
            StatusAlert.SetSessionPaused(true);
        }
    }

    /// <summary>
    /// Passing a null name list with count 0 asks the engine to load no feedback classes. The
    /// result is not checked.
    /// </summary>
    public void UnloadCurrentFeedbackSet()
    {
        UnityEngine.Debug.Log("Unloading the current feedback channel set");

        loadedFeedbackChannelSet = null;
        activeGenericLinkPropertyProvider.Delegatee = null;
        activeFeedbackLinkPropertyProvider.Delegatee = null;

        new BFBLibResult(SVPrototypeApplicationLoadFeedbackClasses(appHandle, null, 0, 0));
    }

    /// <summary>
    /// Validates every handle first; an invalid handle, an unknown or inactive class, or a channel
    /// number of at least the class's ChannelCount logs an error and returns with the current set
    /// still loaded. For example, with a ChannelCount of 2, channels 0 and 1 are accepted and 2 is
    /// rejected. An equal set that is already loaded is skipped.
    /// </summary>
    public void LoadFeedbackChannelSet(FeedbackChannelHandleSet feedbackChannelSet)
    {
        UnityEngine.Debug.Log("Loading a new feedback channel set");
        if(loadedFeedbackChannelSet != null && loadedFeedbackChannelSet.Equals(feedbackChannelSet))
        {
            UnityEngine.Debug.Log("Skip loading of this feedback channel set as it is already loaded");
            return;
        }

        foreach(var feedbackChannelHandle in feedbackChannelSet)
        {
            if (!feedbackChannelHandle.IsValid)
            {
                UnityEngine.Debug.LogError("Feedback channel handle " + feedbackChannelHandle + " is not valid");
                return;
            }

            var feedbackClass = FindFeedbackClass(feedbackChannelHandle.ClassName);
            if (feedbackClass == null)
            {
                UnityEngine.Debug.LogError(feedbackChannelHandle.ClassName + " - no such a feedback class exists");
                return;
            }
            if (!IsFeedbackClassActive(feedbackChannelHandle.ClassName))
            {
                UnityEngine.Debug.LogError("Feedback class " + feedbackChannelHandle.ClassName + " is not active");
                return;
            }

            if (feedbackChannelHandle.ChannelNumber >= feedbackClass.ChannelCount)
            {
                UnityEngine.Debug.LogError(feedbackChannelHandle + " - invalid channel number");
                return;
            }
        }

        // Thrown after validation, while the previous set is still loaded.
        if (feedbackChannelSet.PrimaryFeedbackChannelHandle != feedbackChannelSet.FallbackFeedbackChannelHandle)
            throw new ArgumentException("primary and fallback channels must be the same", "feedbackChannelSet");

        // The current set and its providers are cleared before the engine load. If the load fails,
        // no set stays loaded, and the providers point at the default class when there is one.
        loadedFeedbackChannelSet = null;
        activeGenericLinkPropertyProvider.Delegatee = null;
        activeFeedbackLinkPropertyProvider.Delegatee = null;

        // One name per handle, in enumeration order. primaryFeedbackClassIndex tells the engine
        // which entry is primary, and it stays 0 if no handle matches.
        var feedbackClassNames = new SVString[feedbackChannelSet.Count];
        try
        {
            var i = 0;
            var primaryFeedbackClassIndex = 0;
            foreach (var feedbackChannelHandle in feedbackChannelSet)
            {
                if (feedbackChannelHandle == feedbackChannelSet.PrimaryFeedbackChannelHandle)
                    primaryFeedbackClassIndex = i;

                feedbackClassNames[i] = SVString.Alloc(feedbackChannelHandle.ClassName);
                ++i;
            }

            var loadFeedbackClassesResult = new BFBLibResult(SVPrototypeApplicationLoadFeedbackClasses(
                appHandle, feedbackClassNames, feedbackClassNames.Length, primaryFeedbackClassIndex));
            if (!loadFeedbackClassesResult)
            {
                if (DefaultFeedbackClass != null)
                {
                    activeGenericLinkPropertyProvider.Delegatee = this.GetLinkPropertyProviderForFeedback<GenericLinkProperty>(DefaultFeedbackClass.Name);
                    activeFeedbackLinkPropertyProvider.Delegatee = this.GetLinkPropertyProviderForFeedback<FeedbackLinkProperty>(DefaultFeedbackClass.Name);
                }
                return;
            }
        }
        finally
        {
            // Frees every name slot whether the engine load succeeded, failed and returned early,
            // or threw.
            for (var i = 0; i < feedbackClassNames.Length; ++i)
                SVString.TryFree(ref feedbackClassNames[i]);
        }

        loadedFeedbackChannelSet = feedbackChannelSet;
        activeGenericLinkPropertyProvider.Delegatee = this.GetLinkPropertyProviderForFeedback<GenericLinkProperty>(loadedFeedbackChannelSet.PrimaryFeedbackChannelHandle.ClassName);
        activeFeedbackLinkPropertyProvider.Delegatee = this.GetLinkPropertyProviderForFeedback<FeedbackLinkProperty>(loadedFeedbackChannelSet.PrimaryFeedbackChannelHandle.ClassName);

        // Only channels with calibration settings are touched: auto-recalibration is disabled for
        // the class, then the starting and target levels are applied, keyed by class name.
        foreach (var feedbackChannelHandle in loadedFeedbackChannelSet)
        {
            if (feedbackChannelHandle.CalibrationSettings == null)
                continue;

            GenericDevice.DisableAutoRecalibrate(feedbackChannelHandle.ClassName);
            GenericDevice.SetStartingLevel(feedbackChannelHandle.ClassName, feedbackChannelHandle.CalibrationSettings.Value.StartingLevel);
            GenericDevice.SetTargetLevel(feedbackChannelHandle.ClassName, feedbackChannelHandle.CalibrationSettings.Value.TargetLevel);
        }
    }

    /// <summary>
    /// The engine's result is not checked; the comment string is freed afterwards either way.
    /// </summary>
    public void AddSessionUserComment(string userComment)
    {
        var comment = SVString.Alloc(userComment);
        try
        {
            new BFBLibResult(SVPrototypeApplicationAddSessionUserComment(appHandle, comment));
        }
        finally
        {
            SVString.TryFree(ref comment);
        }
    }

    private IEnumerator LoadSession(string fullPath)
    {
        var www = new WWW("file://" + fullPath);
        yield return www;

        if (!string.IsNullOrEmpty(www.error))
        {
            sessionParsed = false;
            yield break;
        }

        OnSessionLoaded(System.Text.Encoding.UTF8.GetString(www.bytes));
    }

    /// <summary>
    /// Replaces the shared SVSession.currentSession before parsing. If parsing throws,
    /// sessionParsed becomes false so pollers see a failure, and the exception is then rethrown.
    /// </summary>
    private void OnSessionLoaded(string sessionData)
    {
        try
        {
            SVSession.currentSession = new SVSession();
            sessionParsed = SVSession.currentSession.ParseXML(sessionData);
        }
        catch (System.Exception)
        {
            sessionParsed = false;
            throw;
        }
    }

    /*******************
     * Call to start emulated session parser process
     ******************/
    public void RequestSessionFromServer(string filename)
    {
        // Reset to null so IsSessionParsed reports pending until the coroutine finishes. The file
        // name is relative to userSessionsDirectoryPath, which SVSetUser and Disconnect reset to
        // empty.
        sessionParsed = null;
        StartCoroutine(LoadSession(Path.Combine(userSessionsDirectoryPath, filename)));
    }

    /*********************************
     * This function gets the full user list and stores it in a List<string>.
     * The gui grabs the list with GUIGetUserList
     ********************************/
    public void RequestUserListFromServer()
    {
        // LoadUserList runs synchronously and sets userListReturned back to true before this
        // returns.
        userListReturned = false;
        LoadUserList();        
    }

    /********************
     * Add a new user and reload the user list.
     *********************/
    public bool SVAddUser(string userName, string iconFilename)
    {
        // The list is reloaded whether or not the add succeeded. The native result is returned as
        // a bool through BFBLibResult.
        userListReturned = false;

        var userNameStr = SVString.Alloc(userName);

        BFBLibResult addOpResult;
        try
        {
            addOpResult = SVPrototypeApplicationAddUser(appHandle, userNameStr);
        }
        finally
        {
            // An empty name is the shared SVString.Empty, which is never freed.
            SVString.TryFree(ref userNameStr);
        }

        LoadUserList();

        return addOpResult;
    }

    /*********************************
     * Sets the current user to this value.
     *******************************/
    public void SVSetUser(string userName)
    {
        // The old user's path, ActiveUser state and session review are cleared before the engine
        // call. LoadCurrentUser runs even if the engine rejected the user.
        userSessionsDirectoryPath = string.Empty;

        ActiveUser.instance.Reset();
        SessionReview.Clear();

        var userNameStr = SVString.Alloc(userName);
        try
        {
            new BFBLibResult(SVPrototypeApplicationSetUser(appHandle, userNameStr));
        }
        finally
        {
            SVString.TryFree(ref userNameStr);
        }

        LoadCurrentUser();
    }

    /*******************************
     * Removes a user with a given name and reloads the user list
     *******************************/
    public bool SVRemoveUser(string userName)
    {
        // Same flow as SVAddUser: the list is reloaded after any outcome, and the native result is
        // returned.
        userListReturned = false;

        var userNameStr = SVString.Alloc(userName);
        BFBLibResult removeOpResult;
        try
        {
            removeOpResult = SVPrototypeApplicationRemoveUser(appHandle, userNameStr);
        }
        finally
        {
            SVString.TryFree(ref userNameStr);
        }

        LoadUserList();

        return removeOpResult;
    }

    /*******************
     * Reloads the user list.
     * Call GUIGetUserList to pull out the value.
     *******************/
    public void SVGetUserList()
    {
        RequestUserListFromServer();        
    }

    /* Returns true if list has been altered */

    public bool GetUserListChanged()
    {
        // Consume-once flag: the first call after a reload returns true, and later calls return
        // false until LoadUserList runs again.
        if (userListChanged)
        {
            userListChanged = false;
            return true;
        }

        return false;
    }

    public bool GetUserListReturned()
    {
        return userListReturned;
    }

    /*******************
     * The GUI calls this function to get the list.
     * Call GetUserListChanged to determine when there is new data
     * That has not yet been consumed.
     ******************/
    public List<string> GUIGetUserList()
    {
        return userList;
    }

    /*********************
     * This function sets the current session type.
     ********************/
    public void SVSetSessionType(string sessionType, string sessionSubType)
    {
        // An empty type keeps the previous type but clears the subtype. For example, ("", "x")
        // leaves currentSessionType unchanged and sets currentSessionSubType to "".
        if (sessionType != "")
        {
            currentSessionType = sessionType;
            currentSessionSubType = sessionSubType;
        }
        else
        {
            currentSessionSubType = "";
        }
    }

    /*********************
     * Gets the name of the current session.
     ********************/
    public string GetCurrentSessionTypeName()
    {
        return currentSessionType;
    }

    public string GetCurrentSessionSubTypeName()
    {
        return currentSessionSubType;
    }

    /************************
     * Sets the flags of the given user.
     ***********************/
    public void SVSetUserFlags(string name, string flags)
    {
        // Both strings are created before the try, so the finally block can free whichever ones
        // were allocated even if a later Alloc throws.
        var userNameStr = new SVString();
        var flagsStr = new SVString();
        try
        {
            userNameStr = SVString.Alloc(name);
            flagsStr = SVString.Alloc(flags);
            new BFBLibResult(SVPrototypeApplicationSetUserFlags(appHandle, userNameStr, flagsStr));
        }
        finally
        {
            SVString.TryFree(ref userNameStr);
            SVString.TryFree(ref flagsStr);
        }
    }

    /**********************************
     * These functions set the breath time.
     *********************************/
    public void SVSetBreathTime(float val, int save)
    {
        // BreathTimeChanged fires only when the engine accepted the value. Saving to the user's
        // profile is in the finally block, so when save is non-zero it runs even if the set failed
        // or a handler threw.
        try
        {
            if (new BFBLibResult(SVPrototypeApplicationSetBreathPacerBreathTime(appHandle, val)) && BreathTimeChanged != null)
                BreathTimeChanged(this, val);
        }
        finally
        {
            if (save != 0)
            {
                var userNameStr = SVString.Alloc(ActiveUser.instance.GetName());
                try
                {
                    new BFBLibResult(SVPrototypeApplicationSetUserOptimalSecondsPerBreath(appHandle, userNameStr, val));
                }
                finally
                {
                    SVString.TryFree(ref userNameStr);
                }
            }
        }
    }

    /// <summary>
    /// The engine steps the breath time in the unit chosen by IsBreathsPerMinute, then the
    /// resulting value is read back. That value is stored on ActiveUser and saved as the user's
    /// optimal seconds per breath. A failure in either of the first two calls returns without
    /// changing anything. The event fires even if the save fails, since that result isn't checked.
    /// </summary>
    public void SVDecBreathTime()
    {
        var temp = new BFBLibResult(SVPrototypeApplicationBreathPacerDecrementBreathTime(appHandle, ActiveUser.instance.IsBreathsPerMinute));
        if(!temp)
            return;

        double val;
        temp = new BFBLibResult(SVPrototypeApplicationGetBreathPacerBreathTime(appHandle, out val));
        if (!temp)
            return;

        ActiveUser.instance.BreathTime = (float)val;
        var userNameStr = SVString.Alloc(ActiveUser.instance.GetName());
        try
        {
            temp = new BFBLibResult(SVPrototypeApplicationSetUserOptimalSecondsPerBreath(appHandle, userNameStr, val));
        }
        finally
        {
            SVString.TryFree(ref userNameStr);
        }

        if (BreathTimeChanged != null)
            BreathTimeChanged(this, ActiveUser.instance.BreathTime);
    }

    /// <summary>
    /// Mirror of SVDecBreathTime using the engine's increment, with the same read-back, save and
    /// event order.
    /// </summary>
    public void SVIncBreathTime()
    {
        var temp = new BFBLibResult(SVPrototypeApplicationBreathPacerIncrementBreathTime(appHandle, ActiveUser.instance.IsBreathsPerMinute));
        if (!temp)
            return;

        double val;
        temp = new BFBLibResult(SVPrototypeApplicationGetBreathPacerBreathTime(appHandle, out val));
        if (!temp)
            return;

        ActiveUser.instance.BreathTime = (float)val;
        var userNameStr = SVString.Alloc(ActiveUser.instance.GetName());
        try
        {
            temp = new BFBLibResult(SVPrototypeApplicationSetUserOptimalSecondsPerBreath(appHandle, userNameStr, val));
        }
        finally
        {
            SVString.TryFree(ref userNameStr);
        }

        if (BreathTimeChanged != null)
            BreathTimeChanged(this, ActiveUser.instance.BreathTime);
    }

    /// <summary>
    /// Chooses between the engine's enable and disable calls; the result is not checked.
    /// </summary>
    public void SVSetUseTotalBreathTime(bool set)
    {
        if (set)
            new BFBLibResult(SVPrototypeApplicationBreathPacerEnableTotalBreathTimeUseForPercentBreathTimes(appHandle));
        else
            new BFBLibResult(SVPrototypeApplicationBreathPacerDisableTotalBreathTimeUseForPercentBreathTimes(appHandle));
    }

    /// <summary>
    /// This and the next two setters pass the percentage straight to the breath pacer and ignore
    /// the result.
    /// </summary>
    public void SVSetBreathHoldInPercent(float val)
    {
        new BFBLibResult(SVPrototypeApplicationBreathPacerSetHoldInPercent(appHandle, val));
    }

    public void SVSetBreathHoldOutPercent(float val)
    {
        new BFBLibResult(SVPrototypeApplicationBreathPacerSetHoldOutPercent(appHandle, val));
    }

    public void SVSetBreathPercent(float val)
    {
        new BFBLibResult(SVPrototypeApplicationBreathPacerSetBreathTimePercent(appHandle, val));
    }

    /************************
     * This is used to store the last graphing screen of the active user.
     ************************/
    public void SVSendLastGraphingScreen(string screen)
    {
        // Created before the try so the finally block frees both strings, whatever failed.
        var name = new SVString();
        var screenStr = new SVString();
        try
        {
            name = SVString.Alloc(ActiveUser.instance.GetName());
            screenStr = SVString.Alloc(screen);
            new BFBLibResult(SVPrototypeApplicationSetUserLastGraphingScreen(appHandle, name, screenStr));
        }
        finally
        {
            SVString.TryFree(ref name);
            SVString.TryFree(ref screenStr);
        }
    }

    /// <summary>
    /// Same digit split as the socket response, with seed added to each factor. For example, query
    /// 123456 with seed 1 gives 14 × 37 × 60 = 31080; seed 0 gives the plain socket response.
    /// </summary>
    public static long CreateFeatureVerificationResponse(long query, long seed)
    {
        var temp = query;
        var a = temp / 10000;
        temp -= a * 10000;
        var b = temp / 100;
        temp -= b * 100;
        var c = temp;
        var outRangeVal = (a + 1 + seed) * (b + 2 + seed) * (c + 3 + seed);
        return outRangeVal;
    }

    public void SVExportMultisession()
    {
        // Always throws NotSupportedException.
        throw new NotSupportedException();
    }

    /// <summary>
    /// Does nothing when not connected. Engine-side cleanup comes first: the pause is released, the
    /// session stopped, pause handles closed and sample buffers released, all while appHandle is
    /// still valid. Local caches are cleared next, then the handle is zeroed, and OnDisconnect runs
    /// last.
    /// </summary>
    public void Disconnect()
    {
        if (appHandle == IntPtr.Zero)
            return;

        logoNeedsDrawing = true;

        // Resume comes before stop so that the session is stopped without this client's pause
        // handle still open.
        if (pauseHandle != null)
            SVSessionResume();
        if (CurrentSession != null && CurrentSession.Status != SessionStatus.None)
            SVSessionStop();
        CloseAllCurrentSessionPauseHandles();

        // The engine goes with the connection, so its sample buffers are released now.
        foreach (var urgent in urgentMeasurementSubscribers.Values)
            new BFBLibResult(SVPrototypeApplicationReleaseScalarMeasurementReadingBuffer(appHandle, ref urgent.Buffer));
        urgentMeasurementSubscribers.Clear();

        // Nulls the measurement map and raises MeasurementRemoved when a map existed.
        UnloadMeasurementRegistry();

        userListChanged = false;
        userListReturned = false;

        sessionParsed = null;

        currentSessionType = string.Empty;
        currentSessionSubType = string.Empty;

        userList.Clear();

        loadedFeedbackChannelSet = null;

        sessionStatisticsByCategory.Clear();
        sessionStatisticsBySessionType.Clear();
        sessionStatisticsByCategoryComplex.Clear();

        trainingCategoryList.Clear();

        ClearAllLinkProperties();

        // Zeroed only after every call above that needs the handle has run.
        appHandle = IntPtr.Zero;

        ActiveUser.instance.Reset();
        SessionReview.Clear();

        userSessionsDirectoryPath = string.Empty;
        rootDataDirectoryPath = string.Empty;

        OnDisconnect();
    }

    /// <summary>
    /// The int is cast to ActiveUser.DifficultyLevel and converted to its string. The level is
    /// saved for the user and then applied to the engine, after which the user feedback and the
    /// loaded channel set are refreshed.
    /// </summary>
    public void SVSetDifficultyLevel(int difficultyLevel)
    {
        var userNameStr = SVString.Alloc(ActiveUser.instance.GetName());
        var difficultyLevelStr = SVString.Alloc(ActiveUser.GetDifficultyLevelString((ActiveUser.DifficultyLevel)difficultyLevel));
        try
        {
            new BFBLibResult(SVPrototypeApplicationSetUserDifficultyLevel(appHandle, userNameStr, difficultyLevelStr));
            new BFBLibResult(SVPrototypeApplicationSetDifficultyLevel(appHandle, difficultyLevelStr));
        }
        finally
        {
            SVString.TryFree(ref userNameStr);
            SVString.TryFree(ref difficultyLevelStr);
        }

        LoadCurrentUserFeedback();
        RetrieveLoadedFeedbackChannelSet();
    }

    /// <summary>
    /// The private setters are empty, so assigning these properties does nothing; the backing
    /// fields are written directly instead.
    /// </summary>
    public string UserSessionsDirectoryPath { get { return userSessionsDirectoryPath; } private set { } }
    public string RootDataDirectoryPath { get { return rootDataDirectoryPath; } private set { } }

    /// <summary>
    /// Returns null for an index outside the list, for example -1 or CategoryCount.
    /// </summary>
    public ITrainingCategory GetCategoryAt(int index)
    {
        if (index < 0 || index >= trainingCategoryList.Count)
            return null;
        return trainingCategoryList[index];
    }

    public int CategoryCount
    {
        get { return trainingCategoryList.Count; }
    }

    /// <summary>
    /// Returns the first category whose name matches exactly, or null if none does.
    /// </summary>
    public ITrainingCategory FindCategory(string categoryName)
    {
        foreach (var cat in trainingCategoryList)
            if (cat.Name == categoryName) return cat;

        return null;
    }
    /// <summary>
    /// == on an interface type compares references, so only the same object counts, not an equal
    /// copy.
    /// </summary>
    public bool CategoryExists(ITrainingCategory category)
    {
        foreach (var cat in trainingCategoryList)
            if (cat == category) return true;

        return false;
    }

    public void RunItem(ITrainingCategoryItem item)
    {
        // Always throws NotSupportedException.
        throw new NotSupportedException();
    }
}
