/*
 * Names six utility link properties, numbered from 0 in declaration order.
 */
namespace TeldeTix.Links.Enumeration
{
	public enum UtilLinkProperty
	{
        BreathPacer,
        SecondsPerBreath,
        HeartRateSmooth,
        HeartRatePercent,
        HRVRaw,
        SPO2,
    }
}
