/*
 * Declares the native-interop structs, enums and delegate types held in this part of the SVClient
 * partial class. Each struct uses sequential layout with 8-byte packing, so field order and types
 * must match the native declarations exactly; reordering or retyping a field shifts every later
 * offset. Lists follow one shape: a Size count followed by an Entries pointer. Most fields are
 * IntPtr pointers, which the runtime passes through without converting. The public enums and
 * delegates define mode values and callback signatures.
 */
using System.Collections;
using System.Collections.Generic;

using System;
using System.Diagnostics;
using System.Xml.Serialization;
using System.Runtime.InteropServices;

using UnityEngine;


using TeldeTix;
using TeldeTix.Session;
using TeldeTix.Links;
using TeldeTix.Links.Enumeration;
using TeldeTix.Alive.Links.Enumeration;
using TeldeTix.Activation;
using TeldeTix.Biofeedback;


using TeldeTix.BFBLibInterop;
using TeldeTix.SessionStatistics;

using TeldeTix.Localization;
using TeldeTix.Input;


public partial class SVClient : Singleton<SVClient>, IEnumerable, IEnumerable<Measurement>, IKeyboardMonitor, IFeedbackActivationManager, IProductActivationManager, IBreathPacer, IFeedbackClassRegistry, IDeviceManager, IMeasurementRegistry, ITrainingCategoryManager, IEnumerable<LinkPropertyProviderRegistryEntry<GenericLinkProperty>>, ILinkPropertyProvider<GenericLinkProperty>, ILinkPropertyProvider<UtilLinkProperty>, ILinkPropertyProviderRegistry<GenericLinkProperty>, ISessionManager, ILinkPropertyProvider<LegacyLinkProperty>, ILinkPropertyProviderRegistry<FeedbackLinkProperty>, IEnumerable<LinkPropertyProviderRegistryEntry<FeedbackLinkProperty>>, ILinkPropertyProvider<FeedbackLinkProperty>, ISessionStatisticProvider
{
	/// <summary>
	/// Pack=8 caps field alignment at 8 bytes. In a 64-bit process, the int Size is followed by 4
	/// bytes of padding, so Entries sits at offset 8 and the struct is 16 bytes. In a 32-bit
	/// process, the offsets are 0 and 4 and the struct is 8 bytes.
	/// </summary>
	[StructLayoutAttribute(LayoutKind.Sequential, Pack=8, CharSet=CharSet.Ansi)]
	private struct SVPrototypeApplicationUserList
	{
		public int Size;
		public IntPtr Entries;
	}

	[StructLayoutAttribute(LayoutKind.Sequential, Pack=8, CharSet=CharSet.Ansi)]
	private struct SVPrototypeApplicationUser
	{
		public IntPtr Name;
		public double OptimalSecondsPerBreath;
		public IntPtr LastGraphingScreen;
		public IntPtr Flags;
		public IntPtr DifficultyLevel;
		public IntPtr FeedbackType;
	}

	[StructLayoutAttribute(LayoutKind.Sequential, Pack=8, CharSet=CharSet.Ansi)]
	private struct SVPrototypeApplicationSessionAttributes
	{
		public SessionStatus SessionStatus;
		public IntPtr SessionType;
		public IntPtr SessionSubtype;
		public double SessionLength;
		public IntPtr SessionStartISODateTime;
		public int SessionNumber;
	}

	[StructLayoutAttribute(LayoutKind.Sequential, Pack=8, CharSet=CharSet.Ansi)]
	private struct SVPrototypeApplicationSessionFilterBasicParameters
	{
		public SVString DisplayName;
		public SVString SessionFeedbackClassName;
		public SVString StatisticFeedbackClassName;
	}

	[StructLayoutAttribute(LayoutKind.Sequential, Pack=8, CharSet=CharSet.Ansi)]
	private struct SVPrototypeApplicationSessionFilterTrainingCategory
	{
		public SVString TrainingCategoryName;
		public SVString TrainingCategoryItemName;
	}

	[StructLayoutAttribute(LayoutKind.Sequential, Pack=8, CharSet=CharSet.Ansi)]
	private struct SVPrototypeApplicationSessionFilterSessionTypeSubtype
	{
		public SVString SessionType;
		public SVString SessionSubtype;
	}

