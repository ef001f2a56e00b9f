/*
 * Names two feedback link properties: Reward, with value 0, and Inhibit, with value 1.
 */
namespace TeldeTix.Links.Enumeration
{
	public enum FeedbackLinkProperty
	{
        Reward,
        Inhibit,
    }
}
