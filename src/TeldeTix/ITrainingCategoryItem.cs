using System;

namespace TeldeTix
{
    /// <summary>
    /// Represents a single instance of an item of <see cref="ITrainingCategory"/>. Examples
    /// of this concept include forms and particular rehab tasks.
    /// </summary>
    public abstract class ITrainingCategoryItem : IEquatable<ITrainingCategoryItem>
    {
        /// <summary>
        /// Backing fields are set only through the protected setters, so derived items fill them in
        /// and callers can only read them.
        /// </summary>
        private bool           isActive;
        private string         name;
        private string         userFriendlyName;
        private ITrainingCategory category;
        private string         displayName;
        private string         sessionType;
        private string         sessionSubtype;
        
        /// <summary>
        /// Each item supplies its own equality; TrainingCategoryFilter relies on it when comparing
        /// filters that hold different item instances.
        /// </summary>
        public abstract bool Equals(ITrainingCategoryItem other);

        /// <summary>
        /// Defines whether or not this item is currently active.
        /// </summary>
        public virtual bool IsActive
        {
            get { return isActive; }
            protected set { isActive = value; }
        }

        /// <summary>
        /// The unique name of this item.
        /// </summary>
        public virtual string Name
        {
            get { return name; }
            protected set { name = value; }
        }

        /// <summary>
        /// Human-readable text description of this item.
        /// </summary>
        public virtual string UserFriendlyName
        {
            get { return userFriendlyName; }
            protected set { userFriendlyName = value; }
        }

        /// <summary>
        /// Each item belongs to a category. This property returns that category.
        /// </summary>
        public virtual ITrainingCategory Category
        {
            get { return category; }
            protected set { category = value; }
        }

        /// <summary>
        /// Used as a label in the UI - this is the text that appears as the option to select from.
        /// </summary>
        public virtual string DisplayName 
        {
            get { return displayName; }
            protected set { displayName = value; }
        }

        /// <summary>
        /// Session type and subtype are stored and returned as given, with no checks on their
        /// values.
        /// </summary>
        public virtual string SessionType
        {
            get { return sessionType; }
            protected set { sessionType = value; }
        }
        public virtual string SessionSubtype
        {
            get { return sessionSubtype; }
            protected set { sessionSubtype = value; }
        }
    }
}
