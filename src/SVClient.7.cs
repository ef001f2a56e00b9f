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
using TeldeTix.Display;
using TeldeTix.Display.Advanced;
using TeldeTix.Data.Bundles;
using TeldeTix.Attribute;
using TeldeTix.DevelopmentUtils;
using TeldeTix.Biofeedback;

using TeldeTix.InstrumentationControl;

using TeldeTix.DynamicStringConfiguration;
using TeldeTix.BFBLibInterop;
using TeldeTix.IO;
using TeldeTix.ResourceManagement;
using TeldeTix.SessionStatistics;
using TeldeTix.Users;
using TeldeTix.User;
using Singular.SDKIntegration.UserTriggers;
using TeldeTix.Biofeedback.Utility;
using TeldeTix.UserSessionSubScreens;

using TeldeTix.Localization;
using TeldeTix.I18n;
using TeldeTix.Input;
using TeldeTix.Options.PreferenceManagement;

using Singular.SDKIntegration.UserTestInterface;

public partial class SVClient : Singleton<SVClient>, IEnumerable, IEnumerable<Measurement>, IKeyboardMonitor, IFeedbackActivationManager, IProductActivationManager, IBreathPacer, IFeedbackClassRegistry, IDeviceManager, IMeasurementRegistry, ITrainingCategoryManager, IEnumerable<LinkPropertyProviderRegistryEntry<GenericLinkProperty>>, ILinkPropertyProvider<GenericLinkProperty>, ILinkPropertyProvider<UtilLinkProperty>, ILinkPropertyProviderRegistry<GenericLinkProperty>, ISessionManager, ILinkPropertyProvider<LegacyLinkProperty>, ILinkPropertyProviderRegistry<FeedbackLinkProperty>, IEnumerable<LinkPropertyProviderRegistryEntry<FeedbackLinkProperty>>, ILinkPropertyProvider<FeedbackLinkProperty>, ISessionStatisticProvider
{
	/// <summary>
	/// Native interop structs mirror the engine's layout field for field, with 8-byte packing.
	/// Reordering, adding or retyping a field shifts every later offset and corrupts what
	/// PtrToStructure reads.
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
		/// The engine stores this flag as a single byte. Without I1 the marshaller would assume a
		/// 4-byte bool and misplace Value.
		/// </summary>
		[MarshalAs(UnmanagedType.I1)]
		public bool IsPercent;
		public int Value;
	}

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
	/// The member order fixes the underlying ints: Actual is 0, Empty 1, Frozen 2. The native
	/// status is read as these ints, so do not reorder them.
	/// </summary>
	private enum SVPrototypeApplicationMeasurementReadingStatus
	{
		Actual,
		Empty,
		Frozen
	}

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
		/// The statistic table is embedded by value, not by pointer, so its Size and Entries sit
		/// inline inside each subsession entry.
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

	[StructLayoutAttribute(LayoutKind.Sequential, Pack=8, CharSet=CharSet.Ansi)]
	private struct SVPrototypeApplicationScalarMeasurementReadingBufferSample
	{
		public double TimeStamp;
		public double Value;
	}

	[StructLayoutAttribute(LayoutKind.Sequential, Pack=8, CharSet=CharSet.Ansi)]
	private struct SVPrototypeApplicationMeasurementStatisticTable
	{
		public int Size;
		public IntPtr Entries;
	}

	[StructLayoutAttribute(LayoutKind.Sequential, Pack=8, CharSet=CharSet.Ansi)]
	private struct SVPrototypeApplicationMeasurementStatisticList
	{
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

	private sealed partial class i : IEnumerator, IDisposable, IEnumerator<object>
	{
		/// <summary>
		/// Iterator state machine. State 0 yields null once, so the native query runs on the next
		/// step rather than in the same frame. State 1 does all the work and then finishes. Any
		/// failure ends the iteration without throwing.
		/// </summary>
		public bool MoveNext()
		{
			uint num = (uint)this.es;
			this.es = -1;
			switch (num)
			{
			case 0U:
			{
				this.et = null;
				this.es = 1;
				return true;
			}
			case 1U:
			{
				// The review must already be registered under this session file name. Results for
				// unknown sessions are dropped.
				if (!this.ey.subSessionReviews.TryGetValue(this.sessionFileName, out this.dm))
				{
					UnityEngine.Debug.LogError("Unknown session filename detected while processing subsession review (" + this.sessionFileName + ")");
					break;
				}
				// Handles start out empty so that FreeNativeResources, run from finally, only
				// releases what was actually allocated.
				this.dn = IntPtr.Zero;
				this.dp = default(SVString);
				this.dq = default(SVString);
				this.dr = default(SVString);
				try
				{
					this.dp = SVString.Alloc(ActiveUser.instance.GetName());
					this.dq = SVString.Alloc(this.sessionFileName);
					// An empty measurementId leaves dr as the default SVString. In the same way,
					// the fourth argument is always passed as an empty SVString.
					if (!string.IsNullOrEmpty(this.measurementId))
					{
						this.dr = SVString.Alloc(this.measurementId);
					}
					this.ds = (BFBLibResult)SVClient.SVPrototypeApplicationGetSubsessionList(this.ey.appHandle, this.dp, this.dq, default(SVString), this.dr, this.subsessionStartIndex, this.subsessionCount, out this.dn);
					if (!(bool)this.ds)
					{
						break;
					}
					if (this.dn == IntPtr.Zero)
					{
						break;
					}
					this.dt = (SVClient.SVPrototypeApplicationSubsessionList)Marshal.PtrToStructure(this.dn, typeof(SVClient.SVPrototypeApplicationSubsessionList));
					this.du = Marshal.SizeOf(typeof(SVClient.SVPrototypeApplicationSubsession));
					this.dv = Marshal.SizeOf(typeof(SVClient.SVPrototypeApplicationMeasurementStatisticList));
					this.dw = Marshal.SizeOf(typeof(SVClient.SVPrototypeApplicationMeasurementStatisticData));
					this.dx = this.dt.Entries;
					// End pointer = start + Size * entry size. For example, 3 entries of 40 bytes
					// starting at 0x1000 end at 0x1078. The loop walks by the entry size until it
					// reaches this address, so Size 0 runs no iterations.
					this.dy = new IntPtr(this.dt.Entries.ToInt64() + (long)this.dt.Size * (long)this.du);
					while (this.dx != this.dy)
					{
						this.dz = (SVClient.SVPrototypeApplicationSubsession)Marshal.PtrToStructure(this.dx, typeof(SVClient.SVPrototypeApplicationSubsession));
						this.ea = (string)((SVString)Marshal.PtrToStructure(this.dz.Name, typeof(SVString)));
						// Subsessions are created lazily by their index within the session.
						// PutSubSession grows the array if the index is past its current length.
						if (this.dm[this.dz.IndexWithinSession] == null)
						{
							this.eb = new MutableSubSessionReview.MutableSubSession(this.ea);
							this.dm.PutSubSession(this.dz.IndexWithinSession, this.eb);
						}
						else
						{
							this.eb = (this.dm[this.dz.IndexWithinSession] as MutableSubSessionReview.MutableSubSession);
						}
						// Name and times are overwritten only while the subsession is still
						// pending. Once it is complete or partially complete, its metadata stays
						// fixed.
						if (this.eb.CurrentState == SubSessionReview.SubSession.State.Pending || this.eb.CurrentState == SubSessionReview.SubSession.State.PendingPartialCompletion)
						{
							this.eb.StartTime = (float)this.dz.StartTime;
							this.eb.EndTime = (float)this.dz.EndTime;
							this.eb.Name = this.ea;
						}
						// ec counts the measurements reported for this subsession. Entries with an
						// empty ID are not counted. It is compared with CompletedMeasurementsCount
						// afterwards to decide completeness.
						this.ec = 0;
						this.ed = this.dz.StatisticTable.Entries;
						this.ee = new IntPtr(this.dz.StatisticTable.Entries.ToInt64() + (long)this.dz.StatisticTable.Size * (long)this.dv);
						while (this.ed != this.ee)
						{
							this.ef = (SVClient.SVPrototypeApplicationMeasurementStatisticList)Marshal.PtrToStructure(this.ed, typeof(SVClient.SVPrototypeApplicationMeasurementStatisticList));
							this.eg = (string)this.ef.MeasurementId;
							if (!string.IsNullOrEmpty(this.eg))
							{
								if (this.eb[this.eg] == null)
								{
									this.eh = new MutableSubSessionReview.MutableSubSession.MutableMeasurement(this.eg);
									this.eh.CurrentState = SubSessionReview.SubSession.Measurement.State.Existent;
									this.eb.AddMeasurement(this.eh);
								}
								else
								{
									this.eh = (this.eb[this.eg] as MutableSubSessionReview.MutableSubSession.MutableMeasurement);
									if (this.eh.CurrentState == SubSessionReview.SubSession.Measurement.State.Pending)
									{
										this.eh.CurrentState = SubSessionReview.SubSession.Measurement.State.PendingExistent;
									}
								}
								this.ec++;
								// A measurement with no statistic entries is recorded as existing
								// but not Ready. The subsession then stays partially complete.
								if (this.ef.Entries != IntPtr.Zero && this.ef.Size != 0)
								{
									// The Ready guard makes each measurement add to the completion
									// counters only once, even when the same subsession is
									// reported again.
									if (this.eh.CurrentState != SubSessionReview.SubSession.Measurement.State.Ready)
									{
										this.eh.CurrentState = SubSessionReview.SubSession.Measurement.State.Ready;
										this.eb.CompletedMeasurementsCount = this.eb.CompletedMeasurementsCount + 1;
										this.dm.IncrementMeasurementCounter(this.eg);
									}
									this.ei = this.ef.Entries;
									this.ej = new IntPtr(this.ef.Entries.ToInt64() + (long)this.ef.Size * (long)this.dw);
									while (this.ei != this.ej)
									{
										this.ek = (SVClient.SVPrototypeApplicationMeasurementStatisticData)Marshal.PtrToStructure(this.ei, typeof(SVClient.SVPrototypeApplicationMeasurementStatisticData));
										this.el = (string)this.ek.StatisticType;
										if (!string.IsNullOrEmpty(this.el))
										{
											this.em = SVClient.GetSubSessionMeasurementStatisticFromString(this.el);
											// Count acts as the "unrecognised type" marker
											// returned by the parser. Such statistics are skipped.
											if (this.em != SubSessionReview.SubSession.Measurement.Statistic.Count)
											{
												this.eh[this.em] = (float)this.ek.StatisticValue;
											}
										}
										this.ei = new IntPtr(this.ei.ToInt64() + (long)this.dw);
									}
									// If the engine did not supply Change, it is derived as End
									// minus Start. A missing Start or End counts as 0; for
									// example, Start 62 and End 70 gives 8.
									this.en = 0f;
									if (!this.eh.TryGetValue(SubSessionReview.SubSession.Measurement.Statistic.Change, out this.en))
									{
										this.eo = 0f;
										this.ep = 0f;
										this.eh.TryGetValue(SubSessionReview.SubSession.Measurement.Statistic.Start, out this.eo);
										this.eh.TryGetValue(SubSessionReview.SubSession.Measurement.Statistic.End, out this.ep);
										this.eh[SubSessionReview.SubSession.Measurement.Statistic.Change] = this.ep - this.eo;
									}
								}
							}
							this.ed = new IntPtr(this.ed.ToInt64() + (long)this.dv);
						}
						// Measurements still Pending after this pass were not in the engine's
						// reply, so they are marked NonExistent.
						this.eq = 0;
						while (this.eq < this.eb.MeasurementCount)
						{
							this.er = (this.eb[this.eq] as MutableSubSessionReview.MutableSubSession.MutableMeasurement);
							if (this.er.CurrentState == SubSessionReview.SubSession.Measurement.State.Pending)
							{
								this.er.CurrentState = SubSessionReview.SubSession.Measurement.State.NonExistent;
							}
							this.eq++;
						}
						// The subsession is complete once every reported measurement is Ready. The
						// review as a whole becomes complete when the number of completed
						// subsessions reaches SubSessionCount. The state guard keeps a subsession
						// from being counted twice.
						if (this.eb.CompletedMeasurementsCount >= this.ec)
						{
							if (this.eb.CurrentState != SubSessionReview.SubSession.State.Complete)
							{
								this.eb.CurrentState = SubSessionReview.SubSession.State.Complete;
								this.dm.CompletedSubSessionsCount = this.dm.CompletedSubSessionsCount + 1;
								if (this.dm.CompletedSubSessionsCount >= this.dm.SubSessionCount)
								{
									this.dm.CurrentState = SVClient.AdvancedMutableSubSessionReview.State.Complete;
								}
							}
						}
						else
						{
							this.eb.CurrentState = SubSessionReview.SubSession.State.PartiallyComplete;
						}
						// Runs after each subsession so that waiting result sets can pick up the
						// statistics that just arrived.
						this.dm.CheckPendingResultSets();
						this.dx = new IntPtr(this.dx.ToInt64() + (long)this.du);
					}
				}
				finally
				{
					// Runs on every exit from the try, including the early breaks, so the native
					// strings and the list are always released.
					this.FreeNativeResources();
				}
				this.es = -1;
				break;
			}
			}
			return false;
		}

		[DebuggerHidden]
		public void Dispose()
		{
			this.es = -1;
		}

		[DebuggerHidden]
		public void Reset()
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Each SVString is freed through TryFree, and the list is released only if the engine
		/// returned one. Both are safe when the allocation never happened.
		/// </summary>
		private void FreeNativeResources()
		{
			SVString.TryFree(ref this.dp);
			SVString.TryFree(ref this.dq);
			SVString.TryFree(ref this.dr);
			if (this.dn != IntPtr.Zero)
			{
				SVClient.SVPrototypeApplicationReleaseSubsessionList(this.ey.appHandle, ref this.dn);
			}
		}
	}

	private sealed partial class q : IEnumerator, IDisposable, IEnumerator<object>
	{
		internal SVString fp;

		internal SVClient.SVPrototypeApplicationSessionFilterBasicParameters fq;

		internal SVClient.SVPrototypeApplicationSessionFilterTrainingCategory fr;

		internal IntPtr fs;

		internal TeldeTix.SessionReview.FilteringParameters filteringParameters;

		internal BFBLibResult ft;

		internal SVClient.SVPrototypeApplicationSessionSummaryList fu;

		internal int fv;

		internal int fw;

		internal Dictionary<string, string> fx;

		internal IntPtr fy;

		internal IntPtr fz;

		internal SVClient.SVPrototypeApplicationSessionSummary ga;

		internal IntPtr gb;

		internal IntPtr gc;

		internal SVClient.SVPrototypeApplicationSessionSummaryAttribute gf;

		internal string gg;

		internal string gh;

		internal string gi;

		internal int gj;

		internal object gk;

		internal TeldeTix.SessionReview.FilteringParameters gl;

		internal SVClient gm;

		object IEnumerator<object>.Current
		{
			[DebuggerHidden]
			get
			{
				return this.gk;
			}
		}

		object IEnumerator.Current
		{
			[DebuggerHidden]
			get
			{
				return this.gk;
			}
		}

		[DebuggerHidden]
		public void Dispose()
		{
			// Native resources are released only when the enumerator is disposed while suspended
			// in state 1. In any other state there is nothing held.
			uint num = (uint)this.gj;
			this.gj = -1;
			if (num == 1U)
			{
				try
				{
				}
				finally
				{
					this.gn();
				}
			}
		}

		[DebuggerHidden]
		public void Reset()
		{
			throw new NotSupportedException();
		}

		private void gn()
		{
			SVString.TryFree(ref this.fp);
			SVString.TryFree(ref this.fq.SessionFeedbackClassName);
			SVString.TryFree(ref this.fq.StatisticFeedbackClassName);
			SVString.TryFree(ref this.fr.TrainingCategoryName);
			SVString.TryFree(ref this.fr.TrainingCategoryItemName);
			if (this.fs != IntPtr.Zero)
			{
				SVClient.SVPrototypeApplicationReleaseSessionSummaryList(this.gm.appHandle, ref this.fs);
			}
		}
	}
}
