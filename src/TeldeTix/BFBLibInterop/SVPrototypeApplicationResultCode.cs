namespace TeldeTix.BFBLibInterop
{
	/// <summary>
	/// Svvia application result codes.
	/// </summary>
	public enum SVPrototypeApplicationResultCode
	{
		/// <summary>
		/// SVPrototypeAppResultCode_Ok. The operation was successful.  No error has occured.
		/// </summary>
		Ok = 0,

		/// <summary>
		/// SVPrototypeAppResultCode_GenericError. A generic error has occured and could not be diagnosed further.  No
		/// further information is available
		/// </summary>
		GenericError = 1,

		/// <summary>
		/// SVPrototypeAppResultCode_InvalidArgument. An argument passed to a function (in C or JavaScript)
		/// was an invalid argument
		/// </summary>
		InvalidArgument = 2
	};
}
