/*
 * Holds the settings of one graph line: width, color, render and clipping modes, point thinning
 * distance, enabled tint, and legend text and style. Several properties are virtual field
 * accessors, so GraphLine can override them and react to changes, and SetProperties applies a
 * preset through those overrides.
 */
using UnityEngine;

public class GraphLineBase {
	
	public enum LineConfig {
		Default
	}
	
	public enum Axis {
		Standard,
		Ranged,
		ReverseRanged
	}

	public enum RenderMode {
		GL,
		GUI
	}
	
	public enum GLLineClippingType {
		GL,
		Custom
	}
	
	/// <summary>
	/// Goes through the virtual setters, so on a GraphLine the width change can rebuild its GUI
	/// texture; the legend gets the line color at half alpha.
	/// </summary>
	public void SetProperties (LineConfig theConfig, Color theColor, string theLegend, Color disabledtintColor) {
		LineWidth = 2;
		DisabledLineTintColor = disabledtintColor;
		LineColor = theColor;
		Legend = theLegend;
		
		Color colorWithAlpha = LineColor;
		colorWithAlpha.a = 0.5f;
		LegendColor = colorWithAlpha;
	}

	
	
	// Individual line properties
	protected int						lineWidth;
	protected Color						lineColor					= new Color(1f, 0.5f, 0f, 1f);
	protected RenderMode				renderMode;
	protected GLLineClippingType		glLineClippingType			= GLLineClippingType.Custom;
	/// <summary>
	/// GraphLine drops a new transformed point whose pixel distance to the last committed point is
	/// below this value.
	/// </summary>
	protected float						minPointDistance			= 1.44f; // 1.2f * 1.2f;
	
	protected Color						disabledLineTintColor		= Color.white;
	protected bool						enabled						= true;
	
	// Legend/text display
	protected string					legend						= string.Empty;
	protected int						legendFontSize				= 16;
	protected Rect						legendRect					= new Rect(0f, 0f, 0f, 0f);
	protected GUIStyle					legendStyle					= new GUIStyle();
	
	/// <summary>
	/// Loads the legend font from Resources by a path that ends in the font size, 16 by default;
	/// Resources.Load returns null for a missing asset, and the as cast leaves the font null in
	/// that case.
	/// </summary>
	public GraphLineBase () {
		legendStyle.font = Resources.Load("Fonts/DIN " + legendFontSize) as Font;
		legendStyle.normal.textColor = lineColor;
		legendStyle.clipping = TextClipping.Overflow;
		legendStyle.alignment = TextAnchor.MiddleLeft;
	}
	
	public virtual string Legend {
		get { return legend; }
		set { legend = value; }
	}
	
	/// <summary>
	/// The font is reloaded only when the size changes, because the asset path is built from it.
	/// </summary>
	public virtual int LegendFontSize {
		get { return legendFontSize; }
		set {
			if (legendFontSize != value) {
				legendFontSize = value;
				legendStyle.font = Resources.Load("Fonts/DIN " + legendFontSize) as Font;
			}
		}
	}
	
	/// <summary>
	/// Kept in the legend style itself rather than in a field, so a new color applies to the next
	/// label draw.
	/// </summary>
	public Color LegendColor {
		get { return legendStyle.normal.textColor; }
		set { legendStyle.normal.textColor = value; }
	}
	
	public Axis YAxis {
		get;
		set;
	}
	
	public Color LineColor {
		get { return lineColor; }
		set { lineColor = value; }
	}
	
	public virtual int LineWidth {
		get { return lineWidth; }
		set { lineWidth = value; }
	}

	public virtual RenderMode LineRenderMode {
		get { return renderMode; }
		set { renderMode = value; }
	}
	
	public virtual GLLineClippingType GLLineClippingMode {
		get { return glLineClippingType; }
		set { glLineClippingType = value; }
	}
	
	public virtual float MinPointDistance {
		get { return minPointDistance; }
		set { minPointDistance = value; }
	}
	
	public bool Enabled {
		get { return enabled; }
		set { enabled = value; }
	}
	
	public Color DisabledLineTintColor {
		get { return disabledLineTintColor; }
		set { disabledLineTintColor = value; }
	}
	
}
