/*
 * Draws a graph background in pixel coordinates after its camera renders. The background is a
 * border, a gradient from `TargetColor` at the rect's center to `StartingColor` at its edges and
 * corners, and grid lines every `boxSize` pixels. It owns the static `gridMaterial` that
 * `LineGraph` also uses for its GL drawing; whichever component starts first creates it. `Update`
 * eases `opacity` toward `targetOpacity`. That value dims the GL colors and, in `OnGUI`, sets the
 * alpha of an `opacityCover` texture. `ContentColor`, when set, tints every drawn color.
 */
using UnityEngine;

using TeldeTix.Mobile;
using Screen = TeldeTix.Screen;

[RequireComponent (typeof (Camera))]
public class LineGraphGrid : MonoBehaviour {
	/// <summary>
	/// Shared by every grid and `LineGraph`, and created once when null. Hide flags keep it out of
	/// the hierarchy and stop it being unloaded with scenes.
	/// </summary>
	public static Material gridMaterial;
    public Texture opacityCover;
    public Rect graphRect= new Rect(0,100,1000,150);
    public Color lineColor=new Color(0.698f, 0.698f, 0.698f, 1.0f);
	public float boxSize=50;
	public bool drawBorder=true;
	private float opacity=1f;
	public float targetOpacity=1f;
    public Color StartingColor = new Color(0.274f, 0.337f, 0.376f, 1.0f);
    public Color TargetColor = new Color(0.0f, 0.455f, 0.839f, 1.0f);
    public Color? ContentColor { get; set; }

    // Use this for initialization
	void Start () {
	    if (gridMaterial == null) {
			CreateLineMaterial ();
        }	
	}

	void Update()
	{
		if (opacity != targetOpacity) {
			opacity = Calc.TargetOpacity(opacity, targetOpacity);
		}
	}

	public static void CreateLineMaterial() {
		// An inline shader that takes vertex colors and alpha-blends them, with depth writes,
		// culling and fog off, suiting flat 2D overlay lines.
		gridMaterial = new Material ("Shader \"Lines/Colored Blended\" {SubShader { Pass {   BindChannels { Bind \"Color\",color }   Blend SrcAlpha OneMinusSrcAlpha   ZWrite Off Cull Off Fog { Mode Off }} } }");
		gridMaterial.hideFlags=HideFlags.HideAndDontSave;
		gridMaterial.shader.hideFlags=HideFlags.HideAndDontSave;
	}

