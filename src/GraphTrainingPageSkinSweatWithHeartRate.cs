/*
 * Shows eight multi-line graphs, one per config type, in a two-column grid, with a colour legend
 * built from the graph that has the most lines. The constructor creates the graphs and loads the
 * legend font and textures. PassUpdate builds the legend once every graph reports running, then
 * asks for a relayout. LayoutPage shrinks the content by a margin, lays out the legend, and fills
 * the remaining height with graph rows from the top row down. Start and Stop also request a
 * relayout, because the legend's visibility depends on isRunning.
 */
using System;
using UnityEngine;
using Math = System.Math;

[PrimaryFeedbackChannel("HRV")]
[FeedbackChannel("Valence", NeedsLoading = false)]
[FeedbackChannel("SCL", NeedsLoading = false)]
public class GraphTrainingPageSkinSweatWithHeartRate : GraphTrainingPageBase
{
	/// <summary>
	/// These are fractions: the margin and gap are a share of the content height, the legend height
	/// is a share of the content height, and the item spacing is a share of the legend height.
	/// </summary>
	private const float GraphSpacingPercent = 0.02f;
	private const float LegendHeightPercent = 0.04f;
	private const float LegendItemSpacingPercent = 0.2f;
	private MultiLineGraph[] graphs;

    private struct LegendItem 
    {
        public Rect TextContentRect;
        public Color Color;
        public GUIContent TextContent;
        public Rect BulletRect;
    }

    private static readonly MultiUserGraphConfig.Type[] configTypes = new MultiUserGraphConfig.Type[] { 
        MultiUserGraphConfig.Type.SCLSecondary,
        MultiUserGraphConfig.Type.SCLStabilitySecondary,
        MultiUserGraphConfig.Type.ValenceSecondary,
        MultiUserGraphConfig.Type.BVPAmplitudeSecondary,
        MultiUserGraphConfig.Type.HeartRateSecondary,
        MultiUserGraphConfig.Type.AverageHeartRateSecondary,
        MultiUserGraphConfig.Type.RawSmoothnessSecondary,
        MultiUserGraphConfig.Type.SmoothnessSecondary};

    private LegendItem[] legendItems;
    private Texture legendBackground;
    private Rect legendRect = new Rect();
    private GUIStyle legendItemTextStyle = new GUIStyle();
    private GUIStyle legendItemBulletStyle = new GUIStyle();
    /// <summary>
    /// Set by Start, Stop and legend creation; PassUpdate consumes it and runs LayoutPage on its
    /// next call.
    /// </summary>
    private bool needsLayout = false;

	public GraphTrainingPageSkinSweatWithHeartRate()
	{
		graphs = new MultiLineGraph[configTypes.Length];

		int g = 0;
		foreach (var type in configTypes) {
			MultiLineGraph.ConfigSettings configSettings = MultiUserGraphConfig.Get(type).Value;
			configSettings.HasBoxes = true;
			configSettings.AutoAddsPauseMarkers = true;
			configSettings.HasToggleAutoRangeButton = false;
			configSettings.AutoAdjustsYAxisRange = true;
			configSettings.HasYAxisControls = false;
			graphs[g] = MultiLineGraph.Create(SVClient.instance.GenericDevice, configSettings);
			g++;
		}

        legendItemTextStyle.font = Resources.Load("Fonts/DIN 16") as Font;
        legendItemTextStyle.clipping = TextClipping.Overflow;
        legendItemTextStyle.alignment = TextAnchor.MiddleLeft;
        legendBackground = Resources.Load<Texture>("Mobile/Textures/single_number_bg");

        legendItemBulletStyle.normal.background = Resources.Load<Texture2D>("Mobile/Textures/white");
	}

