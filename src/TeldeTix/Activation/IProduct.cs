using System;

namespace TeldeTix.Activation
{
	/// <summary>
	/// Status of the product's registration (activation)
	/// </summary>
	public enum ProductStatus
	{
		/// <summary>
		/// Status not resolved yet (pending)
		/// </summary>
		Pending,

		/// <summary>
		/// Product not registered (not activated)
		/// </summary>
		NotRegistered,

		/// <summary>
		/// Product has not been used, but regulary (30-day) trial period has started
		/// </summary>
		UnusedTrial,

		/// <summary>
		/// Regular (30-day) trial period is active
		/// </summary>
		Trial,

		/// <summary>
		/// Product has been activated
		/// </summary>
		Registered
	}

	/// <summary>
	/// Interface to an item representing a product.
	/// </summary>
	/// <remarks>
	/// <para>Products are provided over the network.  These products are purchaseable, and sometimes
	/// can be activated with a code.  This interface exposes the information and state related to an individual
	/// product.</para>
	/// <para>This interface is IL2CPP compatible</para>
	/// </remarks>
	public interface IProduct {
		/// <summary>
		/// Gets status of the product's registration.  
		/// </summary>
		/// <returns>Product status</returns>
		/// <remarks>See <see cref="ProductStatus"/> for a list of supported states</remarks>
		ProductStatus Status { get; }

		/// <summary>
		/// Gets the version of the product
		/// </summary>
		/// <value>The version of the product</value>
		string Version { get; }

		/// <summary>
		/// Gets the name of the product
		/// </summary>
		/// <value>The name of the product.</value>
		string Name { get; }
	}
}
