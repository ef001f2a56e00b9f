/*
 * Rounding choices for a link property result: ceiling, nearest, or floor.
 */
namespace TeldeTix.Links
{
	public enum LinkPropertyResultRoundingOperation
	{
        Ceil,
        Round,
        Floor,
    }
}
