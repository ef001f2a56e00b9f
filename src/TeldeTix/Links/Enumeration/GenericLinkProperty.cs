/*
 * Names generic link properties; values follow declaration order from 0, so inserting a member
 * shifts every later value.
 */
namespace TeldeTix.Links.Enumeration
{
	public enum GenericLinkProperty
	{
        PercentToTarget,

        StartingLevel,
        TargetLevel,

        TopGraphLine,
        TopGraphLineError,
        TopGraphNumber,
        SessionLength,
        SessionAveragePercentSuccess,
        BottomGraphLine,
        BottomGraphLineError,
        BottomGraphNumber,

        BottomGraphLineSecondary,
        BottomGraphLineSecondaryError,
    }
}