	void OnPostRender () {
		gridMaterial.SetPass(0);
        GL.PushMatrix();
        Screen.GL.LoadPixelMatrix();

        // Multiplying colors by `ContentColor` scales alpha too, so a tint can also fade the grid.
        Color currentContentColor = lineColor;
        Color currentContentColorStart = StartingColor;
        Color currentContentColorEnd = TargetColor;
        if (ContentColor != null) {
            currentContentColor = lineColor * ContentColor.Value;
            currentContentColorStart = StartingColor * ContentColor.Value;
            currentContentColorEnd = TargetColor * ContentColor.Value;
        }

		GL.Begin(GL.LINES);
		// `Color` times a float scales alpha as well as RGB, so partial opacity fades the border.
		if (opacity == 1f) {
            GL.Color (currentContentColor);
		}
        else {
            GL.Color (currentContentColor * opacity);
        }
		if (drawBorder) { 
			GL.Vertex3 (graphRect.x, graphRect.y, 0);
			GL.Vertex3 (graphRect.x + graphRect.width, graphRect.y, 0);
						
			GL.Vertex3 (graphRect.x + graphRect.width, graphRect.y, 0);
			GL.Vertex3 (graphRect.x + graphRect.width, graphRect.y + graphRect.height, 0);
						
			GL.Vertex3 (graphRect.x + graphRect.width, graphRect.y + graphRect.height, 0);
			GL.Vertex3 (graphRect.x, graphRect.y + graphRect.height, 0);
						
			GL.Vertex3 (graphRect.x, graphRect.y + graphRect.height, 0);
			GL.Vertex3 (graphRect.x, graphRect.y, 0);
		}

				
		// A partial last box adds one to the count so its dividing line is drawn. Height 160 with
		// `boxSize` 50 gives 3.2, so rows = 4 and lines at 50, 100 and 150. Height 150 gives
		// exactly 3 rows and lines at 50 and 100.
		int rows = Mathf.FloorToInt(graphRect.height / boxSize);
        int cols = Mathf.FloorToInt(graphRect.width / boxSize);
        if (!Mathf.Approximately(graphRect.height / boxSize, rows)) {
			rows++;
		}
        if(!Mathf.Approximately(graphRect.width / boxSize, cols)) {
			cols++;
		}
		GL.End();

        // Four quads meet at the rect's center, which takes the end color; every other vertex
        // takes the start color. The result is a gradient from the center out to the edges.
        GL.Begin(GL.QUADS);
        
        GL.Color (currentContentColorStart * opacity);
        GL.Vertex3 (graphRect.x, graphRect.y + graphRect.height / 2.0f, 0);
        GL.Color (currentContentColorEnd * opacity);
        GL.Vertex3 (graphRect.x + graphRect.width / 2.0f, graphRect.y + graphRect.height / 2.0f, 0);
        GL.Color (currentContentColorStart * opacity);
        GL.Vertex3 (graphRect.x + graphRect.width / 2.0f, graphRect.y, 0);
        GL.Vertex3 (graphRect.x, graphRect.y, 0);

        GL.Color (currentContentColorStart * opacity);
        GL.Vertex3 (graphRect.x, graphRect.y + graphRect.height / 2.0f, 0);
        GL.Color (currentContentColorEnd * opacity);
        GL.Vertex3 (graphRect.x + graphRect.width / 2.0f, graphRect.y + graphRect.height / 2.0f, 0);
        GL.Color (currentContentColorStart * opacity);
        GL.Vertex3 (graphRect.x + graphRect.width / 2.0f, graphRect.y + graphRect.height, 0);
        GL.Vertex3 (graphRect.x, graphRect.y + graphRect.height, 0);
        
        GL.Color (currentContentColorStart * opacity);
        GL.Vertex3 (graphRect.x + graphRect.width, graphRect.y + graphRect.height / 2.0f, 0);
        GL.Color (currentContentColorEnd * opacity);
        GL.Vertex3 (graphRect.x + graphRect.width / 2.0f, graphRect.y + graphRect.height / 2.0f, 0);
        GL.Color (currentContentColorStart * opacity);
        GL.Vertex3 (graphRect.x + graphRect.width / 2.0f, graphRect.y + graphRect.height, 0);
        GL.Vertex3 (graphRect.x + graphRect.width, graphRect.y + graphRect.height, 0);

        GL.Color (currentContentColorStart * opacity);
        GL.Vertex3 (graphRect.x + graphRect.width, graphRect.y + graphRect.height / 2.0f, 0);
        GL.Color (currentContentColorEnd * opacity);
        GL.Vertex3 (graphRect.x + graphRect.width / 2.0f, graphRect.y + graphRect.height / 2.0f, 0);
        GL.Color (currentContentColorStart * opacity);
        GL.Vertex3 (graphRect.x + graphRect.width / 2.0f, graphRect.y, 0);
        GL.Vertex3 (graphRect.x + graphRect.width, graphRect.y, 0);

        GL.End();

        GL.Begin(GL.LINES);
			
		GL.Color (currentContentColor * opacity);
		
		// Loops start at 1 and stop before the count, so only inner lines are drawn and the border
		// is left to `drawBorder`.
		for(int i = 1; i < rows; i++) {
			GL.Vertex3 (graphRect.x, graphRect.y + (i * boxSize), 0);
			GL.Vertex3 (graphRect.x + graphRect.width, graphRect.y + (i * boxSize), 0);
		}
				
		for (int i = 1; i < cols; i++) {
			GL.Vertex3 (graphRect.x + (i * boxSize), graphRect.y, 0);
			GL.Vertex3 (graphRect.x + (i * boxSize), graphRect.y + graphRect.height, 0);	
		}
		GL.End();
        GL.PopMatrix();
	    
	}

	void OnGUI ()
	{
		Screen.GUI.LoadPixelMatrix ();//ensures font gets drawn properly

		// The cover goes on top of the GL drawing, with alpha 1 - `opacity`, so fading shows
		// whatever is under the `OnGUI` layer.
		if (opacity != 1f) { 
			GUI.color = new Color (1f, 1f, 1f, 1f - opacity);
			GUI.DrawTexture (Calc.RectToGUI (graphRect), opacityCover);
		}
	}
}
