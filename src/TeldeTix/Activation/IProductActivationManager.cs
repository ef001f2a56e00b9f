namespace TeldeTix.Activation
{
	/// <summary>
	/// Interface to the backend for product activation manager.
	/// </summary>
	/// <remarks>This interface is IL2CPP compatible</remarks>
	public interface IProductActivationManager
	{
		/// <summary>
		/// Issue a request to activate a product.  A call to this method is asynchronous.
		/// </summary>
		/// <param name="productName">Product name.</param>
		void RequestProductActivation (string productName);

		/// <summary>
		/// Issue a request to download product information.  A call to this method is asynchronous.
		/// </summary>
		/// <param name="productName">Product name</param>
		void RequestProductInformation (string productName);

		/// <summary>
		/// Finds product by name.  The product may not exist at the time of the call.
		/// </summary>
		/// <returns>The product.</returns>
		/// <param name="productName">Product name.</param>
		IProduct GetProduct (string productName);
	}
}
