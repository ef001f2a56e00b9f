using System.Collections.Generic;

namespace TeldeTix.Links
{
    /// <summary>
    /// This can be used on its own to delegate all of the implementation details to another link property provider,
    /// and it can also be inherited from in order to tidy up and simplify any implementation work.
    /// </summary>
    public class DelegatingLinkPropertyProvider<T> : ILinkPropertyProvider<T>
    {
        private ILinkPropertyProvider<T> delegatee;
        private IDictionary<T, DelegatingLinkProperty<T>> linkData
            = new Dictionary<T, DelegatingLinkProperty<T>>();
        protected ConcreteLinkPropertyProviderEvents<T> linkPropertyProviderEvents
            = new ConcreteLinkPropertyProviderEvents<T>();

        public DelegatingLinkPropertyProvider() { }

        public ILinkPropertyProvider<T> Delegatee
        {
            get { return this.delegatee; }
            // Each known link moves its subscription from the old delegatee to the new one, and
            // listeners get an All update because every value may now differ.
            set
            {
                // Iterate through all of the dictionary items and update the dirty items
                foreach (KeyValuePair<T, DelegatingLinkProperty<T>> p in this.linkData)
                {
                    // Detach from the old delegatee and attach to the new one
                    if (this.delegatee != null)
                    {
                        this.delegatee.Events[p.Key].LinkPropertyUpdated -= this.OnDelegateeLinkPropertyUpdated;
                    }
                    if (value != null)
                    {
                        value.Events[p.Key].LinkPropertyUpdated += this.OnDelegateeLinkPropertyUpdated;
                    }

                    // Setting Provider clears the property's cached delegatee, so it searches the
                    // new provider on the next read.
                    p.Value.Provider = value;
                    this.linkPropertyProviderEvents[p.Key].InvokeUpdate(p.Value, LinkPropertyUpdateFlags.All);
                }

                // Assigned last, because the loop above still needs the old delegatee to
                // unsubscribe from it.
                this.delegatee = value;
            }
        }

        public ILinkProperty FindLinkProperty(T link)
        {
            DelegatingLinkProperty<T> linkProp;
            // One wrapper per link, so repeated lookups return the same instance and listeners
            // stay attached.
            if (this.linkData.TryGetValue(link, out linkProp))
            {
                return linkProp;
            }

            // Nothing is cached while there is no delegatee, so a later lookup can still create
            // the wrapper once one is set.
            if (this.delegatee == null) { return null; }

            // Create a new link property object
            linkProp = new DelegatingLinkProperty<T>(link);
            linkProp.Provider = this.delegatee;
            this.linkData.Add(link, linkProp);
            this.delegatee.Events[link].LinkPropertyUpdated += this.OnDelegateeLinkPropertyUpdated;
            return linkProp;
        }

        public ILinkPropertyProviderEvents<T> Events
        {
            get { return this.linkPropertyProviderEvents; }
        }

        /// <summary>
        /// Forwards this provider's own wrapper instead of the delegatee's property, so listeners
        /// always see a stable object.
        /// </summary>
        private void OnDelegateeLinkPropertyUpdated(T link, ILinkProperty linkProperty, LinkPropertyUpdateFlags flags)
        {
            this.linkPropertyProviderEvents[link].InvokeUpdate(this.linkData[link], flags);
        }
    }
}
