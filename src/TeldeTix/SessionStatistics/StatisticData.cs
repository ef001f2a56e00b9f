namespace TeldeTix.SessionStatistics
{
	/// <summary>
	/// Structure identifying a single cached data item value.  This is this class' workhorse.
	/// </summary>
	public struct StatisticData
	{
		/// <summary>
		/// Construct a new instance.  The <see cref="IsSet"/> property will always be <c>true</c>.
		/// </summary>
		/// <param name="value">Value.</param>
		/// <param name="sampleCount">Sample count.</param>
		public StatisticData (float value, int sampleCount)
		{
			// IsSet is never set to true except here; default(StatisticData) leaves it false,
			// which is how an empty cache slot is told apart from a stored zero.
			this.Value = value;
			this.SampleCount = sampleCount;
			this.IsSet = true;
		}

		public readonly float Value;
		public readonly int SampleCount;
		public readonly bool IsSet;
	}
}
