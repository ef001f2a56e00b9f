using System;

namespace TeldeTix
{
	/// <summary>
	/// An interface into Training Category manager
	/// </summary>
	public interface ITrainingCategoryManager
	{
		#region Data Management

		/// <summary>
		/// Call back to fetch a category instance by its <paramref name="index"/> in the training category list
		/// </summary>
		/// <param name="index">Index</param>
		/// <returns>Category</returns>
		ITrainingCategory GetCategoryAt (int index);

		/// <summary>
		/// Gets the number of categories in the training category list  <paramref name="index"/> in the training category list.
		/// </summary>
		/// <value>Count</value>
		int CategoryCount { get; }

		/// <summary>
		/// Find a Training Category instance by name
		/// </summary>
		/// <param name="categoryName">Category name to search for</param>
		/// <returns>A training category if found, otherwise <c>null</c></returns>
		ITrainingCategory FindCategory (string categoryName);

		/// <summary>
		/// Check that <paramref name="category"/> belongs to the current manager
		/// </summary>
		/// <param name="category">Category to check</param>
		bool CategoryExists (ITrainingCategory category);

		#endregion
		#region Operation

		/// <summary>
		/// Run an item joined from one or more <see cref="ITrainingCategory"/> items.
		/// </summary>
		/// <remarks>A given item may be present in more than one category</remarks>
		/// <param name="item">Item to run</param>
		void RunItem (ITrainingCategoryItem item);

		/// <summary>
		/// Check item supports a given feedback
		/// </summary>
		/// <param name="item">Item to test</param>
		/// <param name="feedback">Feedback to check</param>
		bool ItemSupportsFeedback (ITrainingCategoryItem item, string feedback);
		#endregion
	}
}
