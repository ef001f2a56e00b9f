using UnityEngine;

public interface IGraphSite
{
	/// <summary>
	/// Reset configs for all channels
	/// </summary>
	void ResetAll ();

	/// <summary>
	/// Gets or sets whether the current site will show GUI
	/// </summary>
	/// <value><c>true</c> if GUI Enabled; otherwise, <c>false</c>.</value>
	bool GUIEnabled { get; set; }

	/// <summary>
	/// Gets or sets GUI depth.  May only be effective when <see cref="GUIEnabled"/> is true.
	/// </summary>
	/// <value>GUI depth</value>
	int GUIDepth { get; set; }

	/// <summary>
	/// Gets Frame within which to layoit out axis labels
	/// </summary>
	/// <value>Frame</value>
	Rect Frame { get; }

	/// <summary>
	/// Gets the smaller rcntangle (within <see cref="Frame"/>) that will be used to draw the data (the actual graph)
	/// </summary>
	Rect GraphRect { get; }

	/// <summary>
	/// Gets or sets whether the current graph site is visible
	/// </summary>
	/// <value><c>true</c> if visible; otherwise, <c>false</c>.</value>
	bool Visible { get; set; }

	/// <summary>
	/// Gets or sets frame orgin relative to the signal.  This value is used for simplistic layout of all sites
	/// in a simple grid pattern
	/// </summary>
	Vector2 FrameOrigin { get; set; }

	/// <summary>
	/// Scene object hosting this site.
	/// </summary>
	GameObject GameObject { get; }

	/// <summary>
	/// Text shown as this site's label.
	/// </summary>
	string LabelText { get; }

	/// <summary>
	/// Sets the outer frame; Frame and GraphRect are read after this call.
	/// </summary>
	void Layout (Rect frame);

	/// <summary>
	/// Gets the frame of a toggle autorange button that mirrors the GraphSiteController.ToggleAutoRange method.
	/// Ignore it if <see cref="HasToggleAutoRangeButton"/> property is false
	/// </summary>
	/// <value>The toggle autorange button frame</value>
	Rect ToggleAutoRangeButtonFrame { get; }

	/// <summary>
	/// Gets or sets the percentage (0..1) of toggle autorange button frame in the axis label frame.
	/// </summary>
	/// <value>The toggle autorange button percent height</value>
	float ToggleAutorangeButtonPercentHeight { get; set; }

	/// <summary>
	/// Gets a value indicating whether the graph site has toggle autorange button at the moment
	/// </summary>
	/// <value><c>true</c> if has toggle autorange button; otherwise, <c>false</c>.</value>
	bool HasToggleAutoRangeButton { get; }
}
