/*
 * Builds a fixed table of settings for multi-line graphs, mostly two-user graphs, and hands out
 * one entry per enum value through Get. The static constructor first fills two base
 * configurations, one for Primary graphs and one for Secondary graphs. It then builds each table
 * entry by copying one of those bases and overriding its lines, Y-axis range, label and label
 * formatting. Most entries draw two lines: a User 1 line on a measurement id and a User 2 line on
 * the same id with a _D2 suffix. The table is private, and Get only reads it.
 */
using System.Collections.Generic;
using UnityEngine;
using static TeldeTix.Math;

/// <summary>
/// Holds no instance state. The static constructor creates the two templates and the table once,
/// before any member of the class is first used.
/// </summary>
public static class MultiUserGraphConfig {

	/// <summary>
	/// Each member has an implicit integer value, counting up from 0 in declaration order, and the
	/// table sorts its keys by that value. Every member listed here has an entry in configList. A
	/// member added without a matching entry makes Get return null for it, and so does a value cast
	/// from an integer outside 0 to 29.
	/// </summary>
	public enum Type {
		SCLSecondary,
		SCLStabilitySecondary,
		BVPSecondary,
		BVPAmplitudeSecondary,
		HeartRateSecondary,
		AverageHeartRateSecondary,
		RawSmoothnessSecondary,
		SmoothnessSecondary,
		BVPRangeAutoSecondary,
		AverageHeartRateAutoSecondary,
		HeartRateRangeAutoSecondary,
		SCLStabilityAutoSecondary,
		SmoothnessAutoSecondary,
		BVPAmplitudePrimary,
		SCLPrimary,
		AverageHeartRatePrimary,
		HeartRateRangePrimary,
		RawSmoothnessPrimary,
		SCLStabilityPrimary,
		ValenceSecondary,
		SCLAutoSecondary,
		ArousalRelaxationSecondary,
		ArousalActivationSecondary,
		TemperaturePrimary,
		TemperatureAutoSecondary,
		EMGPrimary,
		EMGAutoSecondary,
		BreathPacerSecondary,
		Relaxation,
		SimpleHRV
	}

	/// <summary>
	/// Template that each Primary entry copies. It is only read inside the static constructor, and
	/// Get never returns it directly.
	/// </summary>
	private static readonly MultiLineGraph.ConfigSettings DefaultPrimaryConfig;
	/// <summary>
	/// Template for every entry whose name ends in Secondary. Relaxation and SimpleHRV carry no
	/// suffix but also copy this base.
	/// </summary>
	private static readonly MultiLineGraph.ConfigSettings DefaultSecondaryConfig;

	/// <summary>
	/// Finished settings, one per Type member. SortedList keeps its keys ordered by the enum's
	/// integer value, so the order of entries in the initializer below has no effect on lookup.
	/// TryGetValue finds a key by binary search.
	/// </summary>
	private static readonly SortedList<Type,MultiLineGraph.ConfigSettings> configList;

