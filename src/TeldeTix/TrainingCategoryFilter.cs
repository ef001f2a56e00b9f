using System;
using System.Collections.Generic;

namespace TeldeTix
{
    /// <summary>
    /// Represents a filter that can be applied to a browse request for
    /// objects deriving from <see cref="ITrainingCategoryItem"/>.
    /// Note that we do not actually test for deep equality within the
    /// overriden Equals method - hence we set the item discovered to be
    /// null if the specified category ends up being null as well.
    /// </summary>
    public struct TrainingCategoryFilter : IEquatable<TrainingCategoryFilter>
    {
        /// <summary>
        /// This should be null for non-filtered queries. When the value is non-null, it
        /// represents the category by which to filter the result set.
        /// </summary>
        public readonly ITrainingCategory TrainingCategory;

        /// <summary>
        /// Returns an instance of a training category item. This value
        /// is null if TrainingCategory is null, and may have a non-null
        /// value if TrainingCategory is non-null - the value of this item represents
        /// the specific instance of a category item to filter by. Thus, values
        /// of this property represent specific instances of <see cref="ITrainingCategoryItem"/>
        /// that an application will use to filter searches on.
        /// </summary>
        public readonly ITrainingCategoryItem TrainingCategoryItem;

        /// <summary>
        /// Built once in the constructor, so later changes to the category or item names are not
        /// reflected in ToString.
        /// </summary>
        public readonly string ToStringResult;

        /// <summary>
        /// A category-only filter always has a null item, so it is empty when the category is null
        /// and partial otherwise.
        /// </summary>
        public TrainingCategoryFilter(ITrainingCategory trainingCategory)
        {
            this.TrainingCategory = trainingCategory;
            this.TrainingCategoryItem = null;
            if (this.TrainingCategory != null)
            {
                this.ToStringResult = string.Format
                (
                    "{{ category: {0} }}",
                    this.TrainingCategory.UserFriendlyName
                );
            }
            else
            {
                this.ToStringResult = "{}";
            }
        }

        public TrainingCategoryFilter(ITrainingCategoryItem trainingCategoryItem)
        {
            this.TrainingCategory = null;
            this.TrainingCategoryItem = trainingCategoryItem;
            
            if(this.TrainingCategoryItem != null)
            {
                // The category is always taken from the item, so a filter built from an item never
                // holds a category that disagrees with it.
                this.TrainingCategory = this.TrainingCategoryItem.Category;
                if (this.TrainingCategory == null)
                {
                    // An item without a category is dropped, which leaves a filter that counts as
                    // empty but prints "{ ERROR }".
                    this.TrainingCategoryItem = null;
                    this.ToStringResult = "{ ERROR }";
                }
                else
                {
                    this.ToStringResult = string.Format
                    (
                        "{{ category: {0}, item: {1} }}",
                        this.TrainingCategory.UserFriendlyName,
                        this.TrainingCategoryItem.UserFriendlyName

                    );
                }
            }
            else
            {
                this.ToStringResult = "{}";
            }
        }

        public bool IsFull
        {
            get { return TrainingCategoryItem != null; }
        }

        public bool IsPartial
        {
            get { return TrainingCategory != null && TrainingCategoryItem == null; }
        }

        public bool IsEmpty
        {
            get { return TrainingCategory == null; }
        }

        public override bool Equals(object obj)
        {
            if (null == obj) { return false; }
            if (!(obj is TrainingCategoryFilter)) { return false; }
            TrainingCategoryFilter a = (TrainingCategoryFilter)obj;
            return this.Equals(a);
        }

        public bool Equals(TrainingCategoryFilter k)
        {
            // Reference equality is tried first so that two nulls match; otherwise a null on this
            // side, or a failed Equals, means the filters differ.
            if (this.TrainingCategory != k.TrainingCategory)
            {
                if (this.TrainingCategory == null || !this.TrainingCategory.Equals(k.TrainingCategory))
                { return false; }
            }

            if (this.TrainingCategoryItem != k.TrainingCategoryItem)
            {
                if (this.TrainingCategoryItem == null || !this.TrainingCategoryItem.Equals(k.TrainingCategoryItem))
                { return false; }
            }

            return true;
        }

        /// <summary>
        /// XOR of both hashes; a null part adds nothing, so an empty filter hashes to zero.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = 0;
            if (this.TrainingCategory != null)     { hashCode ^= this.TrainingCategory.GetHashCode(); }
            if (this.TrainingCategoryItem != null) { hashCode ^= this.TrainingCategoryItem.GetHashCode(); }
            return hashCode;
        }

        public override string ToString()
        {
            return this.ToStringResult;
        }

        public static bool operator ==(TrainingCategoryFilter a, TrainingCategoryFilter b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(TrainingCategoryFilter a, TrainingCategoryFilter b)
        {
            return !a.Equals(b);
        }
    }

    /// <summary>
    /// Comparer used to sort browse results obtained with TrainingCategoryFilter
    /// </summary>
    public struct TrainingCategoryFilterComparer : IComparer<TrainingCategoryFilter>
    {
        /// <summary>
        /// Order: empty filters first, then category-only filters by category name, then full
        /// filters by item name.
        /// </summary>
        int IComparer<TrainingCategoryFilter>.Compare(TrainingCategoryFilter x, TrainingCategoryFilter y)
        {
            if (x.Equals(y)) { return 0; }

            if (x.TrainingCategoryItem != null)
            {
                if (y.TrainingCategoryItem == null) { return 1; }
                // Full filters are ordered by item name alone, so items from different categories
                // are mixed together.
                return x.TrainingCategoryItem.UserFriendlyName.CompareTo(y.TrainingCategoryItem.UserFriendlyName);
            }

            if (x.TrainingCategory != null)
            {
                if (y.TrainingCategory == null) { return 1; }
                // Against a full filter y, a category-only x falls through and returns -1, which
                // places it first.
                if (y.TrainingCategoryItem == null) { return x.TrainingCategory.UserFriendlyName.CompareTo(y.TrainingCategory.UserFriendlyName); }
            }

            // Reached when x is empty, or when x is category-only and y is full.
            return -1;
        }
    }
}