	[StructLayoutAttribute(LayoutKind.Sequential, Pack=8, CharSet=CharSet.Ansi)]
	private struct SVPrototypeApplicationSessionStatisticLimit
	{
		public SVString OrderModifier;
		/// <summary>
		/// I1 marshals the bool as one byte. Without it, the default is a 4-byte Win32 BOOL, which
		/// would shift Value and change the struct size.
		/// </summary>
		[MarshalAs(UnmanagedType.I1)]
		public bool IsPercent;
		public int Value;
	}

	/// <summary>
	/// Layout: IsSet is at offset 0, followed by 3 bytes of padding; SampleCount is at offset 4 and
	/// Value at offset 8, for 16 bytes in total.
	/// </summary>
	[StructLayoutAttribute(LayoutKind.Sequential, Pack=8, CharSet=CharSet.Ansi)]
	private struct SVPrototypeApplicationSessionStatisticData
	{
		[MarshalAs(UnmanagedType.I1)]
		public bool IsSet;
		public int SampleCount;
		public double Value;
	}

	[StructLayoutAttribute(LayoutKind.Sequential, Pack=8, CharSet=CharSet.Ansi)]
	private struct SVPrototypeApplicationSessionSummaryList
	{
		public int Size;
		public IntPtr Entries;
	}

	[StructLayoutAttribute(LayoutKind.Sequential, Pack=8, CharSet=CharSet.Ansi)]
	private struct SVPrototypeApplicationSessionSummary
	{
		public int NumAttributes;
		public IntPtr Attributes;
	}

	[StructLayoutAttribute(LayoutKind.Sequential, Pack=8, CharSet=CharSet.Ansi)]
	private struct SVPrototypeApplicationSessionSummaryAttribute
	{
		public IntPtr Name;
		public IntPtr Value;
	}

	/// <summary>
	/// Marshaled as its int value in declaration order: Actual is 0, Empty is 1 and Frozen is 2.
	/// Reordering the members changes what native code receives.
	/// </summary>
	private enum SVPrototypeApplicationMeasurementReadingStatus
	{
		Actual,
		Empty,
		Frozen
	}

	/// <summary>
	/// In a 64-bit process, the pointer takes offsets 0 to 8 and the int-sized enum sits at offset
	/// 8. It is padded by 4 bytes, so Value lands at offset 16 and the struct is 24 bytes.
	/// </summary>
	[StructLayoutAttribute(LayoutKind.Sequential, Pack=8, CharSet=CharSet.Ansi)]
	private struct SVPrototypeApplicationScalarMeasurementReading
	{
		public IntPtr MeasurementId;
		public SVClient.SVPrototypeApplicationMeasurementReadingStatus Status;
		public double Value;
	}

	[StructLayoutAttribute(LayoutKind.Sequential, Pack=8, CharSet=CharSet.Ansi)]
	private struct SVPrototypeApplicationScalarMeasurementReadingList
	{
		public int Size;
		public IntPtr Entries;
	}

	[StructLayoutAttribute(LayoutKind.Sequential, Pack=8, CharSet=CharSet.Ansi)]
	private struct SVPrototypeApplicationSubsession
	{
		public IntPtr Name;
		public double StartTime;
		public double EndTime;
		public int IndexWithinSession;
		/// <summary>
		/// Embedded by value, so its Size and Entries fields sit inline in the sub-session struct
		/// rather than behind a pointer.
		/// </summary>
		public SVClient.SVPrototypeApplicationMeasurementStatisticTable StatisticTable;
	}

	[StructLayoutAttribute(LayoutKind.Sequential, Pack=8, CharSet=CharSet.Ansi)]
	private struct SVPrototypeApplicationSubsessionList
	{
		public int Size;
		public IntPtr Entries;
	}

	[StructLayoutAttribute(LayoutKind.Sequential, Pack=8, CharSet=CharSet.Ansi)]
	private struct SVPrototypeApplicationMeasurement
	{
		public IntPtr Id;
		public IntPtr Name;
		public IntPtr ShortName;
		public IntPtr Units;
		public IntPtr ShortUnits;
		public IntPtr Description;
		/// <summary>
		/// These are one-byte bools. IsRanged sits right after the six pointers, and padding then
		/// brings Low up to the next 8-byte boundary.
		/// </summary>
		[MarshalAsAttribute(UnmanagedType.I1)]
		public bool IsRanged;
		public double Low;
		public double High;
		[MarshalAsAttribute(UnmanagedType.I1)]
		public bool IsSpectral;
	}

	[StructLayoutAttribute(LayoutKind.Sequential, Pack=8, CharSet=CharSet.Ansi)]
	private struct SVPrototypeApplicationMeasurementRegistry
	{
		public int Size;
		public IntPtr Entries;
	}

