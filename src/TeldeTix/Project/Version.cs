/*
 * Names three project versions, numbered 0 to 2 in declaration order.
 */
namespace TeldeTix.Project
{
	public enum Version
	{
        Alive,
        Clinical,
        Consumer,
    }
}
