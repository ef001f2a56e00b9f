using UnityEngine;
using System;

namespace TeldeTix.Links
{
    /// <summary>
    /// A basic implementation of ILinkPropertyEvents
    /// </summary>
    public class ConcreteLinkPropertyEvents<T> : ILinkPropertyEvents<T>
    {
        public readonly T Link;

        /// <summary>
        /// Notifies when the link property is in use (LinkPropertyUpdated has subscribers) or not in use
        /// (LinkPropertyUpdated has no subscribers). This is used to determine whether or not to provide the
        /// associated link property for the link so that they can set whether or not to calculate the link
        /// property value on every tick or not (based on its usefulness determined by whether or not it's in use).
        /// </summary>
        public event Action<ConcreteLinkPropertyEvents<T>> UseStateChanged;

        public ConcreteLinkPropertyEvents(T link) { this.Link = link; }
        private ConcreteLinkPropertyEvents() { }

        /// <summary>
        /// Custom accessors let the class notice when the first subscriber joins or the last one
        /// leaves.
        /// </summary>
        public event LinkPropertyEventHandler<T> LinkPropertyUpdated
        {
            add
            { 
                bool isInUseOldValue = this.IsInUse;
                this._LinkPropertyUpdated += value;
                bool isInUseNewValue = this.IsInUse;
                // UseStateChanged fires only when the in-use state actually flips, not on each add
                // or remove.
                if ((isInUseOldValue != isInUseNewValue) && (this.UseStateChanged != null)) { this.UseStateChanged.Invoke(this); }
            }

            remove
            {
                bool isInUseOldValue = this.IsInUse;
                this._LinkPropertyUpdated -= value;
                bool isInUseNewValue = this.IsInUse;
                if ((isInUseOldValue != isInUseNewValue) && (this.UseStateChanged != null)) { this.UseStateChanged.Invoke(this); }
            }
        }
        /// <summary>
        /// Backing delegate for LinkPropertyUpdated; it is null when there are no subscribers,
        /// which is what IsInUse tests.
        /// </summary>
        private event LinkPropertyEventHandler<T> _LinkPropertyUpdated;

        /// <summary>
        /// Does nothing when there are no subscribers.
        /// </summary>
        public void InvokeUpdate(ILinkProperty linkProperty, LinkPropertyUpdateFlags flags)
        {
            if (this._LinkPropertyUpdated != null) { this._LinkPropertyUpdated.Invoke(this.Link, linkProperty, flags); }
        }

        public bool IsInUse
        {
            get { return this._LinkPropertyUpdated != null; }
        }
    }
}
