/*
 * Draws a line graph whose segments turn red while the connected device's WDBVPERROR channel
 * reports a value above zero; otherwise each segment keeps its given colour.
 */
using TeldeTix.Data;
using UnityEngine;

public class BVPTraceGraph : AdvancedLineGraph
{
    protected override Color CheckGraphLineSegmentColor(LineGraphTraining.CustomGraphLine graphLine, Vector2 point, Color segColor)
    {
        if (SVClient.instance == null || !SVClient.instance.IsConnected())
            return segColor;

        IDataChannel ibiValidChannel = SVClient.instance.GenericDevice.GetDataChannel("WDBVPERROR");

        if (ibiValidChannel == null || ibiValidChannel.Data == null)
            return segColor;

        // Any positive value counts as an error; zero or negative values keep segColor.
        if (ibiValidChannel.Data.Value > 0)
            return new Color(0.82f, 0.176f, 0.176f, 1f); // red (IBI Not valid)
        else
            return segColor;
    }
}
