/*
 * Forwards the read-only members of ILinkProperty to the property that a provider finds for one
 * fixed link. It looks that property up lazily and reuses it until the provider is replaced. Every
 * member returns null while no provider is set, the link is null, or the provider finds nothing.
 */
namespace TeldeTix.Links
{
    public class DelegatingLinkProperty<T> : ILinkProperty
    {
        private ILinkPropertyProvider<T> provider;
        private readonly T link;
        private ILinkProperty delegatee;

        public DelegatingLinkProperty(T link) { this.link = link; }

        public ILinkProperty Delegatee
        {
            get
            {
                // Cache the delegatee unless it changes - then search for the new one
                if (this.delegatee != null) { return this.delegatee; }
                // With no provider or a null link, nothing is looked up and nothing is cached.
                if (this.provider == null || this.link == null) { return null; }

                // A null result is not cached, so the next read asks the provider again.
                this.delegatee = this.provider.FindLinkProperty(this.link);
                return this.delegatee;
            }
        }

        public virtual ILinkPropertyProvider<T> Provider
        {
            get { return this.provider; }
            set
            {
                this.provider = value;
                // Assigning the same provider again also forces a fresh lookup.
                this.delegatee = null; // clear out the last delegatee as it's by the old provider
            }
        }

        public virtual string Label
        {
            // Each getter reads Delegatee twice. Once the first read has cached a result, the
            // second returns the same object without another lookup.
            get { if (this.Delegatee == null) { return null; } return this.Delegatee.Label; }
        }

        public virtual string ShortLabel
        {
            get { if (this.Delegatee == null) { return null; } return this.Delegatee.ShortLabel; }
        }

        public virtual string Data
        {
            get { if (this.Delegatee == null) { return null; } return this.Delegatee.Data; }
        }

        public virtual float? RangedResult
        {
            get { if (this.Delegatee == null) { return null; } return this.Delegatee.RangedResult; }
        }

        public virtual float? NonRangedResult
        {
            get { if (this.Delegatee == null) { return null; } return this.Delegatee.NonRangedResult; }
        }
    }
}
