/*
 * Adapts an enumerator over name-to-provider pairs into one that yields registry entries,
 * forwarding movement, reset and disposal to the wrapped enumerator.
 */
using System.Collections.Generic;

using UnityEngine;

namespace TeldeTix.Links
{
	public class LinkPropertyProviderRegistryEnumerator<T> : IEnumerator<LinkPropertyProviderRegistryEntry<T>>
	{
		public LinkPropertyProviderRegistryEnumerator(System.Collections.Generic.IEnumerator<KeyValuePair<string, ConcreteLinkPropertyProvider<T>>> wrappedEnumerator)
		{
			this.wrappedEnumerator = wrappedEnumerator;
		}
		
		object System.Collections.IEnumerator.Current
		{
			get { return this.Current; }
		}

		public LinkPropertyProviderRegistryEntry<T> Current
		{
			get
			{
				var current = wrappedEnumerator.Current;
				// A new entry is built on every read of Current, with the pair's key as
				// FeedbackClassName, so it reflects the wrapped enumerator's position at that
				// moment.
				return new LinkPropertyProviderRegistryEntry<T>() {FeedbackClassName = current.Key, LinkPropertyProvider = current.Value};
			}
		}
		
		public void Dispose()
		{
			wrappedEnumerator.Dispose();
		}

		public bool MoveNext()
		{
			return wrappedEnumerator.MoveNext();
		}

		public void Reset()
		{
			wrappedEnumerator.Reset();
		}
		
		private readonly IEnumerator<KeyValuePair<string, ConcreteLinkPropertyProvider<T>>> wrappedEnumerator;
	}
}
