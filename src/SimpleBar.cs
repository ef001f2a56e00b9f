using UnityEngine;
using TeldeTix.Mobile;
using TeldeTix.Localization;

/// <summary>
/// Very simple PassQUI-Layer-compatible bar that is useful for displaying numerical values relationed to a certain range (low,high and its value) with a corresponding bar that represents the relation
/// between the values
/// </summary>
public class SimpleBar {
    protected float low = 0;
    protected float high = 0;
    protected float value = 0;
    protected string units = string.Empty;
    protected Color barColor = Color.clear;
    protected Rect rect = new Rect(0, 0, 0, 0);
    protected Rect barRect = new Rect(0, 0, 0, 0);
    protected bool showBorder = true;
    protected Color borderColor = Color.clear;
    protected String labelText = (String)string.Empty;
    protected GUIStyle labelTextStyle = new GUIStyle();
    protected int valuePrecision = 2;

    public SimpleBar()
    {
        labelTextStyle.font = Calc.DefaultFontProvider.GetFont(TeldeTix.Screen.AdjustFontSize(16));
        labelTextStyle.normal.textColor = new Color(1f, 1f, 1f, 1f);
        labelTextStyle.clipping = TextClipping.Overflow;
        labelTextStyle.alignment = TextAnchor.MiddleCenter;
    }

    /// <summary>
    /// Specifies the relation value - (value - low) / (high - low) -  between low,high and its value
    /// </summary>
    public float Value
    {
        get
        {
            return value;
        }
        set
        {
            // Value is clamped into [low, high]. If low > high, Mathf.Clamp returns values that
            // are not ordered and the fill fraction can fall outside 0 to 1.
            this.value = Mathf.Clamp(value,low,high);
            string format = Calc.GetPrecisionString(valuePrecision);
            format = "{0" + format + "}";
            // With "%" units the label shows the fraction of the range rather than the raw value.
            // For example, low 0, high 50, value 20 shows 40%. When low equals high the divisor is
            // zero.
            if (units == "%")
            {
                float percent = (this.value - low) / (high - low);
                labelText = (String)string.Format(format + "%", percent * 100);
            }
            else
            {
                labelText = (String)string.Format(format + " " + units, this.value);
            }

            // Every value change re-lays out against the last rect so the bar height follows the
            // value.
            Layout(rect);
        }
    }

    /// <summary>
    /// units that specfics the units of the Value property
    /// </summary>
    public string Units
    {
        get
        {
            return units;
        }
        set
        {
            units = value;
            // Reassigning Value re-clamps it and rebuilds the label with the new settings. Low,
            // High and ValuePrecision setters do the same.
            Value = this.value;
        }
    }

    public int ValuePrecision
    {
        get
        {
            return valuePrecision;
        }
        set
        {
            valuePrecision = value;
            Value = this.value;
        }
    }

    public float Low
    {
        get
        {
            return low;
        }
        set
        {
            low = value;
           
            Value = this.value;
        }
    }

    public float High
    {
        get
        {
            return high;
        }
        set
        {
            high = value;
            
            Value = this.value;
        }       
    }

    public Color TextColor
    {
        get
        {
            return labelTextStyle.normal.textColor;
        }
        set
        {
            this.labelTextStyle.normal.textColor = value;
        }      
    }

    public Color BorderColor
    {
        get
        {
            return borderColor;
        }
        set
        {
            borderColor = value;
        }
    }

    public Color BarColor
    {
        get
        {
            return barColor;
        }
        set
        {
            barColor = value;
        }
    }

    public bool ShowBorder
    {
        get
        {
            return showBorder;
        }
        set
        {
            showBorder = value;
        }
    }

    public void PassUpdate()
    {

    }

    /// <summary>
    /// This is called first by the PassQUI so that calls to GUI object methods (or any method where UnityEngine.GUI.*  is called or NGUI internals) go through and are drawn correctly
    /// depending on the depthrange of the view passes this is not used and should be implemented as such for correct layering
    /// This is used for UnityEngine.GUI calls and other internal View helper classes such as scroll bars, buttons, etc.
    /// Call any GUI unity methods here. DO NOT USE UnityEngine.GL object (use OnPostRender)
    /// </summary>
    public void GUIBar()
    {
        // The label rect is converted to IMGUI coordinates, while the GL drawing in
        // PassOnPostRender uses rect in pixel-matrix space.
        GUI.Label(Calc.RectToGUI(rect), labelText.LocalizedValue, labelTextStyle);
    }

    /// <summary>
    /// This is called after unity camera render and is generally used by PassQUI objects or batcher and deals with unity Graphics.GL object
    /// Use GL (Graphics.GL) calls here.DO NOT CALL any unity GUI methods here (unless they are from PassQUI Batcher and are expressely permitted to be called here... searchable using #PO_OPR string)
    /// </summary>
    public void PassOnPostRender()
    {
        GL.PushMatrix();
        // The pixel matrix makes the vertices screen pixels. Push and Pop keep the camera's
        // matrices unchanged for later rendering.
        TeldeTix.Screen.GL.LoadPixelMatrix();
        GL.Begin(GL.QUADS);
        GL.Color(barColor);
        GL.Vertex3(barRect.x, barRect.y + barRect.height, 0);
        GL.Vertex3(barRect.x, barRect.y, 0);
        GL.Vertex3(barRect.x + barRect.width, barRect.y, 0);
        GL.Vertex3(barRect.x + barRect.width, barRect.y + barRect.height, 0);
        GL.End();

        if (showBorder)
        {
            GL.Begin(GL.LINES);
            GL.Color(borderColor);
            GL.Vertex3(rect.x, rect.y + rect.height, 0);
            GL.Vertex3(rect.x, rect.y, 0);
            GL.Vertex3(rect.x, rect.y, 0);
            GL.Vertex3(rect.x + rect.width, rect.y, 0);
            GL.Vertex3(rect.x + rect.width, rect.y, 0);
            GL.Vertex3(rect.x + rect.width, rect.y + rect.height, 0);
            GL.Vertex3(rect.x + rect.width, rect.y + rect.height, 0);
            GL.Vertex3(rect.x, rect.y + rect.height, 0);
            GL.End();
        }

        GL.PopMatrix();
    }

    /// <summary>
    /// Layout of our visual components. Calling this too often has serious performance overhead. 
    /// Therefore we layout only when something changes and out visual state needs to be updated.
    /// </summary>
    /// <param name="inRect">Parent view's rect to which we have to fit properly</param>
    public void Layout(Rect inRect)
    {
        rect = inRect;
        barRect = rect;
        float percent = (value - low) / (high - low);
        // The bar keeps the full width and its height is the fill fraction times the rect height.
        // For example, with value 30 in a range of 0 to 60 and a 200 px rect, the bar is 100 px
        // high. When high equals low the division is by zero.
        barRect.height = percent * rect.height;
    }
}
