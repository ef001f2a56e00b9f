/*
 * Heart-rate line graph: Create builds a GameObject with a camera that clears nothing and renders
 * no layers, adds this component, and attaches one line reading a smoothed or raw channel,
 * remembering that line's index. While drawing, CheckGraphLineSegmentColor paints that line's
 * segments red whenever a connected client's quality channel is positive. OnAwake fixes the Y
 * range with an auto-range toggle on the clinical version, otherwise auto-ranges.
 */
using UnityEngine;
using TeldeTix.Biofeedback.Extensions;

public class HeartRateGraph : AdvancedLineGraph
{
    public enum Measurement
    {
        Smooth,
        NonSmooth
    }

    /// <summary>
    /// Holds -1 until Create stores the added line's index.
    /// </summary>
    private int heartRateGraphLineIndex = -1;

    private static readonly Color heartRateErrorColor = new Color(0.82f, 0.176f, 0.176f, 1f);

    protected override Color CheckGraphLineSegmentColor(LineGraphTraining.CustomGraphLine graphLine,
        Vector2 point, Color segColor)
    {
        var color = segColor;
        // Only the heart-rate line is checked; every other line keeps segColor.
        if (graphLine.Index == heartRateGraphLineIndex)
        {
            var connected = SVClient.instance != null && SVClient.instance.IsConnected();
            if (connected)
            {
                var quality = SVClient.instance.GenericDevice.GetDataChannel("WDZ41");
                if (quality != null && quality.Data != null)
                {
                    // Any positive quality value gives the error color; zero, a missing channel or
                    // data, or no connection leaves segColor.
                    if (quality.Data.Value > 0)
                    {
                        color = heartRateErrorColor;
                    }
                }
            }
        }
        return color;
    }

    protected override void OnAwake()
    {
        base.OnAwake();
        if (SVClient.instance != null && SVClient.instance.IsClinicalVersion)
        {
            YAxisRangeMode = LineGraphTraining.AxisRangeMode.Fixed;
            HasToggleAutoRangeButton = true;
        }
        else
        {
            YAxisRangeMode = LineGraphTraining.AxisRangeMode.Auto;
        }
    }

    public static HeartRateGraph Create(string name, Measurement measurement)
    {
        return Create(null, name, measurement);
    }

    public static HeartRateGraph Create(GameObject parent, string name, Measurement measurement)
    {
        var graphObject = new GameObject(name);
        if (parent != null)
        {
            graphObject.transform.parent = parent.transform;
        }

        var camera = graphObject.AddComponent<Camera>();
        if (camera != null)
        {
            camera.clearFlags = CameraClearFlags.Nothing;
            camera.cullingMask = 0;
        }

        var heartratePlottingGraph = graphObject.AddComponent<HeartRateGraph>();

        // Stays empty unless a connected client has a GP8 device; passed to CreateLine with the
        // line.
        var message = string.Empty;
        
        if (SVClient.instance && SVClient.instance.IsConnected() && SVClient.instance.DeviceExists("GP8"))
        {
            message = "Heart Rate Data Not Available With This Feedback";
        }

        var lineChannel = measurement == Measurement.Smooth ? "WDHRS" : "WDHR";
        // With no client instance, a null device is passed.
        var line = (LineGraphTraining.CustomGraphLine)LineGraphTraining.CreateLine(SVClient.instance ? SVClient.instance.GenericDevice : null, lineChannel, message);

        line.LineWidth = 3;
        line.DisabledLineTintColor = heartratePlottingGraph.DisabledGUITintColor;
        var legendColor = line.LineColor;
        // The legend swatch uses the line color at half opacity.
        legendColor.a = 0.5f;
        line.LegendColor = legendColor;
        heartratePlottingGraph.AddLine(line);
        // Lets CheckGraphLineSegmentColor recognise this line's segments.
        heartratePlottingGraph.heartRateGraphLineIndex = line.Index;

        return heartratePlottingGraph;
    }
}
