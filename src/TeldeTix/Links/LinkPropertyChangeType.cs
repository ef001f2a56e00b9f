/*
 * Two change types for link properties: Linear, which is 0, and Logarithmic, which is 1.
 */
namespace TeldeTix.Links
{
	public enum LinkPropertyChangeType
	{
        Linear,
        Logarithmic,
	}
}
