/*
 * A link property's full and short labels, data text, and optional ranged and non-ranged results.
 */
namespace TeldeTix.Links
{
	public interface ILinkProperty
	{
        string Label { get; }
        string ShortLabel { get; }
        string Data { get; }

        float? RangedResult    { get; }
        float? NonRangedResult { get; }
	}
}
