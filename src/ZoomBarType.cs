/// <summary>
/// Orientation of a zoom bar: vertical or horizontal.
/// </summary>
public enum ZoomBarType
{
    Vertical,
    Horizontal
}