	protected override void LayoutPage()
    {
		// contentRect is shrunk in place so that LayoutLegend sees the inset area, and it is
		// restored at the end. With a height of 500, the margin is 10 on each side.
		Rect originalContentRect = contentRect;

        float graphSpacing = GraphSpacingPercent * contentRect.height;
        contentRect.x += graphSpacing;
        contentRect.y += graphSpacing;
        contentRect.width -= 2 * graphSpacing;
        contentRect.height -= 2 * graphSpacing;

        // LayoutLegend must run before availableHeight is computed, because it sets
        // legendRect.height, which is zero when the legend is hidden.
        LayoutLegend();

        // calculate available height for the graphs
        float availableHeight = contentRect.height;
        if (legendRect.height > 0)
            availableHeight -= legendRect.height + graphSpacing;

        // calculate rows and columns
        int columns = Math.Min(2, graphs.Length);
        int rows = graphs.Length / columns;
        if (graphs.Length % columns != 0)
            rows++;

        // calculate the graph rect
		Rect graphRect = new Rect(contentRect);
        // Row height is the available height minus the row gaps, divided by the rows. For example,
        // 450 available with 4 rows and a gap of 10 gives (450 - 30) / 4 = 105. The first row sits
        // at the top of the available band, and each later row moves y down by height + gap.
        graphRect.height = (availableHeight - (rows - 1) * graphSpacing) / rows;
        graphRect.width = ((contentRect.width - (columns - 1) * graphSpacing) / columns);
        graphRect.y = contentRect.y + availableHeight - graphRect.height;

        // layout the graphs
        int currentColumns = 0;
        int currentRow = 0;
		for (int g = 0; g < graphs.Length; g++) {
			graphs [g].Layout (graphRect);

            // next column
            currentColumns++;
            if (currentColumns == columns) {
                // next row
                currentColumns = 0;
                graphRect.x = contentRect.x;
                graphRect.y -= graphRect.height + graphSpacing;

                currentRow++;

                // On entering the last row, the width is spread over the graphs that remain. With
                // 7 graphs, g = 5 leaves one graph, so it gets the full content width; with 8
                // graphs, two remain and each gets (width - gap) / 2.
                if (currentRow == rows - 1) {
                    // last row -> stretch the graph horizontally to fill all available space
                    graphRect.width = (contentRect.width - (graphs.Length - g - 1 - 1) * graphSpacing) / (graphs.Length - g - 1);
                }
            } else {
                // next column
                graphRect.x += graphRect.width + graphSpacing;
            }
		}

		contentRect = originalContentRect;
	}

	protected override void PassOnGUIPage()
	{
        DrawLegend();
	}

	public override bool Start(float startTime = 0f)
	{
		bool result = base.Start(startTime);
		if (result) {
			for (int g = 0; g < graphs.Length; g++) {
				graphs [g].Run (startTime);
			}
			// Requests a relayout so that the legend, which depends on isRunning, is given space
			// on the next update.
			needsLayout = true;
		}
		return result;
	}

	public override bool Stop() 
	{
		bool result = base.Stop();
		if (result) {
			for (int g = 0; g < graphs.Length; g++) {
				graphs [g].ResetAll ();
			}
            needsLayout = true;
		}
		return result;
	}

	public override bool Pause()
	{
		bool result = base.Pause();
		if (result) {
			for (int g = 0; g < graphs.Length; g++) {
				graphs [g].Pause ();
			}
		}
		return result;
	}

	public override bool Resume()
	{
		bool result = base.Resume();
		if (result) {
			for (int g = 0; g < graphs.Length; g++) {
				graphs [g].Resume ();
			}
		}
		return result;
	}

	public override void AddComment(string commentText)
	{
		for (int g = 0; g < graphs.Length; g++) {
			graphs [g].AddComment (commentText, -1, false);
		}
	}

	public override void PassOnPostRenderPage()
	{
	}

	public override void Destroy()
	{
		base.Destroy();

		for (int g=0; g<graphs.Length; g++) {
			UnityEngine.Object.Destroy(graphs[g].gameObject);
		}
	}

	public override bool Enabled
	{
		set {
			if (Enabled != value) {
				for (int g=0; g<graphs.Length; g++) {
					graphs[g].GUIEnabled = value;
				}
			}
			base.Enabled = value;
		}
	}

