/*
 * Holds a fixed table of settings for secondary MultiLineGraph views, one entry per Type, and
 * hands them out through Get. Every entry starts as a copy of DefaultSecondaryConfig and then sets
 * its own lines, Y-axis range, label and axis label intervals and precision. Some entries also
 * switch the auto-range toggle and Y-axis auto-adjust off. Each entry draws two lines: one with a
 * measurement id and one whose id is the same string prefixed with BFBLIB_, in fixed orange and
 * light blue colours. The table is built once, when the class is first used, and nothing in this
 * class changes it afterwards.
 */
using System;
using System.Collections.Generic;
using static TeldeTix.Math;
using Range = TeldeTix.Math.Range;
using UnityEngine;

/// <summary>
/// Being static, the table below is built once and shared by every caller of Get.
/// </summary>
public static class BFBLibTestGraphConfig
{
    /// <summary>
    /// These are the keys of configList. Each of the 11 members has exactly one entry there, so Get
    /// returns null only for values cast from integers outside these members.
    /// </summary>
    public enum Type
    {
        AverageHeartRateSecondary,
        RawSmoothnessSecondary,
        SmoothnessSecondary,
        AverageHeartRateAutoSecondary,
        HeartRateRangeAutoSecondary,
        SmoothnessAutoSecondary,
        BreathPacerSecondary,
        HeartRateRangeSecondary,
        HeartRatePercentSecondary,
        HeartRateSmoothSecondary,
        ValenceSecondary
    }

    private static readonly MultiLineGraph.ConfigSettings DefaultPrimaryConfig = new MultiLineGraph.ConfigSettings(MultiLineGraph.ConfigSettings.Default)
    {
        AutoAddsPauseMarkers = true,
        AutoAdjustsYAxisRange = false,
        HasToggleAutoRangeButton = true,
        HasYAxisControls = true,
        BaseLine = new MultiLineGraph.BaseLineConfig(MultiLineGraph.BaseLineConfig.Default),
    };
    /// <summary>
    /// Every table entry is built from this through the copy constructor, and its object
    /// initializer then overrides fields. The AverageHeartRate, RawSmoothness, HeartRateRange and
    /// HeartRateSmooth entries do not set HasToggleAutoRangeButton or AutoAdjustsYAxisRange, so
    /// they keep true for both from here. All other entries set both to false.
    /// </summary>
    private static readonly MultiLineGraph.ConfigSettings DefaultSecondaryConfig = new MultiLineGraph.ConfigSettings(MultiLineGraph.ConfigSettings.Default)
    {
        HasToggleAutoRangeButton = true,
        AutoAdjustsYAxisRange = true,
        HasYAxisControls = true
    };