	/// <summary>
	/// Order matters here: both templates must be assigned before configList is built, because each
	/// table entry copies one of them. If the table were built first, every copy would be taken
	/// from fields that are still unassigned. A duplicate key in the collection initializer makes
	/// SortedList.Add throw, which surfaces as a TypeInitializationException on every later access
	/// to the class.
	/// </summary>
	static MultiUserGraphConfig() {
		// The copy constructor runs first and the object initializer then overwrites the listed
		// properties, so only these differ from MultiLineGraph's default. Automatic Y-range
		// adjustment is off while the toggle button and Y-axis controls are on. A BaseLine built
		// from its own default is attached, which the secondary template does not set.
		DefaultPrimaryConfig = new MultiLineGraph.ConfigSettings(MultiLineGraph.ConfigSettings.Default) {
			AutoAddsPauseMarkers = true,
			AutoAdjustsYAxisRange = false,
			HasToggleAutoRangeButton = true,
			HasYAxisControls = true,
			BaseLine = new MultiLineGraph.BaseLineConfig(MultiLineGraph.BaseLineConfig.Default)
		};

		// Differs from the primary template in leaving the Y range to adjust automatically and in
		// setting neither pause markers nor a baseline. Many Secondary entries below turn
		// HasToggleAutoRangeButton and AutoAdjustsYAxisRange back to false, which undoes this
		// template's auto-range settings for those graphs.
		DefaultSecondaryConfig = new MultiLineGraph.ConfigSettings(MultiLineGraph.ConfigSettings.Default) {
			HasToggleAutoRangeButton = true,
			AutoAdjustsYAxisRange = true,
			HasYAxisControls = true
		};

		// Each entry copies a template and then sets Lines, YAxisRange, Label and label
		// formatting. Colours follow one pattern: (1, 0.5, 0) for the first line and (0.541,
		// 0.819, 0.933) for the second, with (0.82, 0.176, 0.176) as ErrorColor wherever an error
		// measurement is named. XAxisLabelInterval is 15 and XAxisLabelPrecision is 2 in every
		// entry. YAxisLabelPrecision is 0 for the bpm and BVP scales and 2 elsewhere.
		configList = new SortedList<Type,MultiLineGraph.ConfigSettings>() {
					{ Type.SCLSecondary, new MultiLineGraph.ConfigSettings(DefaultSecondaryConfig) {
							Lines = new [] {
								new MultiLineGraph.LineConfig() {
									// The User 2 line reads the same id with a _D2 suffix, a
									// pattern every two-user entry repeats. Both lines carry
									// uSiemens units. The 2 to 4 range is set while automatic
									// Y-range adjustment stays on from the template.
									MeasurementId = "WDSCL",
									NormalColor = new Color(1, 0.5f, 0, 1),
									Units = "uSiemens",
									Legend = "User 1"
								},
									new MultiLineGraph.LineConfig() {
									MeasurementId = "WDSCL_D2",
									NormalColor = new Color(0.541f, 0.819f, 0.933f, 1),
									Units = "uSiemens",
									Legend = "User 2"
								}
							},
							YAxisRange = new Range(2, 4),
							Label = "SCL",
							XAxisLabelInterval = 15,
							XAxisLabelPrecision = 2,
							YAxisLabelPrecision = 2
						}
					},{ Type.AverageHeartRateSecondary, new MultiLineGraph.ConfigSettings(DefaultSecondaryConfig) {
							Lines = new [] {
								new MultiLineGraph.LineConfig() {
									// Each line also names an error measurement, again suffixed
									// _D2 for User 2, and is given the shared ErrorColor. The
									// range is 60 to 90 bpm with whole-number Y labels, and auto
									// range stays on from the template.
									MeasurementId = "WDHRA",
									ErrorMeasurementId = "WDZ41",
									NormalColor = new Color(1, 0.5f, 0, 1),
									ErrorColor = new Color(0.82f, 0.176f, 0.176f, 1),
									Units = "bpm",
									Legend = "User 1"
								},
								new MultiLineGraph.LineConfig() {
									MeasurementId = "WDHRA_D2",
									ErrorMeasurementId = "WDZ41_D2",
									NormalColor = new Color(0.541f, 0.819f, 0.933f, 1),
									ErrorColor = new Color(0.82f, 0.176f, 0.176f, 1),
									Units = "bpm",
									Legend = "User 2"
								}
							},
							YAxisRange = new Range(60, 90),
							Label = "Average Heart Rate",
							XAxisLabelInterval = 15,
							XAxisLabelPrecision = 2,
							YAxisLabelPrecision = 0,
						}
					},{ Type.HeartRateSecondary, new MultiLineGraph.ConfigSettings(DefaultSecondaryConfig) {
							Lines = new [] {
								new MultiLineGraph.LineConfig() {
									// Same layout, units, range and error pairing as the average
									// heart rate entry above; only the measurement ids and the
									// label differ.
									MeasurementId = "WDHRS",
									ErrorMeasurementId = "WDZ41",
									NormalColor = new Color(1, 0.5f, 0, 1),
									ErrorColor = new Color(0.82f, 0.176f, 0.176f, 1),
									Units = "bpm",
									Legend = "User 1"
								},
								new MultiLineGraph.LineConfig() {
									MeasurementId = "WDHRS_D2",
									ErrorMeasurementId = "WDZ41_D2",
									NormalColor = new Color(0.541f, 0.819f, 0.933f, 1),
									ErrorColor = new Color(0.82f, 0.176f, 0.176f, 1),
									Units = "bpm",
									Legend = "User 2"
								}
							},
							YAxisRange = new Range(60,90),
							Label = "Heart Rate",
							XAxisLabelInterval = 15,
							XAxisLabelPrecision = 2,
							YAxisLabelPrecision = 0
						}
					},{ Type.SmoothnessSecondary, new MultiLineGraph.ConfigSettings(DefaultSecondaryConfig) {
							Lines = new [] {
								new MultiLineGraph.LineConfig() {
									// Unlike the Secondary entries above, this one switches off
									// both the auto-range toggle and automatic adjustment, so the
									// Y axis stays at -0.1 to 1.15. That window spans 1.25 units:
									// 0.1 below zero and 0.15 above one. No Units are set on these
									// lines.
									MeasurementId = "WDHRVLFP",
									ErrorMeasurementId = "WDZ41",
									NormalColor = new Color(1, 0.5f, 0, 1),
									ErrorColor = new Color(0.82f, 0.176f, 0.176f, 1),
									Legend = "User 1"
								},
								new MultiLineGraph.LineConfig() {
									MeasurementId = "WDHRVLFP_D2",
									ErrorMeasurementId = "WDZ41_D2",
									NormalColor = new Color(0.541f, 0.819f, 0.933f, 1),
									ErrorColor = new Color(0.82f, 0.176f, 0.176f, 1),
									Legend = "User 2"
								}
							},
							YAxisRange = new Range(-0.1f, 1.15f),
							Label = "Smoothness",
							XAxisLabelInterval = 15,
							XAxisLabelPrecision = 2,
							YAxisLabelPrecision = 2,
							HasToggleAutoRangeButton = false,
							AutoAdjustsYAxisRange = false
						}
					},{ Type.SCLStabilitySecondary, new MultiLineGraph.ConfigSettings(DefaultSecondaryConfig) {
							Lines = new [] {
								new MultiLineGraph.LineConfig() {
									// Neither line is paired with an error measurement, so
									// ErrorMeasurementId and ErrorColor are left unset. The Y axis
									// is fixed the same way as in the smoothness entry.
									MeasurementId = "WDSCLST",
									NormalColor = new Color(1, 0.5f, 0, 1),
									Legend = "User 1"
								},
								new MultiLineGraph.LineConfig() {
									MeasurementId = "WDSCLST_D2",
									NormalColor = new Color(0.541f, 0.819f, 0.933f, 1),
									Legend = "User 2"
								}
							},
							YAxisRange = new Range(-0.1f, 1.15f),
							Label = "SCL Stability",
							XAxisLabelInterval = 15,
							XAxisLabelPrecision = 2,
							YAxisLabelPrecision = 2,
							HasToggleAutoRangeButton = false,
							AutoAdjustsYAxisRange = false
						}
					},{ Type.BVPSecondary, new MultiLineGraph.ConfigSettings(DefaultSecondaryConfig) {
							Lines = new [] {
								new MultiLineGraph.LineConfig() {
									// The error lines use a BVP error id rather than the one
									// shared by the heart-rate entries. This is the only entry in
									// the table that sets XAxisMinRange, here to 5.
									MeasurementId = "WDBVP",
									ErrorMeasurementId = "WDBVPERROR",
									NormalColor = new Color(1, 0.5f, 0, 1),
									ErrorColor = new Color(0.82f, 0.176f, 0.176f, 1),
									Legend = "User 1"
								},
								new MultiLineGraph.LineConfig() {
									MeasurementId = "WDBVP_D2",
									ErrorMeasurementId = "WDBVPERROR_D2",
									NormalColor = new Color(0.541f, 0.819f, 0.933f, 1),
									ErrorColor = new Color(0.82f, 0.176f, 0.176f, 1),
									Legend = "User 2"
								}
							},
							YAxisRange = new Range(900, 1000),
							Label = "BVP",
							XAxisLabelInterval = 15,
							XAxisLabelPrecision = 2,
							YAxisLabelPrecision = 0,
							XAxisMinRange = 5
						}
					},{ Type.BVPAmplitudeSecondary, new MultiLineGraph.ConfigSettings(DefaultSecondaryConfig) {
							Lines = new [] {
							new MultiLineGraph.LineConfig() {
									// Shares its error ids and the 900 to 1000 range with the BVP
									// entry but does not set XAxisMinRange, so it keeps whatever
									// value the template carries. BVPAmplitudePrimary reads the
									// same ids with a different range.
									MeasurementId = "WDZ17",
									ErrorMeasurementId = "WDBVPERROR",
									NormalColor = new Color(1, 0.5f, 0, 1),
									ErrorColor = new Color(0.82f, 0.176f, 0.176f, 1),
									Legend = "User 1"
								},
								new MultiLineGraph.LineConfig() {
									MeasurementId = "WDZ17_D2",
									ErrorMeasurementId = "WDBVPERROR_D2",
									NormalColor = new Color(0.541f, 0.819f, 0.933f, 1),
									ErrorColor = new Color(0.82f, 0.176f, 0.176f, 1),
									Legend = "User 2"
								}
							},
							YAxisRange = new Range(900, 1000),
							Label = "BVP Amplitude",
							XAxisLabelInterval = 15,
							XAxisLabelPrecision = 2,
							YAxisLabelPrecision = 0,
						}
					},{ Type.RawSmoothnessSecondary, new MultiLineGraph.ConfigSettings(DefaultSecondaryConfig) {
							Lines = new [] {
								new MultiLineGraph.LineConfig() {
									// Both lines carry LF / Other units. The range is 0 to 1 with
									// auto range left on, whereas the Smoothness entry fixes its
									// range.
									MeasurementId = "WDHRVLFPABS",
									ErrorMeasurementId = "WDZ41",
									NormalColor = new Color(1, 0.5f, 0, 1),
									ErrorColor = new Color(0.82f, 0.176f, 0.176f, 1),
									Units = "LF / Other",
									Legend = "User 1"
								},
								new MultiLineGraph.LineConfig() {
									MeasurementId = "WDHRVLFPABS_D2",
									ErrorMeasurementId = "WDZ41_D2",
									NormalColor = new Color(0.541f, 0.819f, 0.933f, 1),
									ErrorColor = new Color(0.82f, 0.176f, 0.176f, 1),
									Units = "LF / Other",
									Legend = "User 2"
								}
							},
							YAxisRange = new Range(0f, 1.0f),
							Label = "Raw Smoothness",
							XAxisLabelInterval = 15,
							XAxisLabelPrecision = 2,
							YAxisLabelPrecision = 2
						}
					},{ Type.BVPRangeAutoSecondary, new MultiLineGraph.ConfigSettings(DefaultSecondaryConfig) {
							Lines = new [] {
								new MultiLineGraph.LineConfig() {
									// Each line sets its YAxis mode to ReverseRanged, and the
									// graph keeps a fixed -0.1 to 1.15 axis with the toggle off.
									// The mode is set per line, so two lines in one graph could
									// differ, but every entry that sets it gives both lines the
									// same mode.
									MeasurementId = "WDZ28",
									ErrorMeasurementId = "WDBVPERROR",
									NormalColor = new Color(1, 0.5f, 0, 1),
									ErrorColor = new Color(0.82f, 0.176f, 0.176f, 1),
									Legend = "User 1",
									YAxis = MultiLineGraph.Axis.ReverseRanged
								},
								new MultiLineGraph.LineConfig() {
									MeasurementId = "WDZ28_D2",
									ErrorMeasurementId = "WDBVPERROR_D2",
									NormalColor = new Color(0.541f, 0.819f, 0.933f, 1),
									ErrorColor = new Color(0.82f, 0.176f, 0.176f, 1),
									Legend = "User 2",
									YAxis = MultiLineGraph.Axis.ReverseRanged
								}
							},
							YAxisRange = new Range(-0.1f, 1.15f),
							Label = "BVP Amplitude - Automatic (Target is a Higher Amplitude)",
							XAxisLabelInterval = 15,
							XAxisLabelPrecision = 2,
							YAxisLabelPrecision = 2,
							HasToggleAutoRangeButton = false,
							AutoAdjustsYAxisRange = false
						}
					},{ Type.AverageHeartRateAutoSecondary, new MultiLineGraph.ConfigSettings(DefaultSecondaryConfig) {
							Lines = new [] {
								new MultiLineGraph.LineConfig() {
									// ReverseRanged on both lines, combined with the heart-rate
									// error pairing used by the plain heart-rate entries.
									MeasurementId = "WDHRAR",
									ErrorMeasurementId = "WDZ41",
									NormalColor = new Color(1, 0.5f, 0, 1),
									ErrorColor = new Color(0.82f, 0.176f, 0.176f, 1),
									Legend = "User 1",
									YAxis = MultiLineGraph.Axis.ReverseRanged
								},
								new MultiLineGraph.LineConfig() {
									MeasurementId = "WDHRAR_D2",
									ErrorMeasurementId = "WDZ41_D2",
									NormalColor = new Color(0.541f, 0.819f, 0.933f, 1),
									ErrorColor = new Color(0.82f, 0.176f, 0.176f, 1),
									Legend = "User 2",
									YAxis = MultiLineGraph.Axis.ReverseRanged
								}
							},
							YAxisRange = new Range(-0.1f, 1.15f),
							Label = "Average Heart Rate - Automatic (Lower the Heart Rate Line)",
							XAxisLabelInterval = 15,
							XAxisLabelPrecision = 2,
							YAxisLabelPrecision = 2,
							HasToggleAutoRangeButton = false,
							AutoAdjustsYAxisRange = false
						}
					},{ Type.HeartRateRangeAutoSecondary, new MultiLineGraph.ConfigSettings(DefaultSecondaryConfig) {
							Lines = new [] {
								new MultiLineGraph.LineConfig() {
									// Uses Ranged instead of ReverseRanged. Apart from the
									// measurement ids, that choice is the per-line difference
									// among the automatic entries that set a YAxis mode.
									MeasurementId = "WDZ32",
									ErrorMeasurementId = "WDZ41",
									NormalColor = new Color(1, 0.5f, 0, 1),
									ErrorColor = new Color(0.82f, 0.176f, 0.176f, 1),
									Legend = "User 1",
									YAxis = MultiLineGraph.Axis.Ranged
								},
								new MultiLineGraph.LineConfig() {
									MeasurementId = "WDZ32_D2",
									ErrorMeasurementId = "WDZ41_D2",
									NormalColor = new Color(0.541f, 0.819f, 0.933f, 1),
									ErrorColor = new Color(0.82f, 0.176f, 0.176f, 1),
									Legend = "User 2",
									YAxis = MultiLineGraph.Axis.Ranged
								}
							},
							YAxisRange = new Range(-0.1f, 1.15f),
							Label = "Heart Rate Range - Automatic (Target is a Higher Range)",
							XAxisLabelInterval = 15,
							XAxisLabelPrecision = 2,
							YAxisLabelPrecision = 2,
							HasToggleAutoRangeButton = false,
							AutoAdjustsYAxisRange = false
						}
					},{ Type.SCLStabilityAutoSecondary, new MultiLineGraph.ConfigSettings(DefaultSecondaryConfig) {
							Lines = new [] {
								new MultiLineGraph.LineConfig() {
									// ReverseRanged on both lines, with no error measurement on
									// either.
									MeasurementId = "WDZ27",
									NormalColor = new Color(1, 0.5f, 0, 1),
									Legend = "User 1",
									YAxis = MultiLineGraph.Axis.ReverseRanged
								},
								new MultiLineGraph.LineConfig() {
									MeasurementId = "WDZ27_D2",
									NormalColor = new Color(0.541f, 0.819f, 0.933f, 1),
									Legend = "User 2",
									YAxis = MultiLineGraph.Axis.ReverseRanged
								}
							},
							YAxisRange = new Range(-0.1f, 1.15f),
							Label = "SCL Stability - Automatic (Target is a Higher Stability)",
							XAxisLabelInterval = 15,
							XAxisLabelPrecision = 2,
							YAxisLabelPrecision = 2,
							HasToggleAutoRangeButton = false,
							AutoAdjustsYAxisRange = false
						}
					},{ Type.SmoothnessAutoSecondary, new MultiLineGraph.ConfigSettings(DefaultSecondaryConfig) {
							Lines = new [] {
								new MultiLineGraph.LineConfig() {
									// Ranged on both lines, with the shared heart-rate error
									// pairing.
									MeasurementId = "WDHRVLFPRANGED",
									ErrorMeasurementId = "WDZ41",
									NormalColor = new Color(1, 0.5f, 0, 1),
									ErrorColor = new Color(0.82f, 0.176f, 0.176f, 1),
									Legend = "User 1",
									YAxis = MultiLineGraph.Axis.Ranged
								},
								new MultiLineGraph.LineConfig() {
									MeasurementId = "WDHRVLFPRANGED_D2",
									ErrorMeasurementId = "WDZ41_D2",
									NormalColor = new Color(0.541f, 0.819f, 0.933f, 1),
									ErrorColor = new Color(0.82f, 0.176f, 0.176f, 1),
									Legend = "User 2",
									YAxis = MultiLineGraph.Axis.Ranged
								}
							},
							YAxisRange = new Range(-0.1f, 1.15f),
							Label = "Smoothness - Automatic (Target is a Higher Smoothness)",
							XAxisLabelInterval = 15,
							XAxisLabelPrecision = 2,
							YAxisLabelPrecision = 2,
							HasToggleAutoRangeButton = false,
							AutoAdjustsYAxisRange = false
						}
					},{ Type.BVPAmplitudePrimary, new MultiLineGraph.ConfigSettings(DefaultPrimaryConfig) {
							Lines = new [] {
								new MultiLineGraph.LineConfig() {
									// Copies the primary template, so it takes pause markers, the
									// baseline and a fixed Y range from there. It adds a
									// YAxisRangeSelection, built from its own default, with
									// starting and target titles. Every Primary entry sets such a
									// selection, and no other entry does. The 200 to 500 range
									// differs from the 900 to 1000 used by BVPAmplitudeSecondary,
									// which reads the same ids.
									MeasurementId = "WDZ17",
									ErrorMeasurementId = "WDBVPERROR",
									NormalColor = new Color(1, 0.5f, 0, 1),
									ErrorColor = new Color(0.82f, 0.176f, 0.176f, 1),
									Legend = "User 1"
								},
								new MultiLineGraph.LineConfig() {
									MeasurementId = "WDZ17_D2",
									ErrorMeasurementId = "WDBVPERROR_D2",
									NormalColor = new Color(0.541f, 0.819f, 0.933f, 1),
									ErrorColor = new Color(0.82f, 0.176f, 0.176f, 1),
									Legend = "User 2"
								}
							},
							YAxisRange = new Range(200, 500),
							Label = "BVP Amplitude",
							XAxisLabelInterval = 15,
							XAxisLabelPrecision = 2,
							YAxisLabelPrecision = 0,
							YAxisRangeSelection = new MultiLineGraph.YAxisRangeSelectionConfig(MultiLineGraph.YAxisRangeSelectionConfig.Default) {
								StartingLevelTitle = "Starting BVP Amplitude",
								TargetLevelTitle = "Target BVP Amplitude"
							}
						}
					},{ Type.SCLPrimary, new MultiLineGraph.ConfigSettings(DefaultPrimaryConfig) {
							Lines = new [] {
								new MultiLineGraph.LineConfig() {
									// Same lines, units and 2 to 4 range as SCLSecondary. Only the
									// template and the range-selection titles differ.
									MeasurementId = "WDSCL",
									NormalColor = new Color(1, 0.5f, 0, 1),
									Units = "uSiemens",
									Legend = "User 1"
								},
									new MultiLineGraph.LineConfig() {
									MeasurementId = "WDSCL_D2",
									NormalColor = new Color(0.541f, 0.819f, 0.933f, 1),
									Units = "uSiemens",
									Legend = "User 2"
								}
							},
							YAxisRange = new Range(2, 4),
							Label = "SCL",
							XAxisLabelInterval = 15,
							XAxisLabelPrecision = 2,
							YAxisLabelPrecision = 2,
							YAxisRangeSelection = new MultiLineGraph.YAxisRangeSelectionConfig(MultiLineGraph.YAxisRangeSelectionConfig.Default) {
								StartingLevelTitle = "Starting SCL",
								TargetLevelTitle = "Target SCL"
							}
						}
					},{ Type.AverageHeartRatePrimary, new MultiLineGraph.ConfigSettings(DefaultPrimaryConfig) {
							Lines = new [] {
								new MultiLineGraph.LineConfig() {
									// Mirrors AverageHeartRateSecondary line for line, but on the
									// primary template and with range-selection titles.
									MeasurementId = "WDHRA",
									ErrorMeasurementId = "WDZ41",
									NormalColor = new Color(1, 0.5f, 0, 1),
									ErrorColor = new Color(0.82f, 0.176f, 0.176f, 1),
									Units = "bpm",
									Legend = "User 1"
								},
								new MultiLineGraph.LineConfig() {
									MeasurementId = "WDHRA_D2",
									ErrorMeasurementId = "WDZ41_D2",
									NormalColor = new Color(0.541f, 0.819f, 0.933f, 1),
									ErrorColor = new Color(0.82f, 0.176f, 0.176f, 1),
									Units = "bpm",
									Legend = "User 2"
								}
							},
							YAxisRange = new Range(60, 90),
							Label = "Average Heart Rate",
							XAxisLabelInterval = 15,
							XAxisLabelPrecision = 2,
							YAxisLabelPrecision = 0,
							YAxisRangeSelection = new MultiLineGraph.YAxisRangeSelectionConfig(MultiLineGraph.YAxisRangeSelectionConfig.Default) {
								StartingLevelTitle = "Starting Average Heart Rate",
								TargetLevelTitle = "Target Average Heart Rate"
							}
						}
					},{ Type.HeartRateRangePrimary, new MultiLineGraph.ConfigSettings(DefaultPrimaryConfig) {
							Lines = new [] {
								new MultiLineGraph.LineConfig() {
									// Reads different ids from HeartRateRangeAutoSecondary. It
									// uses a 0 to 30 bpm range with whole-number labels.
									MeasurementId = "WDHRR",
									ErrorMeasurementId = "WDZ41",
									NormalColor = new Color(1, 0.5f, 0, 1),
									ErrorColor = new Color(0.82f, 0.176f, 0.176f, 1),
									Units = "bpm",
									Legend = "User 1"
								},
								new MultiLineGraph.LineConfig() {
									MeasurementId = "WDHRR_D2",
									ErrorMeasurementId = "WDZ41_D2",
									NormalColor = new Color(0.541f, 0.819f, 0.933f, 1),
									ErrorColor = new Color(0.82f, 0.176f, 0.176f, 1),
									Units = "bpm",
									Legend = "User 2"
								}
							},
							YAxisRange = new Range(0, 30),
							Label = "Heart Rate Range",
							XAxisLabelInterval = 15,
							XAxisLabelPrecision = 2,
							YAxisLabelPrecision = 0,
							YAxisRangeSelection = new MultiLineGraph.YAxisRangeSelectionConfig(MultiLineGraph.YAxisRangeSelectionConfig.Default) {
								StartingLevelTitle = "Starting HR Range",
								TargetLevelTitle = "Target HR Range"
							}
						}
					},{ Type.RawSmoothnessPrimary, new MultiLineGraph.ConfigSettings(DefaultPrimaryConfig) {
							Lines = new [] {
								new MultiLineGraph.LineConfig() {
									// Mirrors RawSmoothnessSecondary line for line, on the primary
									// template.
									MeasurementId = "WDHRVLFPABS",
									ErrorMeasurementId = "WDZ41",
									NormalColor = new Color(1, 0.5f, 0, 1),
									ErrorColor = new Color(0.82f, 0.176f, 0.176f, 1),
									Units = "LF / Other",
									Legend = "User 1"
								},
								new MultiLineGraph.LineConfig() {
									MeasurementId = "WDHRVLFPABS_D2",
									ErrorMeasurementId = "WDZ41_D2",
									NormalColor = new Color(0.541f, 0.819f, 0.933f, 1),
									ErrorColor = new Color(0.82f, 0.176f, 0.176f, 1),
									Units = "LF / Other",
									Legend = "User 2"
								}
							},
							YAxisRange = new Range(0f, 1.0f),
							Label = "Raw Smoothness",
							XAxisLabelInterval = 15,
							XAxisLabelPrecision = 2,
							YAxisLabelPrecision = 2,
							YAxisRangeSelection = new MultiLineGraph.YAxisRangeSelectionConfig(MultiLineGraph.YAxisRangeSelectionConfig.Default) {
								StartingLevelTitle = "Starting Raw Smoothness",
								TargetLevelTitle = "Target Raw Smoothness"
							}
						}
					},{ Type.SCLStabilityPrimary, new MultiLineGraph.ConfigSettings(DefaultPrimaryConfig) {
							Lines = new [] {
								new MultiLineGraph.LineConfig() {
									// The Y range starts at 0 rather than the -0.1 used by
									// SCLStabilitySecondary, with the same 1.15 top.
									MeasurementId = "WDSCLST",
									NormalColor = new Color(1, 0.5f, 0, 1),
									Legend = "User 1"
								},
								new MultiLineGraph.LineConfig() {
									MeasurementId = "WDSCLST_D2",
									NormalColor = new Color(0.541f, 0.819f, 0.933f, 1),
									Legend = "User 2"
								}
							},
							YAxisRange = new Range(0, 1.15f),
							Label = "SCL Stability",
							XAxisLabelInterval = 15,
							XAxisLabelPrecision = 2,
							YAxisLabelPrecision = 2,
							YAxisRangeSelection = new MultiLineGraph.YAxisRangeSelectionConfig(MultiLineGraph.YAxisRangeSelectionConfig.Default) {
								StartingLevelTitle = "Starting SCL Stability",
								TargetLevelTitle = "Target SCL Stability"
							}
						}
					},{ Type.ValenceSecondary, new MultiLineGraph.ConfigSettings(DefaultSecondaryConfig) {
							Lines = new [] {
								new MultiLineGraph.LineConfig() {
									// Ranged lines with no error measurement, on the same fixed
									// axis as the other automatic entries.
									MeasurementId = "WDZ18",
									NormalColor = new Color(1, 0.5f, 0, 1),
									Legend = "User 1",
									YAxis = MultiLineGraph.Axis.Ranged
								},
								new MultiLineGraph.LineConfig() {
									MeasurementId = "WDZ18_D2",
									NormalColor = new Color(0.541f, 0.819f, 0.933f, 1),
									Legend = "User 2",
									YAxis = MultiLineGraph.Axis.Ranged
								}
							},
							YAxisRange = new Range(-0.1f, 1.15f),
							Label = "Valence (Target Happiness)",
							XAxisLabelInterval = 15,
							XAxisLabelPrecision = 2,
							YAxisLabelPrecision = 2,
							HasToggleAutoRangeButton = false,
							AutoAdjustsYAxisRange = false
						}
					},{ Type.SCLAutoSecondary, new MultiLineGraph.ConfigSettings(DefaultSecondaryConfig) {
							Lines = new [] {
								new MultiLineGraph.LineConfig() {
									// Ranged on both lines, with no error measurement.
									MeasurementId = "WDZ29",
									NormalColor = new Color(1, 0.5f, 0, 1),
									Legend = "User 1",
									YAxis = MultiLineGraph.Axis.Ranged
								},
								new MultiLineGraph.LineConfig() {
									MeasurementId = "WDZ29_D2",
									NormalColor = new Color(0.541f, 0.819f, 0.933f, 1),
									Legend = "User 2",
									YAxis = MultiLineGraph.Axis.Ranged
								}
							},
							YAxisRange = new Range(-0.1f, 1.15f),
							Label = "SCL - Automatic (Lower the SCL Line)",
							XAxisLabelInterval = 15,
							XAxisLabelPrecision = 2,
							YAxisLabelPrecision = 2,
							HasToggleAutoRangeButton = false,
							AutoAdjustsYAxisRange = false
						}
					},{ Type.ArousalRelaxationSecondary, new MultiLineGraph.ConfigSettings(DefaultSecondaryConfig) {
							Lines = new [] {
								new MultiLineGraph.LineConfig() {
									// ReverseRanged on both lines. The activation entry below uses
									// Ranged on a different id.
									MeasurementId = "WDZ19",
									NormalColor = new Color(1, 0.5f, 0, 1),
									Legend = "User 1",
									YAxis = MultiLineGraph.Axis.ReverseRanged
								},
								new MultiLineGraph.LineConfig() {
									MeasurementId = "WDZ19_D2",
									NormalColor = new Color(0.541f, 0.819f, 0.933f, 1),
									Legend = "User 2",
									YAxis = MultiLineGraph.Axis.ReverseRanged
								}
							},
							YAxisRange = new Range(-0.1f, 1.15f),
							Label = "Arousal (Target Relaxation)",
							XAxisLabelInterval = 15,
							XAxisLabelPrecision = 2,
							YAxisLabelPrecision = 2,
							HasToggleAutoRangeButton = false,
							AutoAdjustsYAxisRange = false
						}
					},{ Type.ArousalActivationSecondary, new MultiLineGraph.ConfigSettings(DefaultSecondaryConfig) {
							Lines = new [] {
								new MultiLineGraph.LineConfig() {
									MeasurementId = "WDAROUSALEXCITEMENT",
									NormalColor = new Color(1, 0.5f, 0, 1),
									Legend = "User 1",
									YAxis = MultiLineGraph.Axis.Ranged
								},
								new MultiLineGraph.LineConfig() {
									MeasurementId = "WDAROUSALEXCITEMENT_D2",
									NormalColor = new Color(0.541f, 0.819f, 0.933f, 1),
									Legend = "User 2",
									YAxis = MultiLineGraph.Axis.Ranged
								}
							},
							YAxisRange = new Range(-0.1f, 1.15f),
							Label = "Arousal (Target Activation)",
							XAxisLabelInterval = 15,
							XAxisLabelPrecision = 2,
							YAxisLabelPrecision = 2,
							HasToggleAutoRangeButton = false,
							AutoAdjustsYAxisRange = false
						}
					},{ Type.TemperaturePrimary, new MultiLineGraph.ConfigSettings(DefaultPrimaryConfig) {
							Lines = new [] {
								new MultiLineGraph.LineConfig() {
									// Single-line entry: only a User 1 line is drawn, and no _D2
									// line exists. The range is 65 to 90 with two-decimal labels.
									MeasurementId = "GP8TEMP",
									NormalColor = new Color(1, 0.5f, 0, 1),
									Legend = "User 1"
								}
							},
							YAxisRange = new Range(65, 90),
							Label = "Temperature",
							XAxisLabelInterval = 15,
							XAxisLabelPrecision = 2,
							YAxisLabelPrecision = 2,
							YAxisRangeSelection = new MultiLineGraph.YAxisRangeSelectionConfig(MultiLineGraph.YAxisRangeSelectionConfig.Default) {
								StartingLevelTitle = "Starting Temp",
								TargetLevelTitle = "Target Temp"
							}
						}
					},{ Type.TemperatureAutoSecondary, new MultiLineGraph.ConfigSettings(DefaultSecondaryConfig) {
							Lines = new [] {
								new MultiLineGraph.LineConfig() {
									// Single line on a fixed -0.1 to 1.15 axis. Unlike the
									// two-user automatic entries, it sets no YAxis mode on its
									// line.
									MeasurementId = "GP8TEMPR",
									NormalColor = new Color(1, 0.5f, 0, 1),
									Legend = "User 1"
								}
							},
							YAxisRange = new Range(-0.1f, 1.15f),
							Label = "Temperature - Automatic",
							XAxisLabelInterval = 15,
							XAxisLabelPrecision = 2,
							YAxisLabelPrecision = 2,
							HasToggleAutoRangeButton = false,
							AutoAdjustsYAxisRange = false
						}
					},{ Type.EMGPrimary, new MultiLineGraph.ConfigSettings(DefaultPrimaryConfig) {
							Lines = new [] {
								new MultiLineGraph.LineConfig() {
									// Single line. This entry and EMGAutoSecondary are the only
									// ones that set XAxisLength, both to 120.
									MeasurementId = "GP8EMGS",
									NormalColor = new Color(1, 0.5f, 0, 1),
									Legend = "User 1"
								}
							},
							YAxisRange = new Range(150, 250),
							XAxisLength = 120,
							Label = "EMG",
							XAxisLabelInterval = 15,
							XAxisLabelPrecision = 2,
							YAxisLabelPrecision = 2,
							YAxisRangeSelection = new MultiLineGraph.YAxisRangeSelectionConfig(MultiLineGraph.YAxisRangeSelectionConfig.Default) {
								StartingLevelTitle = "Starting EMG",
								TargetLevelTitle = "Target EMG"
							}
						}
					},{ Type.EMGAutoSecondary, new MultiLineGraph.ConfigSettings(DefaultSecondaryConfig) {
							Lines = new [] {
								new MultiLineGraph.LineConfig() {
									// Matches EMGPrimary's XAxisLength of 120 and, like the
									// temperature automatic entry, sets no YAxis mode on its line.
									MeasurementId = "GP8EMGSR",
									NormalColor = new Color(1, 0.5f, 0, 1),
									Legend = "User 1"
								}
							},
							YAxisRange = new Range(-0.1f, 1.15f),
							XAxisLength = 120,
							Label = "EMG - Automatic",
							XAxisLabelInterval = 15,
							XAxisLabelPrecision = 2,
							YAxisLabelPrecision = 2,
							HasToggleAutoRangeButton = false,
							AutoAdjustsYAxisRange = false
						}
					},{ Type.BreathPacerSecondary, new MultiLineGraph.ConfigSettings(DefaultSecondaryConfig) {
							Lines = new [] {
								new MultiLineGraph.LineConfig() {
									// These two lines are not per user. Both read ids without the
									// _D2 suffix, and their legends name them Pacer and Real
									// Pacer, so the colour pair marks the two pacer lines here
									// instead of two users.
									MeasurementId = "BREATHPACER",
									NormalColor = new Color(1, 0.5f, 0, 1),
									Legend = "Pacer"
								},
								new MultiLineGraph.LineConfig() {
									MeasurementId = "REALBREATHPACER",
									NormalColor = new Color(0.541f, 0.819f, 0.933f, 1),
									Legend = "Real Pacer"
								}
							},
							YAxisRange = new Range(-0.1f, 1.15f),
							Label = "Breath Pacer",
							XAxisLabelInterval = 15,
							XAxisLabelPrecision = 2,
							YAxisLabelPrecision = 2,
							HasToggleAutoRangeButton = false,
							AutoAdjustsYAxisRange = false
						}
					},{ Type.Relaxation, new MultiLineGraph.ConfigSettings(DefaultSecondaryConfig) {
							Lines = new [] {
								new MultiLineGraph.LineConfig() {
									// Has no Secondary suffix but copies the secondary template
									// and fixes its axis like the automatic entries. It uses the
									// shared heart-rate error pairing and sets no YAxis mode.
									MeasurementId = "RELAXATION",
									ErrorMeasurementId = "WDZ41",
									NormalColor = new Color(1, 0.5f, 0, 1),
									ErrorColor = new Color(0.82f, 0.176f, 0.176f, 1),
									Legend = "User 1"
								},
								new MultiLineGraph.LineConfig() {
									MeasurementId = "RELAXATION_D2",
									ErrorMeasurementId = "WDZ41_D2",
									NormalColor = new Color(0.541f, 0.819f, 0.933f, 1),
									ErrorColor = new Color(0.82f, 0.176f, 0.176f, 1),
									Legend = "User 2"
								}
							},
							YAxisRange = new Range(-0.1f, 1.15f),
							Label = "Stress Relief",
							XAxisLabelInterval = 15,
							XAxisLabelPrecision = 2,
							YAxisLabelPrecision = 2,
							HasToggleAutoRangeButton = false,
							AutoAdjustsYAxisRange = false
						}
					},{ Type.SimpleHRV, new MultiLineGraph.ConfigSettings(DefaultSecondaryConfig) {
							Lines = new [] {
								new MultiLineGraph.LineConfig() {
									// Same structure, error pairing and fixed axis as the
									// Relaxation entry; only the ids and the label differ.
									MeasurementId = "WDSIMPLEHRV",
									ErrorMeasurementId = "WDZ41",
									NormalColor = new Color(1, 0.5f, 0, 1),
									ErrorColor = new Color(0.82f, 0.176f, 0.176f, 1),
									Legend = "User 1"
								},
								new MultiLineGraph.LineConfig() {
									MeasurementId = "WDSIMPLEHRV_D2",
									ErrorMeasurementId = "WDZ41_D2",
									NormalColor = new Color(0.541f, 0.819f, 0.933f, 1),
									ErrorColor = new Color(0.82f, 0.176f, 0.176f, 1),
									Legend = "User 2"
								}
							},
							YAxisRange = new Range(-0.1f, 1.15f),
							Label = "Alternate Smoothness Algorithm",
							XAxisLabelInterval = 15,
							XAxisLabelPrecision = 2,
							YAxisLabelPrecision = 2,
							HasToggleAutoRangeButton = false,
							AutoAdjustsYAxisRange = false
						}
					}
		};
	}

	/// <summary>
	/// Returns the settings for type, or null when the table has no entry for it, instead of
	/// throwing as the SortedList indexer would. Since every current enum member has an entry, null
	/// comes back only for a value outside the declared members, such as (Type)30 or (Type)(-1).
	/// </summary>
	public static MultiLineGraph.ConfigSettings? Get(Type type) {
		MultiLineGraph.ConfigSettings config;
		// TryGetValue leaves config at its default when the key is missing. The conditional
		// discards that value and returns null, so callers must compare the result against null
		// before using it.
		return configList.TryGetValue(type, out config) ? config : (MultiLineGraph.ConfigSettings?)null;
	}
}