    private void DrawLegend()
    {
        // The legend is hidden when it has fewer than two items or when the page is not running,
        // matching the zero-height case in LayoutLegend.
        if (legendItems == null || legendItems.Length < 2 || !isRunning)
            return;

        GUI.DrawTexture(legendRect, legendBackground);
        // The background colour is tinted per bullet and reset straight after, so labels and any
        // GUI drawn later keep the original colour.
        Color originalBackgroundColor = GUI.backgroundColor;
        for (int g = 0; g < legendItems.Length; g++)
        {
            GUI.backgroundColor = legendItems[g].Color;
            GUI.Box(legendItems[g].BulletRect, string.Empty, legendItemBulletStyle);
            GUI.backgroundColor = originalBackgroundColor;

            legendItemTextStyle.normal.textColor = legendItems[g].Color;
            GUI.Label(legendItems[g].TextContentRect, legendItems[g].TextContent, legendItemTextStyle);
        }

        GUI.backgroundColor = originalBackgroundColor;
    }

    private void LayoutLegend()
    {
        // The height is reset first so that, when the legend is hidden, LayoutPage reserves no
        // space for it.
        legendRect.height = 0;
        if (legendItems == null || legendItems.Length < 2 || !isRunning)
            return;
        
        legendRect.x = contentRect.x;
        legendRect.height = contentRect.height * LegendHeightPercent;
        // The far edge y + height is mirrored against the screen height, so the legend rect is
        // placed in the flipped vertical coordinates used for GUI drawing.
        legendRect.y = TeldeTix.Screen.Height - (contentRect.y + contentRect.height);

        float itemSpacing = legendRect.height * LegendItemSpacingPercent;

        Rect currentRect = legendRect;
        currentRect.x += itemSpacing;
        currentRect.y += itemSpacing;
        currentRect.height -= itemSpacing * 2;

        for (int g = 0; g < legendItems.Length; g++)
        {
            LegendItem item = legendItems[g];

            Vector2 textContentSize = legendItemTextStyle.CalcSize(item.TextContent);
            // The bullet is a square half the text height, centred vertically in the inset row,
            // with a 4-unit gap before its label.
            item.BulletRect.width = textContentSize.y / 2;
            item.BulletRect.height = item.BulletRect.width;
            item.BulletRect.x = currentRect.x;
            item.BulletRect.y = currentRect.y + currentRect.height / 2 - item.BulletRect.height / 2;

            currentRect.x += item.BulletRect.width + 4;
            item.TextContentRect = currentRect;
            item.TextContentRect.width = textContentSize.x;

            currentRect.x += itemSpacing + item.TextContentRect.width;

            // LegendItem is a struct, so the edited copy must be written back or the computed
            // rects are lost.
            legendItems[g] = item;
        }

        // The width runs to just past the last item's trailing spacing.
        legendRect.width = currentRect.x - legendRect.x;
    }

    public override void PassUpdate()
    {
        if (needsLayout)
        {
            needsLayout = false;
            LayoutPage();
        }

        // The legend is built only once, and only after every graph reports running. A single
        // graph that is not running stops the scan and delays creation to a later update.
        if (legendItems == null)
        {
            // test if all graphs are running
            bool allGraphsRunning = false;
            int graphMaxLineCount = 0;
            MultiLineGraph graphWithMostLines = null;
            for (int g = 0; g < graphs.Length; g++)
            {
                allGraphsRunning = graphs[g].IsRunning;
                if (!allGraphsRunning)
                    break;

                // The strict comparison keeps the first graph on ties for the most lines.
                if (graphs[g].LineCount > graphMaxLineCount)
                {
                    graphMaxLineCount = graphs[g].LineCount;
                    graphWithMostLines = graphs[g];
                }
            }

            if (allGraphsRunning)
            {
                // generate legend items
                legendItems = new LegendItem[graphWithMostLines.LineCount];

                for (int l = 0; l < graphWithMostLines.LineCount; l++)
                {
                    var line = graphWithMostLines.GetLine(l);
                    LegendItem item = new LegendItem()
                    {
                        Color = line.NormalColor,
                        TextContent = new GUIContent(line.Legend)
                    };
                    legendItems[l] = item;
                }

                // The new items have no rects yet, so a layout pass is requested for the next
                // update.
                needsLayout = true;
            }
        }
    }
}