    /// <summary>
    /// Static field initializers run in text order, so this field must stay below
    /// DefaultSecondaryConfig; moved above it, every entry would be copied from that field before
    /// it holds these settings. The collection initializer calls Add for each pair, so a repeated
    /// Type key throws while the class initializes, and later uses of the class then fail with
    /// TypeInitializationException. SortedList keeps its entries ordered by key, so the order they
    /// are written in here has no effect on lookup.
    /// </summary>
    private static readonly SortedList<Type, MultiLineGraph.ConfigSettings> configList = new SortedList<Type, MultiLineGraph.ConfigSettings>()
    {
        {
            Type.AverageHeartRateSecondary, new MultiLineGraph.ConfigSettings(DefaultSecondaryConfig)
            {
                Lines = new []
                {
                    new MultiLineGraph.LineConfig()
                    {
                        // User 1 line of the pair: orange normal colour, red error colour, and
                        // WDZ41 as its ErrorMeasurementId. The User 2 line repeats both ids with
                        // the BFBLIB_ prefix and uses light blue. This entry keeps auto-adjust
                        // from the default, so 60 to 90 is its starting range, and it uses Y label
                        // precision 0 where the fraction-range entries use 2.
                        MeasurementId = "WDHRA",
                        ErrorMeasurementId = "WDZ41",
                        NormalColor = new Color(1f, 0.5f, 0f, 1f),
                        ErrorColor = new Color(0.82f, 0.176f, 0.176f, 1f),
                        Units = "bpm",
                        Legend = "User 1",
                    },
                    new MultiLineGraph.LineConfig()
                    {
                        MeasurementId = "BFBLIB_WDHRA",
                        ErrorMeasurementId = "BFBLIB_WDZ41",
                        NormalColor = new Color(0.541f, 0.819f, 0.933f, 1f),
                        ErrorColor = new Color(0.82f, 0.176f, 0.176f, 1f),
                        Units = "bpm",
                        Legend = "User 2",
                    },
                },
                YAxisRange = new Range(60f, 90f),
                Label = "Average Heart Rate",
                XAxisLabelInterval = 15f,
                XAxisLabelPrecision = 2,
                YAxisLabelPrecision = 0
            }
        },
        {
            Type.SmoothnessSecondary, new MultiLineGraph.ConfigSettings(DefaultSecondaryConfig)
            {
                Lines = new []
                {
                    new MultiLineGraph.LineConfig()
                    {
                        // No Units are set on either line here, so both keep whatever LineConfig
                        // has by default. The range runs from 0.1 below zero to 0.15 above one.
                        // Unlike the default, the overrides at the end turn off both the toggle
                        // button and Y-axis auto-adjust.
                        MeasurementId = "WDHRVLFP",
                        ErrorMeasurementId = "WDZ41",
                        NormalColor = new Color(1f, 0.5f, 0f, 1f),
                        ErrorColor = new Color(0.82f, 0.176f, 0.176f, 1f),
                        Legend = "User 1",
                    },
                    new MultiLineGraph.LineConfig()
                    {
                        MeasurementId = "BFBLIB_WDHRVLFP",
                        ErrorMeasurementId = "BFBLIB_WDZ41",
                        NormalColor = new Color(0.541f, 0.819f, 0.933f, 1f),
                        ErrorColor = new Color(0.82f, 0.176f, 0.176f, 1f),
                        Legend = "User 2",
                    },
                },
                YAxisRange = new Range(-0.1f, 1.15f),
                Label = "Smoothness",
                XAxisLabelInterval = 15f,
                XAxisLabelPrecision = 2,
                YAxisLabelPrecision = 2,
                HasToggleAutoRangeButton = false,
                AutoAdjustsYAxisRange = false
            }
        },
        {
            Type.RawSmoothnessSecondary, new MultiLineGraph.ConfigSettings(DefaultSecondaryConfig)
            {
                Lines = new []
                {
                    new MultiLineGraph.LineConfig()
                    {
                        // This is the only entry with the units LF / Other. Its range is exactly 0
                        // to 1, and unlike Smoothness it does not override the auto-range
                        // settings, so it keeps both as true from DefaultSecondaryConfig.
                        MeasurementId = "WDHRVLFPABS",
                        ErrorMeasurementId = "WDZ41",
                        NormalColor = new Color(1f, 0.5f, 0f, 1f),
                        ErrorColor = new Color(0.82f, 0.176f, 0.176f, 1f),
                        Units = "LF / Other",
                        Legend = "User 1",
                    },
                    new MultiLineGraph.LineConfig()
                    {
                        MeasurementId = "BFBLIB_WDHRVLFPABS",
                        ErrorMeasurementId = "BFBLIB_WDZ41",
                        NormalColor = new Color(0.541f, 0.819f, 0.933f, 1f),
                        ErrorColor = new Color(0.82f, 0.176f, 0.176f, 1f),
                        Units = "LF / Other",
                        Legend = "User 2",
                    },
                },
                YAxisRange = new Range(0f, 1f),
                Label = "Raw Smoothness",
                XAxisLabelInterval = 15f,
                XAxisLabelPrecision = 2,
                YAxisLabelPrecision = 2,
            }
        },
        {
            Type.AverageHeartRateAutoSecondary, new MultiLineGraph.ConfigSettings(DefaultSecondaryConfig)
            {
                Lines = new []
                {
                    new MultiLineGraph.LineConfig()
                    {
                        // This is the only entry whose lines use Axis.ReverseRanged; others use
                        // Axis.Ranged or leave YAxis unset. The range matches the other fixed
                        // entries, and both auto-range settings are turned off.
                        MeasurementId = "WDHRAR",
                        ErrorMeasurementId = "WDZ41",
                        NormalColor = new Color(1f, 0.5f, 0f, 1f),
                        ErrorColor = new Color(0.82f, 0.176f, 0.176f, 1f),
                        Legend = "User 1",
                        YAxis = MultiLineGraph.Axis.ReverseRanged,
                    },
                    new MultiLineGraph.LineConfig()
                    {
                        MeasurementId = "BFBLIB_WDHRAR",
                        ErrorMeasurementId = "BFBLIB_WDZ41",
                        NormalColor = new Color(0.541f, 0.819f, 0.933f, 1f),
                        ErrorColor = new Color(0.82f, 0.176f, 0.176f, 1f),
                        Legend = "User 2",
                        YAxis = MultiLineGraph.Axis.ReverseRanged,
                    },
                },
                YAxisRange = new Range(-0.1f, 1.15f),
                Label = "Average Heart Rate - Automatic (Lower the Heart Rate Line)",
                XAxisLabelInterval = 15f,
                XAxisLabelPrecision = 2,
                YAxisLabelPrecision = 2,
                HasToggleAutoRangeButton = false,
                AutoAdjustsYAxisRange = false
            }
        },
        {
            Type.HeartRateRangeAutoSecondary, new MultiLineGraph.ConfigSettings(DefaultSecondaryConfig)
            {
                Lines = new []
                {
                    new MultiLineGraph.LineConfig()
                    {
                        // Both lines use Axis.Ranged. Apart from the ids and the label, the
                        // settings are the same as in SmoothnessAutoSecondary.
                        MeasurementId = "WDZ32",
                        ErrorMeasurementId = "WDZ41",
                        NormalColor = new Color(1f, 0.5f, 0f, 1f),
                        ErrorColor = new Color(0.82f, 0.176f, 0.176f, 1f),
                        Legend = "User 1",
                        YAxis = MultiLineGraph.Axis.Ranged,
                    },
                    new MultiLineGraph.LineConfig()
                    {
                        MeasurementId = "BFBLIB_WDZ32",
                        ErrorMeasurementId = "BFBLIB_WDZ41",
                        NormalColor = new Color(0.541f, 0.819f, 0.933f, 1f),
                        ErrorColor = new Color(0.82f, 0.176f, 0.176f, 1f),
                        Legend = "User 2",
                        YAxis = MultiLineGraph.Axis.Ranged,
                    },
                },
                YAxisRange = new Range(-0.1f, 1.15f),
                Label = "Heart Rate Range - Automatic (Target is a Higher Range)",
                XAxisLabelInterval = 15f,
                XAxisLabelPrecision = 2,
                YAxisLabelPrecision = 2,
                HasToggleAutoRangeButton = false,
                AutoAdjustsYAxisRange = false
            }
        },
        {
            Type.SmoothnessAutoSecondary, new MultiLineGraph.ConfigSettings(DefaultSecondaryConfig)
            {
                Lines = new []
                {
                    new MultiLineGraph.LineConfig()
                    {
                        // Both lines use Axis.Ranged over the shared -0.1 to 1.15 range, with
                        // auto-adjust and the toggle button turned off.
                        MeasurementId = "WDHRVLFPRANGED",
                        ErrorMeasurementId = "WDZ41",
                        NormalColor = new Color(1f, 0.5f, 0f, 1f),
                        ErrorColor = new Color(0.82f, 0.176f, 0.176f, 1f),
                        Legend = "User 1",
                        YAxis = MultiLineGraph.Axis.Ranged,
                    },
                    new MultiLineGraph.LineConfig()
                    {
                        MeasurementId = "BFBLIB_WDHRVLFPRANGED",
                        ErrorMeasurementId = "BFBLIB_WDZ41",
                        NormalColor = new Color(0.541f, 0.819f, 0.933f, 1f),
                        ErrorColor = new Color(0.82f, 0.176f, 0.176f, 1f),
                        Legend = "User 2",
                        YAxis = MultiLineGraph.Axis.Ranged,
                    },
                },
                YAxisRange = new Range(-0.1f, 1.15f),
                Label = "Smoothness - Automatic (Target is a Higher Smoothness)",
                XAxisLabelInterval = 15f,
                XAxisLabelPrecision = 2,
                YAxisLabelPrecision = 2,
                HasToggleAutoRangeButton = false,
                AutoAdjustsYAxisRange = false
            }
        },
        {
            Type.BreathPacerSecondary, new MultiLineGraph.ConfigSettings(DefaultSecondaryConfig)
            {
                Lines = new []
                {
                    new MultiLineGraph.LineConfig()
                    {
                        // Neither line sets ErrorMeasurementId or ErrorColor, so no error channel
                        // is tied to these lines. The legends are Pacer and Real Pacer instead of
                        // User 1 and User 2.
                        MeasurementId = "BREATHPACER",
                        NormalColor = new Color(1f, 0.5f, 0f, 1f),
                        Legend = "Pacer",
                    },
                    new MultiLineGraph.LineConfig()
                    {
                        MeasurementId = "BFBLIB_BREATHPACER",
                        NormalColor = new Color(0.541f, 0.819f, 0.933f, 1f),
                        Legend = "Real Pacer",
                    },
                },
                YAxisRange = new Range(-0.1f, 1.15f),
                Label = "Breath Pacer",
                XAxisLabelInterval = 15f,
                XAxisLabelPrecision = 2,
                YAxisLabelPrecision = 2,
                HasToggleAutoRangeButton = false,
                AutoAdjustsYAxisRange = false
            }
        },
        {
            Type.HeartRateRangeSecondary, new MultiLineGraph.ConfigSettings(DefaultSecondaryConfig)
            {
                Lines = new []
                {
                    new MultiLineGraph.LineConfig()
                    {
                        // The starting range is 0 to 30 bpm with label precision 0. This entry
                        // keeps auto-adjust and the toggle button from the default, as
                        // AverageHeartRateSecondary does.
                        MeasurementId = "WDHRR",
                        ErrorMeasurementId = "WDZ41",
                        NormalColor = new Color(1f, 0.5f, 0f, 1f),
                        ErrorColor = new Color(0.82f, 0.176f, 0.176f, 1f),
                        Units = "bpm",
                        Legend = "User 1",
                    },
                    new MultiLineGraph.LineConfig()
                    {
                        MeasurementId = "BFBLIB_WDHRR",
                        ErrorMeasurementId = "BFBLIB_WDZ41",
                        NormalColor = new Color(0.541f, 0.819f, 0.933f, 1f),
                        ErrorColor = new Color(0.82f, 0.176f, 0.176f, 1f),
                        Units = "bpm",
                        Legend = "User 2",
                    },
                },
                YAxisRange = new Range(0f, 30f),
                Label = "Heart Rate Range",
                XAxisLabelInterval = 15f,
                XAxisLabelPrecision = 2,
                YAxisLabelPrecision = 0
            }
        },
        {
            Type.HeartRatePercentSecondary, new MultiLineGraph.ConfigSettings(DefaultSecondaryConfig)
            {
                Lines = new []
                {
                    new MultiLineGraph.LineConfig()
                    {
                        // No Units are set, and the range is the shared -0.1 to 1.15 one with both
                        // auto-range settings off, as in SmoothnessSecondary.
                        MeasurementId = "WDHRPA",
                        ErrorMeasurementId = "WDZ41",
                        NormalColor = new Color(1f, 0.5f, 0f, 1f),
                        ErrorColor = new Color(0.82f, 0.176f, 0.176f, 1f),
                        Legend = "User 1",
                    },
                    new MultiLineGraph.LineConfig()
                    {
                        MeasurementId = "BFBLIB_WDHRPA",
                        ErrorMeasurementId = "BFBLIB_WDZ41",
                        NormalColor = new Color(0.541f, 0.819f, 0.933f, 1f),
                        ErrorColor = new Color(0.82f, 0.176f, 0.176f, 1f),
                        Legend = "User 2",
                    },
                },
                YAxisRange = new Range(-0.1f, 1.15f),
                Label = "HR %",
                XAxisLabelInterval = 15f,
                XAxisLabelPrecision = 2,
                YAxisLabelPrecision = 2,
                HasToggleAutoRangeButton = false,
                AutoAdjustsYAxisRange = false
            }
        },
        {
            Type.HeartRateSmoothSecondary, new MultiLineGraph.ConfigSettings(DefaultSecondaryConfig)
            {
                Lines = new []
                {
                    new MultiLineGraph.LineConfig()
                    {
                        // The settings are the same as AverageHeartRateSecondary (bpm, 60 to 90,
                        // precision 0, auto-range kept); only the measurement ids and the label
                        // differ.
                        MeasurementId = "WDHRS",
                        ErrorMeasurementId = "WDZ41",
                        NormalColor = new Color(1f, 0.5f, 0f, 1f),
                        ErrorColor = new Color(0.82f, 0.176f, 0.176f, 1f),
                        Units = "bpm",
                        Legend = "User 1",
                    },
                    new MultiLineGraph.LineConfig()
                    {
                        MeasurementId = "BFBLIB_WDHRS",
                        ErrorMeasurementId = "BFBLIB_WDZ41",
                        NormalColor = new Color(0.541f, 0.819f, 0.933f, 1f),
                        ErrorColor = new Color(0.82f, 0.176f, 0.176f, 1f),
                        Units = "bpm",
                        Legend = "User 2",
                    },
                },
                YAxisRange = new Range(60f, 90f),
                Label = "Heart Rate Smooth",
                XAxisLabelInterval = 15f,
                XAxisLabelPrecision = 2,
                YAxisLabelPrecision = 0
            }
        },
        {
            Type.ValenceSecondary, new MultiLineGraph.ConfigSettings(DefaultSecondaryConfig)
            {
                Lines = new []
                {
                    new MultiLineGraph.LineConfig()
                    {
                        // As in BreathPacerSecondary, neither line has an error id or error
                        // colour. Both lines use Axis.Ranged over the shared -0.1 to 1.15 range.
                        MeasurementId = "WDZ18",
                        NormalColor = new Color(1f, 0.5f, 0f, 1f),
                        Legend = "User 1",
                        YAxis = MultiLineGraph.Axis.Ranged,
                    },
                    new MultiLineGraph.LineConfig()
                    {
                        MeasurementId = "BFBLIB_WDZ18",
                        NormalColor = new Color(0.541f, 0.819f, 0.933f, 1f),
                        Legend = "User 2",
                        YAxis = MultiLineGraph.Axis.Ranged,
                    },
                },
                YAxisRange = new Range(-0.1f, 1.15f),
                Label = "Valence (Target Happiness)",
                XAxisLabelInterval = 15f,
                XAxisLabelPrecision = 2,
                YAxisLabelPrecision = 2,
                HasToggleAutoRangeButton = false,
                AutoAdjustsYAxisRange = false
            }
        },
    };

    /// <summary>
    /// Looks the type up in configList and returns its settings, or null when there is no entry.
    /// For example, Get(Type.BreathPacerSecondary) gives the entry labelled Breath Pacer, while
    /// Get((Type)99) gives null, so callers must check the result.
    /// </summary>
    public static MultiLineGraph.ConfigSettings? Get(Type type)
    {
        MultiLineGraph.ConfigSettings config;
        // On a miss, TryGetValue leaves config at its default value, which is why the miss path
        // returns null explicitly instead of returning config.
        if (configList.TryGetValue(type, out config))
            return config;

        return null;
    }
}
