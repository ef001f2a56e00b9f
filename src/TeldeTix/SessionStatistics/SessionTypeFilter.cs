using System;

namespace TeldeTix.SessionStatistics
{
	/// <summary>
	/// Holds a session type and optional subtype; empty session type is normalised to null and
	/// rendered as "{ ERROR }".
	/// </summary>
	public struct SessionTypeFilter : IEquatable<SessionTypeFilter>
	{
		/// <summary>
		/// Session type
		/// </summary>
		public readonly string SessionType;

		/// <summary>
		/// Session subtype. Can be <c>null</c>, if <see cref="SessionType"/> is an "8A- based" session type
		/// </summary>
		public readonly string SessionSubtype;

		/// <summary>
		/// Built once in the constructor so ToString allocates nothing; default(SessionTypeFilter)
		/// leaves it null.
		/// </summary>
		public readonly string ToStringResult;

		/// <summary>
		/// Construct a new session type filter instance with just the session type.
		/// </summary>
		/// <param name="sessionType">Session type</param>
		public SessionTypeFilter(string sessionType)
		{
			this.SessionType = sessionType;
			this.SessionSubtype = null;

			if (SessionType == null)
			{
				ToStringResult = "{}";
				return;
			}

			// An empty type is stored as null, so this filter is IsEmpty and equals a null-type
			// filter, though its ToString differs.
			if (SessionType == String.Empty)
			{
				ToStringResult = "{ ERROR }";
				this.SessionType = null;
				return;
			}

			ToStringResult = string.Format ("{{ session type: {0} }}", SessionType);
		}

		/// <summary>
		/// Construct a new session type filter instance with both the session type and session subtype values.
		/// </summary>
		/// <remarks>If the supplied session type is one of the "8A- based" session types, the
		/// session subtype <em>must</em> be supplied</remarks>
		/// <param name="sessionType">Session type</param>
		/// <param name="sessionSubtype">Session subtype</param>
		public SessionTypeFilter (string sessionType, string sessionSubtype)
		{
			this.SessionType = sessionType;
			this.SessionSubtype = sessionSubtype;

			if (SessionType == null)
			{
				// A subtype without a type is dropped, keeping the rule that SessionSubtype is
				// non-null only when SessionType is.
				if (SessionSubtype != null)
				{
					ToStringResult = "{ ERROR }";
					this.SessionSubtype = null;
				}
				else
				{
					ToStringResult = "{}";
				}

				return;
			}

			if (SessionType == String.Empty)
			{
				ToStringResult = "{ ERROR }";
				this.SessionType = null;
				this.SessionSubtype = null;
				return;
			}

			// Example: ("Breath", null) gives "{ session type: Breath }"; ("Breath", "A") adds ",
			// session subtype: A".
			if (SessionSubtype == null)
			{
				ToStringResult = string.Format ("{{ session type: {0} }}", SessionType);
				return;
			}

			ToStringResult = string.Format ("{{ session type: {0}, session subtype: {1} }}", SessionType, SessionSubtype);
		}
		
		/// <summary>
		/// Gets whether the current filter instance contains both a session type and a session subtype
		/// </summary>
		/// <value><c>true</c> if this instance is full; otherwise, <c>false</c>.</value>
		public bool IsFull {
			// Relies on the constructor rule that a subtype never exists without a type.
			get {
				return SessionSubtype != null;
			}
		}

		/// <summary>
		/// Gets whether the current filter instance contains a session type but does not contains a session subtype
		/// </summary>
		/// <value><c>true</c> if this instance is partial; otherwise, <c>false</c>.</value>
		public bool IsPartial {
			get {
				return SessionType != null && SessionSubtype == null;
			}
		}

		/// <summary>
		/// Gets whether the current filter instance contains no session type
		/// </summary>
		/// <value><c>true</c> if this instance is empty; otherwise, <c>false</c>.</value>
		public bool IsEmpty {
			get {
				return SessionType == null;
			}
		}

		/// <summary>
		/// Equals
		/// </summary>
		public override bool Equals (object obj)
		{
			if (obj == null)
			{
				return false;
			}

			if (!(obj is SessionTypeFilter))
			{
				return false;
			}

			SessionTypeFilter p = (SessionTypeFilter)obj;

			return Equals (p);
		}

		/// <summary>
		/// Equals
		/// </summary>
		public bool Equals (SessionTypeFilter p)
		{
			// ToStringResult is not compared, so filters built from null and from an empty type
			// are equal.
			if (SessionType != p.SessionType)
			{
				return false;
			}

			if (SessionSubtype != p.SessionSubtype)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Generate a hashcode for the current instance
		/// </summary>
		public override int GetHashCode ()
		{
			// Type and subtype are XORed, so ("A","B") and ("B","A") collide; equal strings in
			// both would cancel to 0.
			int res = 0;
			if (SessionType != null)
			{
				res ^= SessionType.GetHashCode ();
			}

			if (SessionSubtype != null)
			{
				res ^= SessionSubtype.GetHashCode ();
			}

			return res;
		}

		/// <summary>
		/// Converts <see cref="SessionTypeFilter"/> to its <see cref="string"/> representation
		/// </summary>
		public override string ToString ()
		{
			return ToStringResult;
		}

		/// <summary>
		/// Equality operator
		/// </summary>
		public static bool operator == (SessionTypeFilter a, SessionTypeFilter b)
		{
			return a.Equals (b);
		}

		/// <summary>
		/// Inequality operator
		/// </summary>
		public static bool operator != (SessionTypeFilter a, SessionTypeFilter b)
		{
			return !a.Equals (b);
		}
	}
}
