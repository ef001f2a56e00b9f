using System.Xml.Serialization;
using System.Linq;
using System.Runtime.InteropServices;
using System;
using System.Collections.Generic;
using System.Collections;
using TeldeTix.Biofeedback;
using TeldeTix;
using TeldeTix.Links;
using BFBLibInterop = TeldeTix.BFBLibInterop;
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

#else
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
    private static extern BFBLibInterop.SVPrototypeApplicationResultCode SVPrototypeApplicationConsumeScalarMeasurementReadingBufferSamples(IntPtr app, IntPtr buffer, [In, Out, MarshalAs(UnmanagedType.LPArray)] SVPrototypeApplicationScalarMeasurementReadingBufferSample[] samples, ref int numSamples, out int numSamplesLeft);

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

	[DllImport(BFBLIB_DLL, CallingConvention = CallingConvention.Cdecl)]
	private static extern BFBLibInterop.SVPrototypeApplicationResultCode SVPrototypeApplicationStartSession(System.IntPtr app,
        BFBLibInterop.SVString sessionType,
        BFBLibInterop.SVString sessionSubtype);

	[DllImport(BFBLIB_DLL, CallingConvention = CallingConvention.Cdecl)]
	private static extern BFBLibInterop.SVPrototypeApplicationResultCode SVPrototypeApplicationStopCurrentSession(System.IntPtr app);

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
    private readonly static IDictionary<TeldeTix.Alive.Links.Enumeration.LegacyLinkProperty, LinkPropertyConfigurationSettings> legacyLinkPropertyConfigurationSettings = new Dictionary<TeldeTix.Alive.Links.Enumeration.LegacyLinkProperty, LinkPropertyConfigurationSettings>
    {
        { TeldeTix.Alive.Links.Enumeration.LegacyLinkProperty.ECG, new LinkPropertyConfigurationSettings { MeasurementId = "WDBVP" } },
        { TeldeTix.Alive.Links.Enumeration.LegacyLinkProperty.AbsHeartRate, new LinkPropertyConfigurationSettings { MeasurementId = "WDHR" } },
        { TeldeTix.Alive.Links.Enumeration.LegacyLinkProperty.HeartRateSmooth, new LinkPropertyConfigurationSettings { MeasurementId = "WDHRS" } },
        { TeldeTix.Alive.Links.Enumeration.LegacyLinkProperty.HRV, new LinkPropertyConfigurationSettings { MeasurementId = "WDHRVLFP" } },
        { TeldeTix.Alive.Links.Enumeration.LegacyLinkProperty.SCL, new LinkPropertyConfigurationSettings { MeasurementId = "WDSCL" } }
    };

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

    private TeldeTix.Session.SessionAudioMode? sessionAudioModePreference = null;

    private TeldeTix.Session.SessionAudioMode? currentSessionAudioMode = null;

    private TeldeTix.Session.SessionAudioMode? serverSideSessionAudioMode;

    private TeldeTix.Diagnostics.StopWatch currentSessionSyncTimer = new TeldeTix.Diagnostics.StopWatch();

    private ConcreteSession currentSession;

    private readonly static IDictionary<string, IDictionary<TeldeTix.Links.Enumeration.FeedbackLinkProperty, LinkPropertyConfigurationSettings>> feedbackLinkPropertyProviderConfigurationSettingsDictionary = new Dictionary<string, IDictionary<TeldeTix.Links.Enumeration.FeedbackLinkProperty, LinkPropertyConfigurationSettings>>
    {
        { "SimpleHRV", FeedbackLinkProperties("SimpleHRV", "WDZ41") },
        { "HRV", FeedbackLinkProperties("HRV", "WDZ41") },
        { "SCL", FeedbackLinkProperties("SCL", null) },
        { "Valence", FeedbackLinkProperties("Valence", "WDZ41") },
        { "HRRange", FeedbackLinkProperties("HRRange", "WDZ41") },
        { "HRVRaw", FeedbackLinkProperties("HRVRaw", "WDZ41") },
        { "SCLStability", FeedbackLinkProperties("SCLStability", null) }
    };

    private readonly static IDictionary<string, IDictionary<TeldeTix.Links.Enumeration.GenericLinkProperty, LinkPropertyConfigurationSettings>> genericLinkPropertyProviderConfigurationSettingsDictionary = new Dictionary<string, IDictionary<TeldeTix.Links.Enumeration.GenericLinkProperty, LinkPropertyConfigurationSettings>>
    {
        { "SimpleHRV", GenericLinkProperties("SimpleHRV", "WDZ41") },
        { "HRV", GenericLinkProperties("HRV", "WDZ41") },
        { "SCL", GenericLinkProperties("SCL", null) },
        { "Valence", GenericLinkProperties("Valence", "WDZ41") },
        { "HRRange", GenericLinkProperties("HRRange", "WDZ41") },
        { "HRVRaw", GenericLinkProperties("HRVRaw", "WDZ41") },
        { "SCLStability", GenericLinkProperties("SCLStability", null) }
    };

    private ConcreteLinkPropertyProvider<TeldeTix.Links.Enumeration.UtilLinkProperty> utilLinkPropertyProvider;
    private readonly static IDictionary<TeldeTix.Links.Enumeration.UtilLinkProperty, LinkPropertyConfigurationSettings> utilLinkPropertyConfigurationSettings = new Dictionary<TeldeTix.Links.Enumeration.UtilLinkProperty, LinkPropertyConfigurationSettings>
    {
        { TeldeTix.Links.Enumeration.UtilLinkProperty.BreathPacer, new LinkPropertyConfigurationSettings { MeasurementId = "BREATHPACER" } },
        { TeldeTix.Links.Enumeration.UtilLinkProperty.SecondsPerBreath, new LinkPropertyConfigurationSettings { MeasurementId = "BREATHTIME" } }
    };

    /// <summary>
    /// A feedback class rewards its primary measurement and is inhibited by the measurement that
    /// flags its errors (none for skin conductance).
    /// </summary>
    private static IDictionary<TeldeTix.Links.Enumeration.FeedbackLinkProperty, LinkPropertyConfigurationSettings> FeedbackLinkProperties(string feedback, string errorMeasurementId)
    {
        return new Dictionary<TeldeTix.Links.Enumeration.FeedbackLinkProperty, LinkPropertyConfigurationSettings>
        {
            { TeldeTix.Links.Enumeration.FeedbackLinkProperty.Reward, new LinkPropertyConfigurationSettings { MeasurementId = new FeedbackClassPrimaryMeasurementId(feedback) } },
            { TeldeTix.Links.Enumeration.FeedbackLinkProperty.Inhibit, new LinkPropertyConfigurationSettings { MeasurementId = errorMeasurementId } }
        };
    }

    /// <summary>
    /// The graphs of a feedback class show its primary measurement, the number as a percentage,
    /// with the measurement that flags its errors.
    /// </summary>
    private static IDictionary<TeldeTix.Links.Enumeration.GenericLinkProperty, LinkPropertyConfigurationSettings> GenericLinkProperties(string feedback, string errorMeasurementId)
    {
        MeasurementId primary = new FeedbackClassPrimaryMeasurementId(feedback);
        return new Dictionary<TeldeTix.Links.Enumeration.GenericLinkProperty, LinkPropertyConfigurationSettings>
        {
            { TeldeTix.Links.Enumeration.GenericLinkProperty.TopGraphLine, new LinkPropertyConfigurationSettings { MeasurementId = primary } },
            { TeldeTix.Links.Enumeration.GenericLinkProperty.TopGraphLineError, new LinkPropertyConfigurationSettings { MeasurementId = errorMeasurementId } },
            { TeldeTix.Links.Enumeration.GenericLinkProperty.TopGraphNumber, new LinkPropertyConfigurationSettings { MeasurementId = primary, LabelText = "%", DataFormatter = value => Mathf.RoundToInt(value * 100).ToString() } },
            { TeldeTix.Links.Enumeration.GenericLinkProperty.PercentToTarget, new LinkPropertyConfigurationSettings { MeasurementId = primary } },
            { TeldeTix.Links.Enumeration.GenericLinkProperty.StartingLevel, new LinkPropertyConfigurationSettings { MeasurementId = primary, LabelText = "Starting Level", ShortLabelText = "Start" } },
            { TeldeTix.Links.Enumeration.GenericLinkProperty.TargetLevel, new LinkPropertyConfigurationSettings { MeasurementId = primary, LabelText = "Target Level", ShortLabelText = "Target" } }
        };
    }

    #region Keyboard Monitor Definitions
    private TeldeTix.Input.KeyboardEventHandler keyCombinationHandler;
    #endregion
}
