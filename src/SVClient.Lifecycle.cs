/*
 * Manages the client's lifecycle and per-frame work through native application calls on the shared
 * appHandle. It keeps the session audio-mode preference and the current mode in step with what was
 * last sent to the server side. It loads the current user, the user's data directories and the
 * device status from native memory, and releases each native allocation in a finally block. It
 * draws either the logo or an authentication-failure screen with buttons that quit the process. It
 * also builds the fixed list of training categories. Update does nothing until IsConnected is
 * true, then polls status, data channels, a once-a-second session sync and the link properties, in
 * that order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using TeldeTix;
using TeldeTix.Activation;
using TeldeTix.Alive.Links.Enumeration;
using TeldeTix.Biofeedback;
using TeldeTix.Diagnostics;
using TeldeTix.Input;
using TeldeTix.Links;
using TeldeTix.Links.Enumeration;
using TeldeTix.Mobile;
using static TeldeTix.Mobile.Calc;
using TeldeTix.Session;
using TeldeTix.SessionStatistics;
using UnityEngine;
using Object = UnityEngine.Object;
using Screen = TeldeTix.Screen;

#pragma warning disable 162
#pragma warning disable 219
#pragma warning disable 649

public partial class SVClient : Singleton<SVClient>,
                        IEnumerable,
                        IEnumerable<Measurement>,
                        IKeyboardMonitor,
                        IFeedbackActivationManager,
                        IProductActivationManager,
                        IBreathPacer,
                        IFeedbackClassRegistry,
                        IDeviceManager,
                        IMeasurementRegistry,
                        ITrainingCategoryManager,
                        IEnumerable<LinkPropertyProviderRegistryEntry<GenericLinkProperty>>,
                        ILinkPropertyProvider<GenericLinkProperty>,
                        ILinkPropertyProvider<UtilLinkProperty>,
                        ILinkPropertyProviderRegistry<GenericLinkProperty>,
                        ISessionManager,
                        ILinkPropertyProvider<LegacyLinkProperty>,
                        ILinkPropertyProviderRegistry<FeedbackLinkProperty>,
                        IEnumerable<LinkPropertyProviderRegistryEntry<FeedbackLinkProperty>>,
                        ILinkPropertyProvider<FeedbackLinkProperty>,
                        ISessionStatisticProvider
{
    /// <summary>
    /// The getter reads the cached nullable field first, then InternalSessionAudioModePreference,
    /// and caches that value only when it is non-null. When both are null it returns
    /// NeverRecordAudio without caching, so a later read looks at the internal store again. The
    /// setter skips the write only when a cached value exists and matches. Otherwise it updates
    /// both the cache and the internal store.
    /// </summary>
    public SessionAudioMode SessionAudioModePreference
    {
        get
        {
            if (sessionAudioModePreference != null)
            {
                return sessionAudioModePreference.Value;
            }
            SessionAudioMode? preference = InternalSessionAudioModePreference;
            if (preference == null)
            {
                return SessionAudioMode.NeverRecordAudio;
            }
            sessionAudioModePreference = preference;
            return sessionAudioModePreference.Value;
        }
        set
        {
            if (sessionAudioModePreference != null && value == sessionAudioModePreference.Value)
            {
                return;
            }
            sessionAudioModePreference = (SessionAudioMode?)value;
            InternalSessionAudioModePreference = (SessionAudioMode?)value;
        }
    }

    private void SendSessionAudioMode(SessionAudioMode sessionAudioMode)
    {
        Debug.LogError("Method not implemented");
    }

    /// <summary>
    /// The getter prefers the locally chosen mode, then the last known server-side mode, then
    /// NeverRecordAudio. The setter clears serverSideSessionAudioMode before passing the new value
    /// on, so the server-side value counts as unknown until it is set again. This lets
    /// UpdateSessionAudioMode's null branch resend the current mode.
    /// </summary>
    public SessionAudioMode CurrentSessionAudioMode
    {
        get
        {
            if (currentSessionAudioMode != null)
            {
                return currentSessionAudioMode.Value;
            }
            if (serverSideSessionAudioMode != null)
            {
                return serverSideSessionAudioMode.Value;
            }
            return SessionAudioMode.NeverRecordAudio;
        }
        set
        {
            if (currentSessionAudioMode != null && value == currentSessionAudioMode.Value)
            {
                return;
            }
            currentSessionAudioMode = value;
            serverSideSessionAudioMode = null;
            SendSessionAudioMode(currentSessionAudioMode.Value);
        }
    }

    /// <summary>
    /// Reconciles the server-side mode with what this build allows. Non-pioneer builds are forced
    /// to NeverRecordAudio, which is sent only when the server-side value is unknown or differs.
    /// Pioneer builds send the current mode, or the preference if no current mode is set, when the
    /// server-side value is unknown. When the server-side value is known, they resend only if a
    /// current mode is set and differs from it. A known server-side value with no current mode set
    /// sends nothing, even if the preference differs.
    /// </summary>
    private void UpdateSessionAudioMode()
    {
        if (!IsPioneerVersion)
        {
            // Example: a stored server-side value of NeverRecordAudio skips the send, while null
            // or any other value clears the field and sends NeverRecordAudio.
            if (serverSideSessionAudioMode == null || serverSideSessionAudioMode.Value != SessionAudioMode.NeverRecordAudio)
            {
                serverSideSessionAudioMode = null;
                SendSessionAudioMode(SessionAudioMode.NeverRecordAudio);
            }
            return;
        }
        if (serverSideSessionAudioMode == null)
        {
            if (currentSessionAudioMode == null)
            {
                SendSessionAudioMode(SessionAudioModePreference);
            }
            else
            {
                SendSessionAudioMode(currentSessionAudioMode.Value);
            }
        }
        else if (currentSessionAudioMode != null && serverSideSessionAudioMode.Value != currentSessionAudioMode.Value)
        {
            serverSideSessionAudioMode = null;
            SendSessionAudioMode(currentSessionAudioMode.Value);
        }
    }

    /// <summary>
    /// Both native strings start as default values so the finally block can tell, through Data,
    /// which ones were actually allocated. If the second Alloc throws, the first string is still
    /// freed and the exception propagates before LoadUserList runs. userListReturned is cleared
    /// first, and the list is reloaded whether or not the rename succeeded. The native result is
    /// then converted to bool.
    /// </summary>
    public bool RenameUser(string existingUserName, string newUserName)
    {
        userListReturned = false;
        TeldeTix.BFBLibInterop.SVString existingName = new TeldeTix.BFBLibInterop.SVString();
        TeldeTix.BFBLibInterop.SVString newName = new TeldeTix.BFBLibInterop.SVString();
        BFBLibResult result;
        try
        {
            existingName = TeldeTix.BFBLibInterop.SVString.Alloc(existingUserName);
            newName = TeldeTix.BFBLibInterop.SVString.Alloc(newUserName);
            result = (BFBLibResult)SVPrototypeApplicationRenameUser(appHandle, existingName, newName);
        }
        finally
        {
            if (existingName.Data != IntPtr.Zero)
            {
                TeldeTix.BFBLibInterop.SVString.TryFree(ref existingName);
            }
            if (newName.Data != IntPtr.Zero)
            {
                TeldeTix.BFBLibInterop.SVString.TryFree(ref newName);
            }
        }
        LoadUserList();
        return (bool)result;
    }

    /// <summary>
    /// Returns at once unless logoNeedsDrawing is set. The text style is built only on the first
    /// call and then reused.
    /// </summary>
    private void DrawLogo()
    {
        if (!logoNeedsDrawing)
        {
            return;
        }
        if (connectingMessageTextStyle == null)
        {
            connectingMessageTextStyle = new GUIStyle();
            connectingMessageTextStyle.font =
                DefaultFontProvider.GetFont(Screen.AdjustFontSize(SVClient.MAXBUTTONS));
            connectingMessageTextStyle.wordWrap = false;
            connectingMessageTextStyle.normal.textColor = new Color(
                0.247f,
                0.247f,
                0.247f,
                0.76f);
            connectingMessageTextStyle.clipping = TextClipping.Overflow;
            connectingMessageTextStyle.alignment = TextAnchor.LowerCenter;
        }
        // OnGUI also runs for layout and input events, so only a Repaint event counts as the logo
        // having been drawn.
        if (Event.current.type == EventType.Repaint)
        {
            logoDrawnAtLeastOnce = true;
        }
        Rect logoRect = new Rect(0, 0, Screen.Width, Screen.Height);
        // The background texture is drawn under the logo only when the logo is narrower or shorter
        // than the screen. Both textures fill the full-screen rect with ScaleAndCrop.
        if (logo.width < Screen.Width || logo.height < Screen.Height)
        {
            GUI.DrawTexture(logoRect, backgroundTexture, ScaleMode.ScaleAndCrop, false);
        }
        GUI.DrawTexture(logoRect, logo, ScaleMode.ScaleAndCrop, false);
    }

    /// <summary>
    /// The pixel matrix is loaded before any drawing, so every rect below is in screen pixels. The
    /// authentication screen appears only after the check has run and failed. Before the check, or
    /// after a pass, the logo is drawn.
    /// </summary>
    private void OnGUI()
    {
        Screen.GUI.LoadPixelMatrix();

        if (!deviceAuthenticated && checkedAuthentication)
        {
            // Textures are loaded from Resources on first use and kept in fields. The negated
            // checks use Unity's object-to-bool conversion, so a destroyed texture is loaded
            // again.
            if (!horizontalLogo)
            {
                horizontalLogo = Resources.Load<Texture>("Mobile/Textures/iFeelLogoHorizontal");
            }
            float horizontalLogoAspectRatio = (float)horizontalLogo.width / (float)horizontalLogo.height;
            if (!buttonTexture)
            {
                buttonTexture = Resources.Load<Texture2D>("Mobile/Textures/MMBottomButton");
            }
            if (!buttonOverTexture)
            {
                buttonOverTexture = Resources.Load<Texture2D>("Mobile/Textures/MMBottomButtonOver");
            }
            GUIStyle authenticationMessageStyle = new GUIStyle();
            authenticationMessageStyle.fontSize = 36;
            authenticationMessageStyle.normal.textColor = new Color(0.2f, 0.2f, 0.2f, 1.0f);
            authenticationMessageStyle.alignment = TextAnchor.LowerLeft;
            authenticationMessageStyle.wordWrap = true;
            GUIStyle buttonStyle = new GUIStyle(GUI.skin.button);
            buttonStyle.fontSize = 40;
            buttonStyle.normal.textColor = new Color(1, 1, 1, 1);
            buttonStyle.normal.background = buttonTexture;
            buttonStyle.hover.background = buttonOverTexture;
            buttonStyle.active.background = buttonOverTexture;
            buttonStyle.alignment = TextAnchor.MiddleCenter;
            buttonStyle.wordWrap = true;
            // Example on a 1080×1920 screen: frameWidth is 1080/20 = 54 and logoHeight is 1920/9 =
            // 213 (integer division). With a logo aspect ratio of 4.0, logoWidth is 852.
            int frameWidth = UnityEngine.Screen.width / 20;
            int logoHeight = UnityEngine.Screen.height / 9;
            int logoWidth = (int)(logoHeight * horizontalLogoAspectRatio);

            GUI.DrawTexture(new Rect(frameWidth, frameWidth, logoWidth, logoHeight), horizontalLogo);
            // The layout area starts one frame below the logo. On the 1080×1920 example it begins
            // at y = 54 + 213 + 54 = 321, and it is 1080 − 108 wide and 1920 − 108 tall.
            GUILayout.BeginArea(new Rect(
                    frameWidth,
                    frameWidth + logoHeight + frameWidth,
                    UnityEngine.Screen.width - (frameWidth * 2),
                    UnityEngine.Screen.height - (frameWidth * 2)));
            GUILayout.BeginVertical();
            GUILayout.Label(deviceAuthenticationMessage.LocalizedValue, authenticationMessageStyle);
            GUILayout.Space(frameWidth);
            // Each button quits the application and then kills the current process.
            if (GUILayout.Button(LocalizationProvider.GetLocalizedValue("OK"), buttonStyle))
            {
                Application.Quit();
                System.Diagnostics.Process.GetCurrentProcess().Kill();
            }
            if (needLauncher)
            {
                GUILayout.Space(frameWidth);
                if (GUILayout.Button(LocalizationProvider.GetLocalizedValue("Get iFeel Launcher App"), buttonStyle))
                {
                    // The address is looked up through LocalizationProvider, so the page that
                    // opens is whatever the localizer returns for that key.
                    Application.OpenURL(LocalizationProvider.GetLocalizedValue("http://play.google.com/store/apps/details?id=com.teldetix.iFeelCoach"));
                    Application.Quit();
                    System.Diagnostics.Process.GetCurrentProcess().Kill();
                }
            }
            if (needPurchaseLink)
            {
                GUILayout.Space(frameWidth);
                if (GUILayout.Button(LocalizationProvider.GetLocalizedValue("Learn More & Purchase"), buttonStyle))
                {
                    Application.OpenURL(LocalizationProvider.GetLocalizedValue("http://www.selsanex.com/#!launcher/l1fre"));
                    Application.Quit();
                    System.Diagnostics.Process.GetCurrentProcess().Kill();
                }
            }
            GUILayout.EndVertical();
            GUILayout.EndArea();
        }
        else
        {
            DrawLogo();
        }
    }

    /// <summary>
    /// Created on first access, so Update can read Time without a separate setup step.
    /// </summary>
    private StopWatch CurrentSessionSyncTimer
    {
        get
        {
            if (currentSessionSyncTimer == null)
            {
                currentSessionSyncTimer = new StopWatch();
            }
            return currentSessionSyncTimer;
        }
    }

    /// <summary>
    /// Per-frame order: device status first, then data channels (only while measurement data is
    /// being received), then the session sync, then the link properties.
    /// </summary>
    private void Update()
    {
        if (!IsConnected())
        {
            return;
        }

        UpdateStatus();

        if (mReceivingMeasurementData)
        {
            UpdateDataChannels();
        }

        // Once the timer reads 1 or more, it is restarted at 0 before syncing, so the sync runs at
        // most once per timer unit rather than every frame.
        if (CurrentSessionSyncTimer.Time >= 1)
        {
            CurrentSessionSyncTimer.Start(0);
            SyncCurrentSession();
        }

        UpdateAllLinkProperties();
    }

    /// <summary>
    /// Quitting lets the connection disconnect the client and release the engine.
    /// </summary>
    public void Close()
    {
        Application.Quit();
    }

    /// <summary>
    /// State is cleared before the native call, so each early return leaves no user loaded and an
    /// empty sessions path. The first try block reads the user record; its finally releases the
    /// native user on every path. A return inside that try for an empty name still releases the
    /// user, but it skips the data-directory lookup further down. Any other exception resets the
    /// active user and is rethrown.
    /// </summary>
    private void LoadCurrentUser()
    {
        userSessionsDirectoryPath = String.Empty;
        ActiveUser.instance.Reset();
        SessionReview.Clear();
        IntPtr user;
        BFBLibResult result = (BFBLibResult)SVPrototypeApplicationGetCurrentUser(appHandle, out user);
        if (!(bool)result)
        {
            return;
        }
        if (user == IntPtr.Zero)
        {
            return;
        }
        try
        {
            SVPrototypeApplicationUser managedUser = (SVPrototypeApplicationUser)(Marshal.PtrToStructure(user, typeof(SVPrototypeApplicationUser)));
            string sString = (TeldeTix.BFBLibInterop.SVString)(Marshal.PtrToStructure(managedUser.Name, typeof(TeldeTix.BFBLibInterop.SVString)));
            if (String.IsNullOrEmpty(sString))
            {
                return;
            }
            ActiveUser.instance.SetName(sString);
            // A stored breath time of 0 means none is set. It falls back to 7 seconds and is
            // passed with a second argument of 1 instead of 0.
            if (managedUser.OptimalSecondsPerBreath != 0)
            {
                ActiveUser.instance.BreathTime = (float)managedUser.OptimalSecondsPerBreath;

                SVSetBreathTime((float)ActiveUser.instance.BreathTime, 0);
            }
            else
            {
                ActiveUser.instance.BreathTime = 7.0f;

                SVSetBreathTime(7.0f, 1);
            }
            // The graphing screens and the flags are each parsed in their own try, so malformed
            // data there is only logged and the rest of the load continues.
            try
            {
                string lastGraphingScreen = (TeldeTix.BFBLibInterop.SVString)(Marshal.PtrToStructure(managedUser.LastGraphingScreen, typeof(TeldeTix.BFBLibInterop.SVString)));
                ActiveUser.instance.ParseGraphingScreens(lastGraphingScreen);
            }
            catch (Exception e)
            {
                Debug.Log(e.Message);
            }
            try
            {
                Debug.Log("Parsing User Flags");
                string flags = (TeldeTix.BFBLibInterop.SVString)(Marshal.PtrToStructure(managedUser.Flags, typeof(TeldeTix.BFBLibInterop.SVString)));
                ActiveUser.instance.SetUserFlags(flags);
            }
            catch (Exception e)
            {
                Debug.Log(e.Message);
            }
            if (managedUser.DifficultyLevel != IntPtr.Zero)
            {
                String difficultyString = (TeldeTix.BFBLibInterop.SVString)(Marshal.PtrToStructure(managedUser.DifficultyLevel, typeof(TeldeTix.BFBLibInterop.SVString)));
                if (!String.IsNullOrEmpty(difficultyString))
                {
                    ActiveUser.instance.CurrentDifficultyLevel = ActiveUser.ParseDifficultyLevel(difficultyString);
                }
            }
            // Count is the enum's sentinel, not a real level, so it is replaced with Standard
            // before the level is sent to the native side.
            if (ActiveUser.instance.CurrentDifficultyLevel == ActiveUser.DifficultyLevel.Count)
            {
                ActiveUser.instance.CurrentDifficultyLevel = ActiveUser.DifficultyLevel.Standard;
            }

            SVSetDifficultyLevel((int)ActiveUser.instance.CurrentDifficultyLevel);

            FeedbackClass feedback = null;
            if (managedUser.FeedbackType != IntPtr.Zero)
            {
                string feedbackTypeString = (TeldeTix.BFBLibInterop.SVString)(Marshal.PtrToStructure(managedUser.FeedbackType, typeof(TeldeTix.BFBLibInterop.SVString)));
                if (!String.IsNullOrEmpty(feedbackTypeString))
                {
                    feedback = FindFeedbackClass(feedbackTypeString);
                }
            }
            // A missing, unknown or inactive feedback class falls back to DefaultFeedbackClass, so
            // feedback.Name below is never read from null.
            if ((feedback == null) || (!IsFeedbackClassActive(feedback.Name)))
            {
                feedback = DefaultFeedbackClass;
            }
            ActiveUser.instance.Feedback = feedback.Name;

            LoadFeedbackChannelSet(new FeedbackChannelHandleSet(
                                       new FeedbackChannelHandle(ActiveUser.instance.Feedback)));
            // The user is marked loaded only after the feedback channel set is loaded. The breath
            // settings that follow (10% hold in, 10% hold out, total breath time on) are applied
            // on every successful load.
            ActiveUser.instance.SetUserDataLoaded(true);
            SVSetBreathHoldInPercent(0.1f);
            SVSetBreathHoldOutPercent(0.1f);
            SVSetUseTotalBreathTime(true);
        }
        catch (Exception)
        {
            ActiveUser.instance.Reset();
            throw;
        }
        finally
        {
            SVPrototypeApplicationReleaseUser(appHandle, ref user);
        }

        // The data directory is fetched in a separate native call. A failure or null pointer
        // leaves userSessionsDirectoryPath empty, as set at the start.
        IntPtr userDataDirectory;
        result = (BFBLibResult)SVPrototypeApplicationGetCurrentUserDataDirectory(appHandle, out userDataDirectory);
        if (!(bool)result)
        {
            return;
        }
        if (userDataDirectory == IntPtr.Zero)
        {
            return;
        }
        try
        {
            userSessionsDirectoryPath = ((TeldeTix.BFBLibInterop.SVString)(Marshal.PtrToStructure(userDataDirectory, typeof(TeldeTix.BFBLibInterop.SVString))));
        }
        finally
        {
            SVPrototypeApplicationFreeCurrentUserDataDirectory(appHandle, ref userDataDirectory);
        }
    }

    /// <summary>
    /// Refreshes only the feedback class of the user already loaded. If the native current user has
    /// no name, or a different name from the active user, the application is closed instead. The
    /// feedback choice uses the same fallback to DefaultFeedbackClass as LoadCurrentUser. An
    /// exception resets the active user and is rethrown, and the native user is released in every
    /// case.
    /// </summary>
    private void LoadCurrentUserFeedback()
    {
        IntPtr user;
        BFBLibResult result = (BFBLibResult)SVPrototypeApplicationGetCurrentUser(appHandle, out user);
        if (!(bool)result)
        {
            return;
        }
        if (user == IntPtr.Zero)
        {
            return;
        }
        try
        {
            SVPrototypeApplicationUser managedUser = (SVPrototypeApplicationUser)(Marshal.PtrToStructure(user, typeof(SVPrototypeApplicationUser)));
            string userName = (TeldeTix.BFBLibInterop.SVString)(Marshal.PtrToStructure(managedUser.Name, typeof(TeldeTix.BFBLibInterop.SVString)));
            if (String.IsNullOrEmpty(userName) || (userName != ActiveUser.instance.GetName()))
            {
                Close();
                return;
            }
            FeedbackClass feedback = null;
            if (managedUser.FeedbackType != IntPtr.Zero)
            {
                string feedbackTypeString = (TeldeTix.BFBLibInterop.SVString)(Marshal.PtrToStructure(managedUser.FeedbackType, typeof(TeldeTix.BFBLibInterop.SVString)));
                if (!String.IsNullOrEmpty(feedbackTypeString))
                {
                    feedback = FindFeedbackClass(feedbackTypeString);
                }
            }
            if ((feedback == null) || (!IsFeedbackClassActive(feedback.Name)))
            {
                feedback = DefaultFeedbackClass;
            }
            ActiveUser.instance.Feedback = feedback.Name;
        }
        catch (Exception)
        {
            ActiveUser.instance.Reset();
            throw;
        }
        finally
        {
            SVPrototypeApplicationReleaseUser(appHandle, ref user);
        }
    }

    /// <summary>
    /// Leaves rootDataDirectoryPath empty when the native call fails or returns a null pointer.
    /// Otherwise it copies the string and then frees the native buffer.
    /// </summary>
    private void RetrieveRootDataDirectoryPath()
    {
        rootDataDirectoryPath = String.Empty;
        IntPtr dataDirectory;
        BFBLibResult result = (BFBLibResult)SVPrototypeApplicationGetRootDataDirectory(appHandle, out dataDirectory);
        if (!(bool)result)
        {
            return;
        }
        if (dataDirectory == IntPtr.Zero)
        {
            return;
        }
        try
        {
            rootDataDirectoryPath = ((TeldeTix.BFBLibInterop.SVString)(Marshal.PtrToStructure(dataDirectory, typeof(TeldeTix.BFBLibInterop.SVString))));
        }
        finally
        {
            SVPrototypeApplicationFreeRootDataDirectory(appHandle, ref dataDirectory);
        }
    }

    /// <summary>
    /// A failed call or null status pointer is reported as null to both status consumers, which
    /// then apply their own defaults. The description is copied only when the long-description
    /// pointer is set; otherwise it keeps the struct's default. On an exception, both consumers
    /// receive null before it is rethrown. The native status is released in every case.
    /// </summary>
    private void UpdateStatus()
    {
        IntPtr deviceStatus;
        BFBLibResult result = (BFBLibResult)SVPrototypeApplicationGetDeviceStatus(appHandle, out deviceStatus);
        if ((!(bool)result) || (deviceStatus == IntPtr.Zero))
        {
            UpdateLegacyStatus(null);
            UpdateDeviceStatus(null);
            return;
        }
        try
        {
            SVPrototypeApplicationDeviceStatus managedDeviceStatus = (SVPrototypeApplicationDeviceStatus)(Marshal.PtrToStructure(deviceStatus, typeof(SVPrototypeApplicationDeviceStatus)));
            Status status = new Status
                {
                    Code = managedDeviceStatus.StatusCode,
                    DeviceName = GenericDevice.Name
                };
            if (managedDeviceStatus.StatusDescriptionLong != IntPtr.Zero)
            {
                status.Description = (TeldeTix.BFBLibInterop.SVString)(Marshal.PtrToStructure(managedDeviceStatus.StatusDescriptionLong, typeof(TeldeTix.BFBLibInterop.SVString)));
            }
            UpdateLegacyStatus(status);
            UpdateDeviceStatus(status);
        }
        catch (Exception)
        {
            UpdateLegacyStatus(null);
            UpdateDeviceStatus(null);
            throw;
        }
        finally
        {
            SVPrototypeApplicationReleaseDeviceStatus(appHandle, ref deviceStatus);
        }
    }

    /// <summary>
    /// A null status becomes code −2, device "Unknown" and "Internal error". Code 10 goes only to
    /// UserSystemEventHandler, and is dropped when no handler is attached. Every other code goes to
    /// StatusAlert, with the string set before the code. Example: UpdateStatus passing null after a
    /// failed call shows "Internal error" with status −2.
    /// </summary>
    private void UpdateLegacyStatus(Status? status)
    {
        int statusCode = -2;
        string deviceName = "Unknown";
        string description = "Internal error";
        if (status != null)
        {
            statusCode = status.Value.Code;
            deviceName = status.Value.DeviceName;
            description = status.Value.Description;
        }
        if (statusCode == 10)
        {
            if (UserSystemEventHandler != null)
            {
                UserSystemEventHandler(deviceName, description);
            }
        }
        else
        {
            StatusAlert.SetStatusString(description);
            StatusAlert.SetStatus(statusCode);
        }
    }

    /// <summary>
    /// The list is cleared first, so calling this again rebuilds the list rather than adding
    /// duplicates. Categories appear in the order they are added. Every item here is active and has
    /// DisplayName "Mobile".
    /// </summary>
    void LoadTrainingCategoryRegistry() 
    {
        trainingCategoryList.Clear();

        // category
        var category = new SVClient.TrainingCategory
            {
                Name = "GraphTraining",
                UserFriendlyName = "Graph Training"
            };
        // item
        var item = new SVClient.TrainingCategoryItem
        {
            Name = "GraphTraining",
            UserFriendlyName = "Graph Training",
            Category = category,
            IsActive = true,
            DisplayName = "Mobile",
	        SessionType = "Techniques",
	        SessionSubtype = "Graph Training"
        };
        category.TryAddItem(item);
        // Add to system
        trainingCategoryList.Add(category);

        // category
        category = new SVClient.TrainingCategory
        {
            Name = "MobileGames",
            UserFriendlyName = "Mobile Games"
        };
        // item
        item = new SVClient.TrainingCategoryItem
        {
            Name = "InfiniteRunner",
            UserFriendlyName = "Cog Runner",
            Category = category,
            IsActive = true,
            DisplayName = "Mobile",
	        SessionType = "Mobile Games",
	        SessionSubtype = "Infinite Runner"
        };
        // The Mobile Games category holds two items, Cog Runner and Match 3, both with SessionType
        // "Mobile Games".
        category.TryAddItem(item);
        // item
        item = new SVClient.TrainingCategoryItem
        {
            Name = "Match3",
            UserFriendlyName = "Match 3",
            Category = category,
            IsActive = true,
            DisplayName = "Mobile",
	        SessionType = "Mobile Games",
	        SessionSubtype = "Match3"
        };
        category.TryAddItem(item);
        // Add to system
        trainingCategoryList.Add(category);

        // category
        category = new SVClient.TrainingCategory
        {
            Name = "ParticlePlay",
            UserFriendlyName = "Particle World"
        };
        // item
        item = new SVClient.TrainingCategoryItem
        {
            Name = "ParticlePlay",
            UserFriendlyName = "Particle World",
            Category = category,
            IsActive = true,
            DisplayName = "Mobile",
	        SessionType = "Particle Play",
	        SessionSubtype = string.Empty
        };
        category.TryAddItem(item);
        // Add to system
        trainingCategoryList.Add(category);

        // category
        category = new SVClient.TrainingCategory
        {
            Name = "ParticleEditor",
            UserFriendlyName = "Particle Editor"
        };
        // item
        item = new SVClient.TrainingCategoryItem
        {
            Name = "ParticleEditor",
            UserFriendlyName = "Particle Editor",
            Category = category,
            IsActive = true,
            DisplayName = "Mobile",
	        SessionType = "Particle Editor",
	        SessionSubtype = "Particle Editor"
        };
        category.TryAddItem(item);
        // Add to system
        trainingCategoryList.Add(category);

        // category
        category = new SVClient.TrainingCategory
        {
            Name = "MobileOverlay",
            UserFriendlyName = "Mobile Overlay"
        };
        // item
        item = new SVClient.TrainingCategoryItem
        {
            Name = "MobileOverlay",
            UserFriendlyName = "Mobile Overlay",
            Category = category,
            IsActive = true,
            DisplayName = "Mobile",
	        SessionType = "Mobile Games",
	        SessionSubtype = "Mobile Overlay"
        };
        // This item sits in its own category but reports SessionType "Mobile Games", as the Touch
        // item below does.
        category.TryAddItem(item);
        // Add to system
        trainingCategoryList.Add(category);

        // category
        category = new SVClient.TrainingCategory
        {
            Name = "SimpleSlider",
            UserFriendlyName = "Simple Slider"
        };
        // item
        item = new SVClient.TrainingCategoryItem
        {
            Name = "SimpleSlider",
            UserFriendlyName = "Simple Slider",
            Category = category,
            IsActive = true,
            DisplayName = "Mobile",
	        SessionType = "Simple Slider",
	        SessionSubtype = string.Empty
        };
        category.TryAddItem(item);
        // Add to system
        trainingCategoryList.Add(category);

        // category
        category = new SVClient.TrainingCategory
        {
            Name = "InclusionCheck",
            UserFriendlyName = "Inclusion Check"
        };
        // item
        item = new SVClient.TrainingCategoryItem
        {
            Name = "InclusionCheck",
            UserFriendlyName = "Inclusion Check",
            Category = category,
            IsActive = true,
            DisplayName = "Mobile",
	        SessionType = "Inclusion Check",
	        SessionSubtype = string.Empty
        };
        category.TryAddItem(item);
        // Add to system
        trainingCategoryList.Add(category);

        // category
        category = new SVClient.TrainingCategory
        {
            Name = "Touch",
            UserFriendlyName = "Touch"
        };
        // item
        item = new SVClient.TrainingCategoryItem
        {
            Name = "Touch",
            UserFriendlyName = "Touch",
            Category = category,
            IsActive = true,
            DisplayName = "Mobile",
	        SessionType = "Mobile Games",
	        SessionSubtype = "Touch"
        };
        category.TryAddItem(item);
        // Add to system
        trainingCategoryList.Add(category);

        // categories of the main menu's Environments and MiniGames pages: each item is a game
        // scene of its own name, in the order of the pages' thumbnails
        string[][] pageCategories =
        {
            new[] { "Environments", "Environments",
                    "BreathSpirals", "Breath Spirals", "ShapeShifter", "Shape Shifter", "StreamingWater", "Streaming Water",
                    "FloralPattern", "Floral Pattern", "RowboatSunset", "Rowboat Sunset", "RedPlasma", "Red Plasma",
                    "DNAMetal", "DNA Metal", "Clouds", "Clouds", "TropicalOcean", "Tropical Ocean",
                    "Audio1", "Audio 1", "Audio2", "Audio 2", "Audio3", "Audio 3", "Audio4", "Audio 4", "Clicks", "Clicks" },
            new[] { "MiniGames", "Mini Games",
                    "HyacinthFlower", "Hyacinth Flower", "Sunrise", "Sunrise", "CityAtNight", "City at Night",
                    "HomeBuilding", "Home Building", "TreeSeasons", "Tree Seasons", "SpaceShuttle", "Space Shuttle" }
        };
        // In each row, index 0 is the category name and index 1 its friendly name, followed by
        // name/friendly-name pairs. Each item's SessionType is the category's friendly name and
        // its SessionSubtype is the item's own friendly name. Rows must have even length, or
        // names[i + 1] throws. Example: the Environments row has 30 entries and so yields 14
        // items. The first item, BreathSpirals, gets SessionType "Environments" and SessionSubtype
        // "Breath Spirals".
        foreach (string[] names in pageCategories)
        {
            category = new SVClient.TrainingCategory { Name = names[0], UserFriendlyName = names[1] };
            for (int i = 2; i < names.Length; i += 2)
            {
                category.TryAddItem(new SVClient.TrainingCategoryItem
                {
                    Name = names[i],
                    UserFriendlyName = names[i + 1],
                    Category = category,
                    IsActive = true,
                    DisplayName = "Mobile",
                    SessionType = names[1],
                    SessionSubtype = names[i + 1]
                });
            }
            trainingCategoryList.Add(category);
        }
    }
}
