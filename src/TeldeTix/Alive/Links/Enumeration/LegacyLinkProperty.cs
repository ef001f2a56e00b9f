namespace TeldeTix.Alive.Links.Enumeration
{
	/// <summary>
	/// Legacy link properties
	/// </summary>
	public enum LegacyLinkProperty
	{
		/// <summary>
		/// Order gives the underlying values 0 to 4; reordering changes any stored numbers.
		/// </summary>
		ECG,
		AbsHeartRate,
		HeartRateSmooth,
		HRV,
		SCL
	}
}
