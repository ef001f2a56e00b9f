namespace TeldeTix.Biofeedback {
	/// <summary>
	/// Device error kind enumeration.  Tells the nature of the error, particularly in respect to pausing the device
	/// </summary>
	public enum DeviceErrorKind {
		/// <summary>
		/// No error.  The operation completed successfully
		/// </summary>
		None,

		/// <summary>
		/// The operation is complete, but an error detected in that operation will result in pausing the current session
		/// </summary>
		PausingError,

		/// <summary>
		/// An error occured, but the device would attempt to retry the operation and would not pause the session while
		/// doing so
		/// </summary>
		NonPausingError
	}

	/// <summary>
	/// Callback that is called each time a new data cahnnel is ready as a result of <c>IDevice.Update ()</c> or
	/// iterative <c>IDevice.UpdateStep()</c> calls
	/// </summary>
	/// <param name="device">Device</param>
	/// <param name="measurementId">Measurement id</param>
	/// <param name="dataChannel">Data channel</param>
	public delegate void DataChannelUpdatedDelegate (IDevice device, string measurementId, TeldeTix.Data.IDataChannel dataChannel);

	/// <summary>
	/// Raised with an extra status text from a device, separate from the data channel updates.
	/// </summary>
	public delegate void DeviceStatusExtraUpdatedDelegate (IDevice device, string extra);
}
