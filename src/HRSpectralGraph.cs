using UnityEngine;

public class HRSpectralGraph : SpectralGraph 
{
    public HRSpectralGraph()
    {
		// The Y range is fixed in advance at 0 to 256, the same span given to AxisMin/AxisMax and
		// MeasurementMin/MeasurementMax below.
		PreRangedY = true;
		
		LabelText = "Frequency Spectrum";
		
		DrawBorder = true;
		XAxisLabelInterval = 0.1f;
		AxisLabelPrecision = new Vector2(1.0f,1.0f);
		MeasurementID = "WDHRSPECTRAL";
		
		ShowAxisLabelsX = true;
		ShowAxisLabelsY = true;
		ShowBarBorders = false;
		BarSpacing = 3.0f;
		TimeX = false;
		XAxisUnits = "Hz";
		NoDataMessage = "Frequency Spectrum Not Available With This Sensor";
		showLeftmostXAxisLabel = false;
		
        Vector2 axis_min = AxisMin; // these are the graph full ranges, not the base class data ranges
        axis_min.y = 0.0f;
        // Vector2 is a value type, so the copy is edited and then assigned back.
        AxisMin = axis_min;

        Vector2 axis_max = AxisMax;
        axis_max.y = 256.0f;
        AxisMax = axis_max;
				
		MeasurementMin = 0.0f; // min Y value created/displayed
		MeasurementMax = 256.0f; // max Y value created/displayed
	}
}
