using System.Xml.Serialization;
using System.Linq;
using System.Runtime.InteropServices;
using System;
using System.Collections.Generic;
using System.Collections;
using TeldeTix.Biofeedback;
using TeldeTix;
using TeldeTix.Links;
using UnityEngine;

public partial class SVClient : Singleton<SVClient>, IEnumerable<Measurement>, TeldeTix.Input.IKeyboardMonitor, TeldeTix.Biofeedback.IMeasurementRegistry, TeldeTix.IFeedbackClassRegistry, TeldeTix.Biofeedback.IDeviceManager, TeldeTix.ITrainingCategoryManager, TeldeTix.Activation.IFeedbackActivationManager, TeldeTix.IBreathPacer, TeldeTix.Session.ISessionManager, TeldeTix.Activation.IProductActivationManager,
    IEnumerable<TeldeTix.Links.LinkPropertyProviderRegistryEntry<TeldeTix.Links.Enumeration.GenericLinkProperty>>,
    TeldeTix.Links.ILinkPropertyProvider<TeldeTix.Links.Enumeration.GenericLinkProperty>,
    TeldeTix.Links.ILinkPropertyProvider<TeldeTix.Links.Enumeration.UtilLinkProperty>,
    TeldeTix.Links.ILinkPropertyProviderRegistry<TeldeTix.Links.Enumeration.GenericLinkProperty>,
    TeldeTix.Links.ILinkPropertyProvider<TeldeTix.Alive.Links.Enumeration.LegacyLinkProperty>,
    TeldeTix.Links.ILinkPropertyProviderRegistry<TeldeTix.Links.Enumeration.FeedbackLinkProperty>,
    IEnumerable<TeldeTix.Links.LinkPropertyProviderRegistryEntry<TeldeTix.Links.Enumeration.FeedbackLinkProperty>>,
    TeldeTix.Links.ILinkPropertyProvider<TeldeTix.Links.Enumeration.FeedbackLinkProperty>,
    TeldeTix.SessionStatistics.ISessionStatisticProvider
{
    public enum MeasurementIdentifier
    {
        HRV0,
        HRV,
        HR,
        ECG0,
        ECG,
        EMG,
        GSR,
        GSR0,
        EEG0,
        EEG,
        RR0,
        RR,
        TEST_SQUARE_WAVE,
        SKINTEMP,
        SKINTEMP1,
        HemoglobinSaturation,
        Pulse,
        PulseRepetitionTime
    }

#if UNITY_EDITOR || UNITY_STANDALONE_WIN
#if NDEBUG
    const string BFBLIB_DLL = "src\\uBFBv2\\Unity-Project-2013\\TeldeTixNative\\bin\\Release Mixed Platforms\\BFBLib.dll";
#else
    const string BFBLIB_DLL = "src\\uBFBv2\\Unity-Project-2013\\TeldeTixNative\\bin\\Debug Mixed Platforms\\BFBLib.dll";
#endif

#elif UNITY_IPHONE || UNITY_IOS || UNITY_XBOX360 || UNITY_WINRT

#elif UNITY_ANDROID || UNITY_PS3
    // Currently, our native message server is built and injected into Unity as a static lib beacause that
    // was far easier than struggling with JNI with Unity.
    const string BFBLIB_DLL = "BFBLib";
#endif

    [DllImport(BFBLIB_DLL, CallingConvention = CallingConvention.Cdecl)]
    private static extern BFBLibInterop.SVPrototypeApplicationResultCode SVPrototypeApplicationGetFeedbackClassRegistry(IntPtr app, out IntPtr registry);

    [DllImport(BFBLIB_DLL, CallingConvention = CallingConvention.Cdecl)]
    private static extern BFBLibInterop.SVPrototypeApplicationResultCode SVPrototypeApplicationReleaseFeedbackClassRegistry(IntPtr app, ref IntPtr registry);

    [DllImport(BFBLIB_DLL, CallingConvention = CallingConvention.Cdecl)]
    private static extern BFBLibInterop.SVPrototypeApplicationResultCode SVPrototypeApplicationGetScalarMeasurementReadingList(IntPtr app, out IntPtr readingList);

    [DllImport(BFBLIB_DLL, CallingConvention = CallingConvention.Cdecl)]
    private static extern BFBLibInterop.SVPrototypeApplicationResultCode SVPrototypeApplicationReleaseScalarMeasurementReadingList(IntPtr app, ref IntPtr readingList);

    [DllImport(BFBLIB_DLL, CallingConvention = CallingConvention.Cdecl)]
    private static extern BFBLibInterop.SVPrototypeApplicationResultCode SVPrototypeApplicationGetSpectralMeasurementReadingList(IntPtr app, out IntPtr readingList);

    [DllImport(BFBLIB_DLL, CallingConvention = CallingConvention.Cdecl)]
    private static extern BFBLibInterop.SVPrototypeApplicationResultCode SVPrototypeApplicationReleaseSpectralMeasurementReadingList(IntPtr app, ref IntPtr readingList);

    [DllImport(BFBLIB_DLL, CallingConvention = CallingConvention.Cdecl)]
    private static extern BFBLibInterop.SVPrototypeApplicationResultCode SVPrototypeApplicationGetSpectralMeasurementReading(IntPtr app, BFBLibInterop.SVString measurementId, out IntPtr reading);

    [DllImport(BFBLIB_DLL, CallingConvention = CallingConvention.Cdecl)]
    private static extern BFBLibInterop.SVPrototypeApplicationResultCode SVPrototypeApplicationReleaseSpectralMeasurementReading(IntPtr app, ref IntPtr reading);

    [DllImport(BFBLIB_DLL, CallingConvention = CallingConvention.Cdecl)]
    private static extern BFBLibInterop.SVPrototypeApplicationResultCode SVPrototypeApplicationGetScalarMeasurementReading(IntPtr app, BFBLibInterop.SVString measurementId, out SVPrototypeApplicationScalarMeasurementReading reading);

    [DllImport(BFBLIB_DLL, CallingConvention = CallingConvention.Cdecl)]
    private static extern BFBLibInterop.SVPrototypeApplicationResultCode SVPrototypeApplicationAcquireScalarMeasurementReadingBuffer(IntPtr app, BFBLibInterop.SVString measurementId, out IntPtr buffer);

    [DllImport(BFBLIB_DLL, CallingConvention = CallingConvention.Cdecl)]
    private static extern BFBLibInterop.SVPrototypeApplicationResultCode SVPrototypeApplicationReleaseScalarMeasurementReadingBuffer(IntPtr app, ref IntPtr buffer);

    [DllImport(BFBLIB_DLL, CallingConvention = CallingConvention.Cdecl)]
    private static extern BFBLibInterop.SVPrototypeApplicationResultCode SVPrototypeApplicationConsumeScalarMeasurementReadingBufferSamples(IntPtr app, IntPtr buffer, [MarshalAs(UnmanagedType.LPArray)] SVPrototypeApplicationScalarMeasurementReadingBufferSample[] samples, ref int numSamples, out int numSamplesLeft);

    [DllImport(BFBLIB_DLL, CallingConvention = CallingConvention.Cdecl)]
    private static extern BFBLibInterop.SVPrototypeApplicationResultCode SVPrototypeApplicationGetMeasurementRegistry(IntPtr app, out IntPtr registry);

    [DllImport(BFBLIB_DLL, CallingConvention = CallingConvention.Cdecl)]
    private static extern BFBLibInterop.SVPrototypeApplicationResultCode SVPrototypeApplicationReleaseMeasurementRegistry(IntPtr app, ref IntPtr registry);

    [DllImport(BFBLIB_DLL, CallingConvention = CallingConvention.Cdecl)]
    private static extern BFBLibInterop.SVPrototypeApplicationResultCode SVPrototypeApplicationGetUserList(IntPtr app, out IntPtr userListPtr);

    [DllImport(BFBLIB_DLL, CallingConvention = CallingConvention.Cdecl)]
    private static extern BFBLibInterop.SVPrototypeApplicationResultCode SVPrototypeApplicationReleaseUserList(IntPtr app, ref IntPtr userListPtr);

    [DllImport(BFBLIB_DLL, CallingConvention = CallingConvention.Cdecl)]
    private static extern BFBLibInterop.SVPrototypeApplicationResultCode SVPrototypeApplicationSetUser(System.IntPtr app, TeldeTix.BFBLibInterop.SVString userName);

    [DllImport(BFBLIB_DLL, CallingConvention = CallingConvention.Cdecl)]
    private static extern BFBLibInterop.SVPrototypeApplicationResultCode SVPrototypeApplicationAddUser(System.IntPtr app, TeldeTix.BFBLibInterop.SVString userName);

    [DllImport(BFBLIB_DLL, CallingConvention = CallingConvention.Cdecl)]
    private static extern BFBLibInterop.SVPrototypeApplicationResultCode SVPrototypeApplicationRemoveUser(System.IntPtr app, TeldeTix.BFBLibInterop.SVString userName);

    [DllImport(BFBLIB_DLL, CallingConvention = CallingConvention.Cdecl)]
    private static extern BFBLibInterop.SVPrototypeApplicationResultCode SVPrototypeApplicationRenameUser(System.IntPtr app,
        TeldeTix.BFBLibInterop.SVString existingUserName,
        TeldeTix.BFBLibInterop.SVString newUserName);

    [DllImport(BFBLIB_DLL, CallingConvention = CallingConvention.Cdecl)]
    private static extern BFBLibInterop.SVPrototypeApplicationResultCode SVPrototypeApplicationReleaseStringList(System.IntPtr app, ref IntPtr list);

    [DllImport(BFBLIB_DLL, CallingConvention = CallingConvention.Cdecl)]
    private static extern BFBLibInterop.SVPrototypeApplicationResultCode SVPrototypeApplicationLoadFeedbackClasses(
        System.IntPtr app,
        [MarshalAs(UnmanagedType.LPArray)] BFBLibInterop.SVString[] feedbackClassNames,
        int numFeedbackClassNames,
        int primaryFeedbackClassNameIndex);

	[DllImport(BFBLIB_DLL, CallingConvention = CallingConvention.Cdecl)]
	private static extern BFBLibInterop.SVPrototypeApplicationResultCode SVPrototypeApplicationAddSessionUserComment(System.IntPtr app, TeldeTix.BFBLibInterop.SVString userComment);

	[DllImport(BFBLIB_DLL, CallingConvention = CallingConvention.Cdecl)]
	private static extern BFBLibInterop.SVPrototypeApplicationResultCode SVPrototypeApplicationSetUserFlags(System.IntPtr app, 
        TeldeTix.BFBLibInterop.SVString userName, 
        TeldeTix.BFBLibInterop.SVString flags);

    [DllImport(BFBLIB_DLL, CallingConvention = CallingConvention.Cdecl)]
    private static extern BFBLibInterop.SVPrototypeApplicationResultCode SVPrototypeApplicationSetBreathPacerBreathTime(
        System.IntPtr app,
        double breathTime);

    [DllImport(BFBLIB_DLL, CallingConvention = CallingConvention.Cdecl)]
    private static extern BFBLibInterop.SVPrototypeApplicationResultCode SVPrototypeApplicationSetUserOptimalSecondsPerBreath(System.IntPtr app,
        TeldeTix.BFBLibInterop.SVString userName,
        double optimalSecondsPerBreath);

    [DllImport(BFBLIB_DLL, CallingConvention = CallingConvention.Cdecl)]
    private static extern BFBLibInterop.SVPrototypeApplicationResultCode SVPrototypeApplicationBreathPacerDecrementBreathTime(
        System.IntPtr app,
        [MarshalAs(UnmanagedType.Bool)] bool useBreathsPerMinute);

    [DllImport(BFBLIB_DLL, CallingConvention = CallingConvention.Cdecl)]
    private static extern BFBLibInterop.SVPrototypeApplicationResultCode SVPrototypeApplicationGetBreathPacerBreathTime(
        System.IntPtr app,
        out double breathTime);

    [DllImport(BFBLIB_DLL, CallingConvention = CallingConvention.Cdecl)]
    private static extern BFBLibInterop.SVPrototypeApplicationResultCode SVPrototypeApplicationBreathPacerIncrementBreathTime(
        System.IntPtr app,
        [MarshalAs(UnmanagedType.Bool)] bool useBreathsPerMinute);

    [DllImport(BFBLIB_DLL, CallingConvention = CallingConvention.Cdecl)]
    private static extern BFBLibInterop.SVPrototypeApplicationResultCode SVPrototypeApplicationBreathPacerEnableTotalBreathTimeUseForPercentBreathTimes(
        System.IntPtr app);

    [DllImport(BFBLIB_DLL, CallingConvention = CallingConvention.Cdecl)]
    private static extern BFBLibInterop.SVPrototypeApplicationResultCode SVPrototypeApplicationBreathPacerDisableTotalBreathTimeUseForPercentBreathTimes(
        System.IntPtr app);

    [DllImport(BFBLIB_DLL, CallingConvention = CallingConvention.Cdecl)]
    private static extern BFBLibInterop.SVPrototypeApplicationResultCode SVPrototypeApplicationBreathPacerSetHoldInPercent(
        System.IntPtr app,
        double percent);

    [DllImport(BFBLIB_DLL, CallingConvention = CallingConvention.Cdecl)]
    private static extern BFBLibInterop.SVPrototypeApplicationResultCode SVPrototypeApplicationBreathPacerSetHoldOutPercent(
        System.IntPtr app,
        double percent);

    [DllImport(BFBLIB_DLL, CallingConvention = CallingConvention.Cdecl)]
    private static extern BFBLibInterop.SVPrototypeApplicationResultCode SVPrototypeApplicationBreathPacerSetBreathTimePercent(
        System.IntPtr app,
        double percent);

    [DllImport(BFBLIB_DLL, CallingConvention = CallingConvention.Cdecl)]
    private static extern BFBLibInterop.SVPrototypeApplicationResultCode SVPrototypeApplicationSetUserLastGraphingScreen(System.IntPtr app,
        BFBLibInterop.SVString userName,
        BFBLibInterop.SVString lastGraphingScreen);

    [DllImport(BFBLIB_DLL, CallingConvention = CallingConvention.Cdecl)]
    private static extern BFBLibInterop.SVPrototypeApplicationResultCode SVPrototypeApplicationGetSubsessionList(System.IntPtr app,
        BFBLibInterop.SVString userName,
        BFBLibInterop.SVString sessionFileName,
        BFBLibInterop.SVString subsessionName,
        BFBLibInterop.SVString measurementId,
        int subsessionStartIndex,
        int subsessionCount,
        out IntPtr subsessionList);

    [DllImport(BFBLIB_DLL, CallingConvention = CallingConvention.Cdecl)]
    private static extern BFBLibInterop.SVPrototypeApplicationResultCode SVPrototypeApplicationReleaseSubsessionList(System.IntPtr app,
        ref IntPtr subsessionList);

    [DllImport(BFBLIB_DLL, CallingConvention = CallingConvention.Cdecl)]
    private static extern BFBLibInterop.SVPrototypeApplicationResultCode SVPrototypeApplicationSetUserDifficultyLevel(
        System.IntPtr app,
        BFBLibInterop.SVString userName,
        BFBLibInterop.SVString difficultyLevel);

    [DllImport(BFBLIB_DLL, CallingConvention = CallingConvention.Cdecl)]
    private static extern BFBLibInterop.SVPrototypeApplicationResultCode SVPrototypeApplicationSetDifficultyLevel(
        System.IntPtr app,
        BFBLibInterop.SVString difficultyLevel);

    [DllImport(BFBLIB_DLL, CallingConvention = CallingConvention.Cdecl)]
    private static extern BFBLibInterop.SVPrototypeApplicationResultCode SVPrototypeApplicationGetSessionStatisticNoFilter(System.IntPtr app,
        BFBLibInterop.SVString userName,
        BFBLibInterop.SVString statisticMethod,
        BFBLibInterop.SVString statisticType,
        out SVPrototypeApplicationSessionStatisticData statisticData);

	[DllImport(BFBLIB_DLL, CallingConvention = CallingConvention.Cdecl)]
	private static extern BFBLibInterop.SVPrototypeApplicationResultCode SVPrototypeApplicationGetSessionStatisticNoFilterWithLimit(System.IntPtr app, 
		BFBLibInterop.SVString userName, 
		BFBLibInterop.SVString statisticMethod, 
		BFBLibInterop.SVString statisticType, 
		SVPrototypeApplicationSessionStatisticLimit statisticLimit,
		out SVPrototypeApplicationSessionStatisticData statisticData);

	[DllImport(BFBLIB_DLL, CallingConvention = CallingConvention.Cdecl)]
    private static extern BFBLibInterop.SVPrototypeApplicationResultCode SVPrototypeApplicationGetSessionStatistic(System.IntPtr app,
        BFBLibInterop.SVString userName,
        BFBLibInterop.SVString statisticMethod,
        BFBLibInterop.SVString statisticType,
        SVPrototypeApplicationSessionFilterBasicParameters basicParameters,
        out SVPrototypeApplicationSessionStatisticData statisticData);

	[DllImport(BFBLIB_DLL, CallingConvention = CallingConvention.Cdecl)]
	private static extern BFBLibInterop.SVPrototypeApplicationResultCode SVPrototypeApplicationGetSessionStatisticWithLimit(System.IntPtr app,
		BFBLibInterop.SVString userName,
		BFBLibInterop.SVString statisticMethod,
		BFBLibInterop.SVString statisticType,
		SVPrototypeApplicationSessionStatisticLimit statisticLimit,
		SVPrototypeApplicationSessionFilterBasicParameters basicParameters,
		out SVPrototypeApplicationSessionStatisticData statisticData);

	[DllImport(BFBLIB_DLL, CallingConvention = CallingConvention.Cdecl)]
	private static extern BFBLibInterop.SVPrototypeApplicationResultCode SVPrototypeApplicationGetSessionStatisticByTrainingCategory(System.IntPtr app,
		BFBLibInterop.SVString userName,
		BFBLibInterop.SVString statisticMethod,
		BFBLibInterop.SVString statisticType,
		SVPrototypeApplicationSessionFilterBasicParameters basicParameters,
		SVPrototypeApplicationSessionFilterTrainingCategory sessionFilterTrainingCategory,
		out SVPrototypeApplicationSessionStatisticData statisticData);

	[DllImport(BFBLIB_DLL, CallingConvention = CallingConvention.Cdecl)]
	private static extern BFBLibInterop.SVPrototypeApplicationResultCode SVPrototypeApplicationGetSessionStatisticByTrainingCategoryWithLimit(System.IntPtr app,
		BFBLibInterop.SVString userName,
		BFBLibInterop.SVString statisticMethod,
		BFBLibInterop.SVString statisticType,
		SVPrototypeApplicationSessionStatisticLimit statisticLimit,
		SVPrototypeApplicationSessionFilterBasicParameters basicParameters,
		SVPrototypeApplicationSessionFilterTrainingCategory sessionFilterTrainingCategory,
		out SVPrototypeApplicationSessionStatisticData statisticData);

	[DllImport(BFBLIB_DLL, CallingConvention = CallingConvention.Cdecl)]
	private static extern BFBLibInterop.SVPrototypeApplicationResultCode SVPrototypeApplicationGetSessionStatisticBySessionTypeSubtype(System.IntPtr app,
		BFBLibInterop.SVString userName,
		BFBLibInterop.SVString statisticMethod,
		BFBLibInterop.SVString statisticType,
		SVPrototypeApplicationSessionFilterBasicParameters basicParameters,
		SVPrototypeApplicationSessionFilterSessionTypeSubtype sessionTypeSubtype,
		out SVPrototypeApplicationSessionStatisticData statisticData);

	[DllImport(BFBLIB_DLL, CallingConvention = CallingConvention.Cdecl)]
	private static extern BFBLibInterop.SVPrototypeApplicationResultCode SVPrototypeApplicationGetSessionStatisticBySessionTypeSubtypeWithLimit(System.IntPtr app,
		BFBLibInterop.SVString userName,
		BFBLibInterop.SVString statisticMethod,
		BFBLibInterop.SVString statisticType,
		SVPrototypeApplicationSessionStatisticLimit statisticLimit,
		SVPrototypeApplicationSessionFilterBasicParameters basicParameters,
		SVPrototypeApplicationSessionFilterSessionTypeSubtype sessionTypeSubtype,
		out SVPrototypeApplicationSessionStatisticData statisticData);

	[DllImport(BFBLIB_DLL, CallingConvention = CallingConvention.Cdecl)]
    private static extern BFBLibInterop.SVPrototypeApplicationResultCode SVPrototypeApplicationGetSessionStatisticByComplexTrainingCategory(System.IntPtr app,
        BFBLibInterop.SVString userName,
        BFBLibInterop.SVString statisticMethod,
        BFBLibInterop.SVString statisticType,
        SVPrototypeApplicationSessionFilterBasicParameters basicParameters,
        [MarshalAs(UnmanagedType.LPArray)] SVPrototypeApplicationSessionFilterTrainingCategory[] sessionFilterTrainingCategories,
        int numSessionFilterTrainingCategories,
        out SVPrototypeApplicationSessionStatisticData statisticData);

	[DllImport(BFBLIB_DLL, CallingConvention = CallingConvention.Cdecl)]
	private static extern BFBLibInterop.SVPrototypeApplicationResultCode SVPrototypeApplicationGetSessionStatisticByComplexTrainingCategoryWithLimit(System.IntPtr app,
		BFBLibInterop.SVString userName,
		BFBLibInterop.SVString statisticMethod,
		BFBLibInterop.SVString statisticType,
		SVPrototypeApplicationSessionStatisticLimit statisticLimit,
		SVPrototypeApplicationSessionFilterBasicParameters basicParameters,
		[MarshalAs(UnmanagedType.LPArray)] SVPrototypeApplicationSessionFilterTrainingCategory[] sessionFilterTrainingCategories,
		int numSessionFilterTrainingCategories,
		out SVPrototypeApplicationSessionStatisticData statisticData);

    [DllImport(BFBLIB_DLL, CallingConvention = CallingConvention.Cdecl)]
    private static extern BFBLibInterop.SVPrototypeApplicationResultCode SVPrototypeApplicationGetSessionSummaryList(System.IntPtr app,
        BFBLibInterop.SVString userName,
        SVPrototypeApplicationSessionFilterBasicParameters basicParameters,
        SVPrototypeApplicationSessionFilterTrainingCategory sessionFilterTrainingCategory,
        int sessionStartIndex,
        int sessionCount,
        out IntPtr summaryList);

    [DllImport(BFBLIB_DLL, CallingConvention = CallingConvention.Cdecl)]
    private static extern BFBLibInterop.SVPrototypeApplicationResultCode SVPrototypeApplicationReleaseSessionSummaryList(System.IntPtr app,
        ref IntPtr summaryList);
    [DllImport(BFBLIB_DLL, CallingConvention = CallingConvention.Cdecl)]
    private static extern BFBLibInterop.SVPrototypeApplicationResultCode SVPrototypeApplicationSetUserFeedbackType(System.IntPtr app,
        BFBLibInterop.SVString userName,
        BFBLibInterop.SVString feedbackType);

    [DllImport(BFBLIB_DLL, CallingConvention = CallingConvention.Cdecl)]
    private static extern BFBLibInterop.SVPrototypeApplicationResultCode SVPrototypeApplicationGetCurrentUserDataDirectory(System.IntPtr app, out IntPtr dataDirectory);

    [DllImport(BFBLIB_DLL, CallingConvention = CallingConvention.Cdecl)]
    private static extern BFBLibInterop.SVPrototypeApplicationResultCode SVPrototypeApplicationFreeCurrentUserDataDirectory(System.IntPtr app, ref IntPtr dataDirectory);

    [DllImport(BFBLIB_DLL, CallingConvention = CallingConvention.Cdecl)]
    private static extern BFBLibInterop.SVPrototypeApplicationResultCode SVPrototypeApplicationGetCurrentUser(System.IntPtr app, out IntPtr user);

    [DllImport(BFBLIB_DLL, CallingConvention = CallingConvention.Cdecl)]
    private static extern BFBLibInterop.SVPrototypeApplicationResultCode SVPrototypeApplicationReleaseUser(System.IntPtr app, ref IntPtr user);

    [DllImport(BFBLIB_DLL, CallingConvention = CallingConvention.Cdecl)]
    private static extern BFBLibInterop.SVPrototypeApplicationResultCode SVPrototypeApplicationGetRootDataDirectory(System.IntPtr app, out IntPtr dataDirectory);

    [DllImport(BFBLIB_DLL, CallingConvention = CallingConvention.Cdecl)]
    private static extern BFBLibInterop.SVPrototypeApplicationResultCode SVPrototypeApplicationFreeRootDataDirectory(System.IntPtr app, ref IntPtr dataDirectory);

    [DllImport(BFBLIB_DLL, CallingConvention = CallingConvention.Cdecl)]
    private static extern BFBLibInterop.SVPrototypeApplicationResultCode SVPrototypeApplicationGetDeviceStatus(System.IntPtr app, out IntPtr deviceStatus);

    [DllImport(BFBLIB_DLL, CallingConvention = CallingConvention.Cdecl)]
    private static extern BFBLibInterop.SVPrototypeApplicationResultCode SVPrototypeApplicationReleaseDeviceStatus(System.IntPtr app, ref IntPtr deviceStatus);

    [DllImport(BFBLIB_DLL, CallingConvention = CallingConvention.Cdecl)]
    private static extern BFBLibInterop.SVPrototypeApplicationResultCode SVPrototypeApplicationGetLoadedFeedbackClassList(
        System.IntPtr app,
        out IntPtr feedbackClassNameList,
        out int primaryFeedbackClassNameIndex);

    [DllImport(BFBLIB_DLL, CallingConvention = CallingConvention.Cdecl)]
    private static extern BFBLibInterop.SVPrototypeApplicationResultCode SVPrototypeApplicationBreathPacerEnableAdaptiveBehaviour(System.IntPtr app);

    [DllImport(BFBLIB_DLL, CallingConvention = CallingConvention.Cdecl)]
    private static extern BFBLibInterop.SVPrototypeApplicationResultCode SVPrototypeApplicationBreathPacerDisableAdaptiveBehaviour(System.IntPtr app);

    [DllImport(BFBLIB_DLL, CallingConvention = CallingConvention.Cdecl)]
    private static extern BFBLibInterop.SVPrototypeApplicationResultCode SVPrototypeApplicationSetBerrymedHeartRateSourceMode(System.IntPtr app,
        TeldeTix.BFBLibInterop.SVString mode);

    [DllImport(BFBLIB_DLL, CallingConvention = CallingConvention.Cdecl)]
    private static extern BFBLibInterop.SVPrototypeApplicationResultCode SVPrototypeApplicationSetBerrymedSimpleSmoothnessMultiplier(
        IntPtr app,
        double multiplier);

    [DllImport(BFBLIB_DLL, CallingConvention = CallingConvention.Cdecl)]
    private static extern BFBLibInterop.SVPrototypeApplicationResultCode SVPrototypeApplicationGetSecondsTrainedToday(System.IntPtr app, out Int32 secondsTrainedToday);

	[DllImport(BFBLIB_DLL, CallingConvention = CallingConvention.Cdecl)]
	private static extern BFBLibInterop.SVPrototypeApplicationResultCode SVPrototypeApplicationReleasePause(System.IntPtr app, ref IntPtr pause);

	[DllImport(BFBLIB_DLL, CallingConvention = CallingConvention.Cdecl)]
	private static extern BFBLibInterop.SVPrototypeApplicationResultCode SVPrototypeApplicationAcquirePause(System.IntPtr app, out IntPtr pause);

	[DllImport(BFBLIB_DLL, CallingConvention = CallingConvention.Cdecl)]
	private static extern BFBLibInterop.SVPrototypeApplicationResultCode SVPrototypeApplicationGetCurrentSessionAttributes(System.IntPtr app, 
        out IntPtr sessionAttributes);

	[DllImport(BFBLIB_DLL, CallingConvention = CallingConvention.Cdecl)]
	private static extern BFBLibInterop.SVPrototypeApplicationResultCode SVPrototypeApplicationReleaseCurrentSessionAttributes(System.IntPtr app,
        ref IntPtr sessionAttributes);

    public const int NUM_JOYSTICK_AXES = 8;
    // defines maximum buttons that you will ever use
    public const int MAXBUTTONS = 18;

    public static SVClient instance;

    private bool mReceivingMeasurementData = false;

    private bool userListChanged = false;
    private bool userListReturned = false;

    private bool? sessionParsed = null;
    
    private TeldeTix.FeedbackChannelHandleSet loadedFeedbackChannelSet;

    private Texture logo, backgroundTexture, horizontalLogo;
    private Texture2D buttonTexture, buttonOverTexture;
    private bool logoDrawnAtLeastOnce = false;

    private ConcreteLinkPropertyProvider<TeldeTix.Alive.Links.Enumeration.LegacyLinkProperty> legacyLinkPropertyProvider;
    private readonly static IDictionary<TeldeTix.Alive.Links.Enumeration.LegacyLinkProperty, LinkPropertyConfigurationSettings> legacyLinkPropertyConfigurationSettings = new Dictionary<TeldeTix.Alive.Links.Enumeration.LegacyLinkProperty, LinkPropertyConfigurationSettings>();

    private float[] joystickAxis = new float[NUM_JOYSTICK_AXES];
    private UInt32 joystickButtons = 0;
    private bool joystickConnected = false;
    private bool isJoystickInit = false;

    private FeedbackClassImpl defaultFeedback;

    private Dictionary<string, MeasurementImpl> measurementByIdMap;

    private bool isMeasurementRegistryReady;

    private GUIStyle connectingMessageTextStyle = null;

    private bool checkedAuthentication = false;
    private bool deviceAuthenticated = false;
    private bool needLauncher = false;
    private bool needPurchaseLink = false;

    private TeldeTix.Session.ISessionPauseHandle pauseHandle;

    private TeldeTix.Biofeedback.GenericDevice genericDevice;

    private readonly static IDictionary<string, string> SummaryAttributeMonikers = new Dictionary<string, string>
    {
        { "path", "filePath" },
        { "date", "dateTime" },
        { "dateTime", "dateTime" },
        { "protocolType", "feedbackType" },
        { "protocolSubtype", "feedbackSubtype" },
        { "classname", "classname" },
        { "channels", "classname" },
        { "effectiveness", "effectiveness" },
        { "time", "durationInSeconds" },
        { "comments", "comments" },
        { "tags", "tags" },
        { "isBreath", Alive.Session.SessionAttributeContract.IS_BREATH },
        { "breathRateMinimum", Alive.Session.SessionAttributeContract.ASSISTED_BREATH_RATE_MINIMUM },
        { "breathRateAverage", Alive.Session.SessionAttributeContract.ASSISTED_BREATH_RATE_AVERAGE },
        { "breathRateMaximum", Alive.Session.SessionAttributeContract.ASSISTED_BREATH_RATE_MAXIMUM },
        { "overallSuccess", Alive.Session.SessionAttributeContract.OVERALL_SUCCESS },
        { "avgBreathSmoothness", Alive.Session.SessionAttributeContract.BREATH_SMOOTHNESS_AVERAGE },
        { "avgBreathAmplitude", Alive.Session.SessionAttributeContract.ASSISTED_BREATH_AMPLITUDE_AVERAGE },
        { "avgBreathIndex", Alive.Session.SessionAttributeContract.ASSISTED_BREATH_INDEX_AVERAGE },
        { "maxLowBreathSmoothness", Alive.Session.SessionAttributeContract.BREATH_SMOOTHNESS_LOW_MAXIMUM },
        { "maxHighBreathSmoothness", Alive.Session.SessionAttributeContract.BREATH_SMOOTHNESS_HIGH_MAXIMUM },
        { "avgLowBreathSmoothness", Alive.Session.SessionAttributeContract.BREATH_SMOOTHNESS_LOW_AVERAGE },
        { "avgHighBreathSmoothness", Alive.Session.SessionAttributeContract.BREATH_SMOOTHNESS_HIGH_AVERAGE },
        { "sequenceNum", "sequenceNumber" },
        { "lowestSecondsPerBreath", Alive.Session.SessionAttributeContract.ASSISTED_BREATH_INTERVAL_MINIMUM },
        { "highestSecondsPerBreath", Alive.Session.SessionAttributeContract.ASSISTED_BREATH_INTERVAL_MAXIMUM },
        { "averageSecondsPerBreath", Alive.Session.SessionAttributeContract.ASSISTED_BREATH_INTERVAL_AVERAGE },
        { "breathSmoothnessMinimum", Alive.Session.SessionAttributeContract.BREATH_SMOOTHNESS_MINIMUM },
        { "breathSmoothnessAverage", Alive.Session.SessionAttributeContract.BREATH_SMOOTHNESS_AVERAGE },
        { "breathSmoothnessMaximum", Alive.Session.SessionAttributeContract.BREATH_SMOOTHNESS_MAXIMUM },
        { "breathAmplitudeMinimum", Alive.Session.SessionAttributeContract.ASSISTED_BREATH_AMPLITUDE_MINIMUM },
        { "breathAmplitudeAverage", Alive.Session.SessionAttributeContract.ASSISTED_BREATH_AMPLITUDE_AVERAGE },
        { "breathAmplitudeMaximum", Alive.Session.SessionAttributeContract.ASSISTED_BREATH_AMPLITUDE_MAXIMUM },
        { "durationInSeconds", Alive.Session.SessionAttributeContract.DURATION_SECONDS },
        { "longestPauseInSeconds", Alive.Session.SessionAttributeContract.LONGEST_PAUSE_SECONDS },
        { "calories", Alive.Session.SessionAttributeContract.CALORIES_BURNED },
        { "feedbackSubtype", Alive.Session.SessionAttributeContract.FEEDBACK_SUBTYPE },
        { "feedbackType", Alive.Session.SessionAttributeContract.FEEDBACK_TYPE },
        { "filePath", Alive.Session.SessionAttributeContract.FILE_PATH },
        { "heartRateMinimum", Alive.Session.SessionAttributeContract.HEART_RATE_MINIMUM },
        { "heartRateAverage", Alive.Session.SessionAttributeContract.HEART_RATE_AVERAGE },
        { "heartRateMaximum", Alive.Session.SessionAttributeContract.HEART_RATE_MAXIMUM },
        { "sessionSubtype", Alive.Session.SessionAttributeContract.SESSION_SUBTYPE },
        { "sessionType", Alive.Session.SessionAttributeContract.SESSION_TYPE },
        { "trainingCategory", Alive.Session.SessionAttributeContract.TRAINING_CATEGORY },
        { "user", Alive.Session.SessionAttributeContract.USER_NAME }
    };
    
    private TeldeTix.Session.SessionAudioMode? sessionAudioModePreference = null;

    private TeldeTix.Session.SessionAudioMode? currentSessionAudioMode = null;

    private TeldeTix.Session.SessionAudioMode? serverSideSessionAudioMode;

    private TeldeTix.Diagnostics.StopWatch currentSessionSyncTimer = new TeldeTix.Diagnostics.StopWatch();

    private ConcreteSession currentSession;

    private readonly static IDictionary<string, IDictionary<TeldeTix.Links.Enumeration.FeedbackLinkProperty, LinkPropertyConfigurationSettings>> feedbackLinkPropertyProviderConfigurationSettingsDictionary = new Dictionary<string, IDictionary<TeldeTix.Links.Enumeration.FeedbackLinkProperty, LinkPropertyConfigurationSettings>>();

    private readonly static IDictionary<string, IDictionary<TeldeTix.Links.Enumeration.GenericLinkProperty, LinkPropertyConfigurationSettings>> genericLinkPropertyProviderConfigurationSettingsDictionary = new Dictionary<string, IDictionary<TeldeTix.Links.Enumeration.GenericLinkProperty, LinkPropertyConfigurationSettings>>();

    private ConcreteLinkPropertyProvider<TeldeTix.Links.Enumeration.UtilLinkProperty> utilLinkPropertyProvider;
    private readonly static IDictionary<TeldeTix.Links.Enumeration.UtilLinkProperty, LinkPropertyConfigurationSettings> utilLinkPropertyConfigurationSettings = new Dictionary<TeldeTix.Links.Enumeration.UtilLinkProperty, LinkPropertyConfigurationSettings>();

    private static Dictionary<string, int> summaryFieldOffsetMap;

    #region Events and Event Delegates (for things that historically exist in the GUI layer)

    [Obsolete("This is an anti-pattern which exists only for legacy reasons, and SHALL go away soon!")]
    public delegate void HeartBeatEventDelegate(long system , int op , string db , string col , string dat, string docid);
    [Obsolete("This is an anti-pattern which exists only for legacy reasons, and SHALL go away soon!")]
    public delegate void UserSystemEventDelegate(string user);
    [Obsolete("This is an anti-pattern which exists only for legacy reasons, and SHALL go away soon!")]
    public delegate void NewSessionEventDelegate(string sessionType, string sessionSubtype, string trainingCategory, string trainingCategoryType);

    /// <summary>
    /// Register to receive relevant client heartbeat events: THREAD AFFINITY!
    /// </summary>
    /// <remarks>
    /// Adding an event will create a new one, once created the event contents will remain constant for the life of the event.
    /// Upon event being fired the delegating class will generally pop an event from there own queue and feed it to the invocation 
    /// list. Note, events may self delete during this processing. Once the invocation list has been neutralized the event 
    /// completes.
    /// </remarks>
    [Obsolete("This is an anti-pattern which exists only for legacy reasons, and SHALL go away soon!")]
    public event HeartBeatEventDelegate OnHeartBeat;

    /// <summary>
    /// Invoked when the current user changes: THREAD AFFINITY!
    /// </summary>
    [Obsolete("This is an anti-pattern which exists only for legacy reasons, and SHALL go away soon!")]
    public event UserSystemEventDelegate OnUserChange;

    /// <summary>
    /// Invoked when a new session has been created, user training category subtype and type are made available.
    /// </summary>
    [Obsolete("This is an anti-pattern which exists only for legacy reasons, and SHALL go away soon!")]
    public event NewSessionEventDelegate OnNewSession;

    #endregion

    #region Keyboard Monitor Definitions
    private TeldeTix.Input.KeyboardEventHandler keyCombinationHandler;
    #endregion
    #region Old GUI Events (shouldn't exist, but historically did)

    /// <summary>
    /// Data transfer structure for heartbeat events originating from the client: THREAD AFFINITY!
    /// </summary>
    [Obsolete("This is an anti-pattern which exists only for legacy reasons, and SHALL go away soon!")]
    public class HeartBeatEvent 
    {
        /// <summary>
        /// Timestamp
        /// </summary>
        public long system;

        /// <summary>
        /// Client event code
        /// </summary>
        public int op;

        /// <summary>
        /// Interested database
        /// </summary>
        public string db;

        /// <summary>
        /// Interested Mongo DB Collection
        /// </summary>
        public string col;

        /// <summary>
        /// Secondary text associated with event
        /// </summary>
        public string dat;

        /// <summary>
        /// Document ID associated with event
        /// </summary>
        public string docid;

    }

    [Obsolete("This is an anti-pattern which exists only for legacy reasons, and SHALL go away soon!")]
    public class UserSystemEvent
    {
        /// <summary>
        /// Name of the current user
        /// </summary>
        public string user;
    }

    [Obsolete("This is an anti-pattern which exists only for legacy reasons, and SHALL go away soon!")]
    public class NewSessionEvent
    {
        public string trainingCategory;
        public string trainingCategoryType;
        public string sessionType;
        public string sessionSubtype;
    }

	#endregion

    #region Statistics Summariser Methods

    public static Dictionary<string, int> GetSummaryFieldOffsetMap()
    {
        if (null == summaryFieldOffsetMap)
        {
            summaryFieldOffsetMap = new Dictionary<string, int>
            {
                { "dateTime", Marshal.OffsetOf(typeof(SVPrototypeApplicationSessionSummaryData), "dateTime").ToInt32() },
                { "filePath", Marshal.OffsetOf(typeof(SVPrototypeApplicationSessionSummaryData), "filePath").ToInt32() },
                { Alive.Session.SessionAttributeContract.USER_NAME, Marshal.OffsetOf(typeof(SVPrototypeApplicationSessionSummaryData), "user").ToInt32() },
                { "classname", Marshal.OffsetOf(typeof(SVPrototypeApplicationSessionSummaryData), "classname").ToInt32() },
                { Alive.Session.SessionAttributeContract.FEEDBACK_TYPE, Marshal.OffsetOf(typeof(SVPrototypeApplicationSessionSummaryData), "feedbackType").ToInt32() },
                { Alive.Session.SessionAttributeContract.FEEDBACK_SUBTYPE, Marshal.OffsetOf(typeof(SVPrototypeApplicationSessionSummaryData), "feedbackSubtype").ToInt32() },
                { Alive.Session.SessionAttributeContract.SESSION_TYPE, Marshal.OffsetOf(typeof(SVPrototypeApplicationSessionSummaryData), "sessionType").ToInt32() },
                { Alive.Session.SessionAttributeContract.SESSION_SUBTYPE, Marshal.OffsetOf(typeof(SVPrototypeApplicationSessionSummaryData), "sessionSubtype").ToInt32() },
                { Alive.Session.SessionAttributeContract.TRAINING_CATEGORY, Marshal.OffsetOf(typeof(SVPrototypeApplicationSessionSummaryData), "trainingCategory").ToInt32() },
                { "effectiveness", Marshal.OffsetOf(typeof(SVPrototypeApplicationSessionSummaryData), "effectiveness").ToInt32() },
                { "tags", Marshal.OffsetOf(typeof(SVPrototypeApplicationSessionSummaryData), "tags").ToInt32() },
                { "comments", Marshal.OffsetOf(typeof(SVPrototypeApplicationSessionSummaryData), "comments").ToInt32() },
                { Alive.Session.SessionAttributeContract.DURATION_SECONDS, Marshal.OffsetOf(typeof(SVPrototypeApplicationSessionSummaryData), "time").ToInt32() },
                { Alive.Session.SessionAttributeContract.IS_BREATH, Marshal.OffsetOf(typeof(SVPrototypeApplicationSessionSummaryData), "isBreath").ToInt32() },
                { Alive.Session.SessionAttributeContract.ASSISTED_BREATH_RATE_MINIMUM, Marshal.OffsetOf(typeof(SVPrototypeApplicationSessionSummaryData), "breathRateMinimum").ToInt32() },
                { Alive.Session.SessionAttributeContract.ASSISTED_BREATH_RATE_AVERAGE, Marshal.OffsetOf(typeof(SVPrototypeApplicationSessionSummaryData), "breathRateAverage").ToInt32() },
                { Alive.Session.SessionAttributeContract.ASSISTED_BREATH_RATE_MAXIMUM, Marshal.OffsetOf(typeof(SVPrototypeApplicationSessionSummaryData), "breathRateMaximum").ToInt32() },
                { Alive.Session.SessionAttributeContract.ASSISTED_BREATH_INTERVAL_MINIMUM, Marshal.OffsetOf(typeof(SVPrototypeApplicationSessionSummaryData), "lowestSecondsPerBreath").ToInt32() },
                { Alive.Session.SessionAttributeContract.ASSISTED_BREATH_INTERVAL_MAXIMUM, Marshal.OffsetOf(typeof(SVPrototypeApplicationSessionSummaryData), "highestSecondsPerBreath").ToInt32() },
                { Alive.Session.SessionAttributeContract.ASSISTED_BREATH_INTERVAL_AVERAGE, Marshal.OffsetOf(typeof(SVPrototypeApplicationSessionSummaryData), "averageSecondsPerBreath").ToInt32() },
                { Alive.Session.SessionAttributeContract.OVERALL_SUCCESS, Marshal.OffsetOf(typeof(SVPrototypeApplicationSessionSummaryData), "overallSuccess").ToInt32() },
                { Alive.Session.SessionAttributeContract.BREATH_SMOOTHNESS_MINIMUM, Marshal.OffsetOf(typeof(SVPrototypeApplicationSessionSummaryData), "breathSmoothnessMinimum").ToInt32() },
                { Alive.Session.SessionAttributeContract.BREATH_SMOOTHNESS_AVERAGE, Marshal.OffsetOf(typeof(SVPrototypeApplicationSessionSummaryData), "breathSmoothnessAverage").ToInt32() },
                { Alive.Session.SessionAttributeContract.BREATH_SMOOTHNESS_MAXIMUM, Marshal.OffsetOf(typeof(SVPrototypeApplicationSessionSummaryData), "breathSmoothnessMaximum").ToInt32() },
                { Alive.Session.SessionAttributeContract.ASSISTED_BREATH_AMPLITUDE_MINIMUM, Marshal.OffsetOf(typeof(SVPrototypeApplicationSessionSummaryData), "breathAmplitudeMinimum").ToInt32() },
                { Alive.Session.SessionAttributeContract.ASSISTED_BREATH_AMPLITUDE_AVERAGE, Marshal.OffsetOf(typeof(SVPrototypeApplicationSessionSummaryData), "breathAmplitudeAverage").ToInt32() },
                { Alive.Session.SessionAttributeContract.ASSISTED_BREATH_AMPLITUDE_MAXIMUM, Marshal.OffsetOf(typeof(SVPrototypeApplicationSessionSummaryData), "breathAmplitudeMaximum").ToInt32() },
                { Alive.Session.SessionAttributeContract.CALORIES_BURNED, Marshal.OffsetOf(typeof(SVPrototypeApplicationSessionSummaryData), "calories").ToInt32() },
                { Alive.Session.SessionAttributeContract.HEART_RATE_MINIMUM, Marshal.OffsetOf(typeof(SVPrototypeApplicationSessionSummaryData), "hearRateMinimum").ToInt32() },
                { Alive.Session.SessionAttributeContract.HEART_RATE_AVERAGE, Marshal.OffsetOf(typeof(SVPrototypeApplicationSessionSummaryData), "heartRateAverage").ToInt32() },
                { Alive.Session.SessionAttributeContract.HEART_RATE_MAXIMUM, Marshal.OffsetOf(typeof(SVPrototypeApplicationSessionSummaryData), "heartRateMaximum").ToInt32() }
            };
        }

        return summaryFieldOffsetMap;
    }
    #endregion
}
