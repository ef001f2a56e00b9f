using System;

namespace TeldeTix
{
	/// <summary>
	/// A training category interface.  Usually retrieved from an instance of training category manager at NativeDataController.TrainingCategoryManager property
	/// </summary>
	public interface ITrainingCategory : IEquatable<ITrainingCategory>
	{
		/// <summary>
		/// Name of the current item
		/// </summary>
		/// <value>Name</value>
		string Name { get; }

		/// <summary>
		/// Name used for display to the end users
		/// </summary>
		/// <value>User friendly name</value>
		string UserFriendlyName { get; }

		/// <summary>
		/// Fetch an item by its index.  <see cref="ItemCount"/> defines the valid range for <paramref name="index"/>.
		/// </summary>
		/// <returns>The item at <paramref name="index"/></returns>
		/// <param name="index">Index</param>
		ITrainingCategoryItem GetItemAt (int index);

		/// <summary>
		/// Item count.  Defines the valid range for <see cref="GetItemAt(int)"/>
		/// </summary>
		int ItemCount { get; }

		/// <summary>
		/// A count of combined separator items for this category.
		/// </summary>
		int SeparatorItemCount { get; }

		/// <summary>
		/// Find an item by its <paramref name="itemName"/>
		/// </summary>
		/// <returns>The item, or null when an item is not found</returns>
		/// <param name="itemName">Item name to find</param>
		ITrainingCategoryItem FindItem (string itemName);

		/// <summary>
		/// Check that <paramref name="item"/> belongs to the current category
		/// </summary>
		/// <param name="item">Item instance to check</param>
		bool ItemExists (ITrainingCategoryItem item);

		/// <summary>
		/// Gets the combined separator item if there is one present.  This property always returns a valid
		/// <c>ITrainingCategory</c> instance; however, less thza zero instances may be present.  In other words,
		/// <c>ITrainingCategory</c> this method returns may contain zero items.
		/// </summary>
		ITrainingCategoryItem SeparatorItem { get; }
	}
}
