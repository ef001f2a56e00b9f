using System.Collections.Generic;
using System;

namespace TeldeTix.Links
{
    /// <summary>
    /// This is a basic concrete implementation of ILinkPropertyProviderEvents
    /// </summary>
    public partial class ConcreteLinkPropertyProviderEvents<T> : ILinkPropertyProviderEvents<T>
    {
        /// <summary>
        /// Notifies when the link property is in use (any of the registered link properties have subscribers) or not in
        /// use (no registered link properties have subscribers). This is used to determine whether or not to provide
        /// ANY of the link properties that are associated with this provider. Note that since multiple link properties
        /// are supported by the provider, this is useful for at least checking to see if the link property provider is
        /// being used at all before setting up the selected link property resulting in lower CPU load if there are many
        /// link properties available.
        /// </summary>
        public event Action<ConcreteLinkPropertyProviderEvents<T>> UseStateChanged;

        private bool isInUse;

        private Dictionary<T, ConcreteLinkPropertyEvents<T>> eventCollection
            = new Dictionary<T, ConcreteLinkPropertyEvents<T>>();

        public ConcreteLinkPropertyProviderEvents() { }

        ILinkPropertyEvents<T> ILinkPropertyProviderEvents<T>.this[T link] { get { return this[link]; } }

        /// <summary>
        /// The events of one link, created on first use.
        /// </summary>
        public ConcreteLinkPropertyEvents<T> this[T link]
        {
            get
            {
                ConcreteLinkPropertyEvents<T> events;
                if (!this.eventCollection.TryGetValue(link, out events))
                {
                    events = new ConcreteLinkPropertyEvents<T>(link);
                    events.UseStateChanged += OnUseStateChanged;
                    this.eventCollection.Add(link, events);
                }
                return events;
            }
        }

        /// <summary>
        /// Called when one link's in-use state flips; the provider counts as in use while at least
        /// one link has subscribers.
        /// </summary>
        private void OnUseStateChanged(ConcreteLinkPropertyEvents<T> events)
        {
            if (events.IsInUse)
            {
                // Fires only on the change from not-in-use to in-use, so repeated links coming
                // into use do not notify again.
                if (this.isInUse == false)
                {
                    this.isInUse = true;
                    if (this.UseStateChanged != null) { this.UseStateChanged.Invoke(this); }
                }
                return;
            }

            // A link dropping out of use leaves the provider in use while any other link still has
            // subscribers.
            foreach (KeyValuePair<T, ConcreteLinkPropertyEvents<T>> e in this.eventCollection)
            {
                if (e.Value.IsInUse) { return; }
            }

            this.isInUse = false;
            // This fires whenever every link is unused, even if the provider was already marked as
            // not in use.
            if (this.UseStateChanged != null) { this.UseStateChanged.Invoke(this); }
        }

        public bool IsInUse { get { return this.isInUse; } }
    }
}
