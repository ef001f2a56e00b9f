namespace TeldeTix
{
	/// <summary>
	/// A feedback class as the engine registers it: its names and texts, and the measurement that
	/// carries its primary feedback. SVClient.FeedbackClassImpl fills it in.
	/// </summary>
	public class FeedbackClass
	{
		public string Name { get; protected set; }
		public string UserFriendlyName { get; protected set; }
		public string ShortCharacteristic { get; protected set; }
		public string Characteristic { get; protected set; }
		public string PrimaryMeasurementID { get; protected set; }
		public string Description { get; protected set; }
		public int ChannelCount { get; protected set; }

		/// <summary>
		/// ShortCharacteristic with its first letter in upper case, for example "smoothness" gives
		/// "Smoothness".
		/// </summary>
		public string ShortCharacteristicCapitalized
		{
			get
			{
				if (string.IsNullOrEmpty(ShortCharacteristic)) return ShortCharacteristic;
				return char.ToUpper(ShortCharacteristic[0]) + ShortCharacteristic.Substring(1);
			}
		}
	}
}
