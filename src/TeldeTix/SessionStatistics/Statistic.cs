namespace TeldeTix.SessionStatistics
{
	/// <summary>
	/// Structure identifying of a <see cref="TeldeTix.SessionStatistics.StatisticParameter"/> and a 
	/// <see cref="TeldeTix.SessionStatistics.StatisticData"/> pair.  This structure gives some context
	/// to the specific <c>StatisticData</c> instance, allowing it to be interpreted in a specific way
	/// </summary>
	public struct Statistic
	{
		/// <summary>
		/// Construct a new, specifically populated instance.
		/// </summary>
		/// <param name="parameter">Parameter.</param>
		/// <param name="data">Data.</param>
		public Statistic (StatisticParameter parameter, StatisticData data)
		{
			this.Parameter = parameter;
			this.Data = data;
		}

		/// <summary>
		/// Construct an instance without specific data.
		/// </summary>
		/// <param name="parameter">Parameter.</param>
		public Statistic (StatisticParameter parameter)
		{
			this.Parameter = parameter;
			// The data is left unset, so IsSet stays false until a statistic with data replaces
			// this one.
			this.Data = default(StatisticData);
		}

		/// <summary>
		/// Gets if the instance is set (contains both proper context, via the <see cref="Parameter"/>, and valid data.)
		/// </summary>
		/// <value><c>true</c> if this instance is set; otherwise, <c>false</c>.</value>
		public bool IsSet {
			get {
				// Both halves must be set; a default(Statistic) has neither, so it reports false.
				return Parameter.IsSet && Data.IsSet;
			}
		}

		/// <summary>
		/// Statistic parameter context.
		/// </summary>
		public readonly StatisticParameter Parameter;

		/// <summary>
		/// Data.
		/// </summary>
		public readonly StatisticData Data;
	}
}