	[StructLayoutAttribute(LayoutKind.Sequential, Pack=8, CharSet=CharSet.Ansi)]
	private struct SVPrototypeApplicationDeviceStatus
	{
		public int StatusCode;
		public IntPtr StatusDescriptionShort;
		public IntPtr StatusDescriptionLong;
	}

	[StructLayoutAttribute(LayoutKind.Sequential, Pack=8, CharSet=CharSet.Ansi)]
	private struct SVPrototypeApplicationFeedbackClassRegistry
	{
		public int Size;
		public IntPtr Entries;
	}

	[StructLayoutAttribute(LayoutKind.Sequential, Pack=8, CharSet=CharSet.Ansi)]
	private struct SVPrototypeApplicationFeedbackClass
	{
		public IntPtr Name;
		public IntPtr UserFriendlyName;
		public IntPtr Characteristic;
		public IntPtr LongCharacteristic;
		public IntPtr PrimaryMeasurementId;
		public IntPtr Description;
	}

	/// <summary>
	/// Two doubles with no padding, so each bin is 16 bytes.
	/// </summary>
	[StructLayoutAttribute(LayoutKind.Sequential, Pack=8, CharSet=CharSet.Ansi)]
	private struct SVPrototypeApplicationSpectrumBin
	{
		public double Frequency;
		public double Value;
	}

	[StructLayoutAttribute(LayoutKind.Sequential, Pack=8, CharSet=CharSet.Ansi)]
	private struct SVPrototypeApplicationSpectralMeasurementReading
	{
		public IntPtr MeasurementId;
		public int NumBins;
		public IntPtr Spectrum;
	}

	[StructLayoutAttribute(LayoutKind.Sequential, Pack=8, CharSet=CharSet.Ansi)]
	private struct SVPrototypeApplicationSpectralMeasurementReadingList
	{
		public int Size;
		public IntPtr Entries;
	}

	/// <summary>
	/// A time stamp and a value as two doubles, so each sample is 16 bytes with no padding.
	/// </summary>
	[StructLayoutAttribute(LayoutKind.Sequential, Pack=8, CharSet=CharSet.Ansi)]
	private struct SVPrototypeApplicationScalarMeasurementReadingBufferSample
	{
		public double TimeStamp;
		public double Value;
	}

	/// <summary>
	/// The marshaler does not follow Entries. Reading the elements behind it takes manual
	/// per-element marshaling, for example with Marshal.PtrToStructure.
	/// </summary>
	[StructLayoutAttribute(LayoutKind.Sequential, Pack=8, CharSet=CharSet.Ansi)]
	private struct SVPrototypeApplicationMeasurementStatisticTable
	{
		public int Size;
		public IntPtr Entries;
	}

	[StructLayoutAttribute(LayoutKind.Sequential, Pack=8, CharSet=CharSet.Ansi)]
	private struct SVPrototypeApplicationMeasurementStatisticList
	{
		/// <summary>
		/// SVString is held by value here, unlike the IntPtr ids elsewhere, so its layout is part
		/// of this struct's layout.
		/// </summary>
		public SVString MeasurementId;
		public int Size;
		public IntPtr Entries;
	}

	[StructLayoutAttribute(LayoutKind.Sequential, Pack=8, CharSet=CharSet.Ansi)]
	private struct SVPrototypeApplicationMeasurementStatisticData
	{
		public SVString StatisticType;
		public double StatisticValue;
	}

	[StructLayoutAttribute(LayoutKind.Sequential, Pack=8, CharSet=CharSet.Ansi)]
	private struct SVStringList
	{
		public int Size;
		public IntPtr Entries;
	}

	public enum NewSessionEventType
	{
		Ordinary,
		Multisession
	}

	/// <summary>
	/// Private to SVClient. Its members map to 0, 1 and 2 in the order declared.
	/// </summary>
	private enum LinkPropertyResultRoundingOperation
	{
		Ceil,
		Round,
		Floor
	}

	public enum BerrymedHeartRateSourceMode
	{
		Combined,
		OnlyBerrymedReported,
		OnlyInternalAlgorithmReported
	}

	public delegate void NewSessionEventDelegate(SVClient.NewSessionEventType eventType, string path);

	public delegate void HeartBeatEventDelegate(float interBeatInterval, float timeStamp);

	public delegate void UrgentMeasurementDelegate(Measurement measurement, TeldeTix.Data.IDataChannel dataChannel);

	public delegate void UserSystemEventDelegate(string briefDescription, string detailedDescription);
}
