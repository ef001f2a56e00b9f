using System;
using System.Linq;

namespace TeldeTix.Localization
{
	/// <summary>Human-readable string backed by a key in the localization lookup that must be used if the text is ever shown to a user.</summary>
	public struct String : IEquatable<String>
	{
		/// <summary>Create a new localized string from its raw, unlocalized value, along with its localized value if available.</summary>
		/// <param name="rawValue">Raw, unlocalized value that may be used as a key into the localization system.</param>
		private String(string rawValue)
		{
			RawValue = rawValue;
			// The localized value is looked up only once, when the string is made, so a later
			// language change does not update an existing instance.
			LocalizedValue = !string.IsNullOrEmpty(rawValue) ? LocalizationProvider.GetLocalizedValue(rawValue) : rawValue;
		}

		/// <summary>Checks whether the given object equals this instance.</summary>
		/// <param name="obj">Object to compare against this instance.</param>
		/// <returns> True if obj equals this instance, false otherwise.</returns>
		public override bool Equals(object obj)
		{
			if (obj == null) return false;
			if (!(obj is String)) return false;
			
			String str = (String)obj;
			return Equals(str);
		}

		/// <summary>Checks whether the given string equals this instance.</summary>
		/// <param name="other">String to compare against this instance.</param>
		/// <returns> True if other equals this instance, false otherwise.</returns>
		public bool Equals(String other)
		{
			// Equality and hashing use only RawValue, so two instances made under different
			// languages still compare equal.
			if (object.ReferenceEquals(other.RawValue, RawValue)) return true;
			// Reached only when the references differ, so a null RawValue here means the other is
			// not null.
			if (RawValue == null) return false;
			return RawValue.Equals(other.RawValue);
		}
		
		public override int GetHashCode()
		{
			return RawValue == null ? 0 : RawValue.GetHashCode();
		}
		
		public override string ToString()
		{
			// With a null RawValue this falls back to the default struct text, never null.
			return RawValue != null ? RawValue.ToString() : base.ToString();
		}

		/// <summary>Create a new localized string.</summary>
		/// <param name="rawValue">Raw value to wrap in localized string.</param>
		/// <returns>Localized string</returns>
		public static implicit operator String(string rawValue)
		{
			return new String(rawValue);
		}

		/// <summary>Check two strings for equality.</summary>
		/// <param name="first">First string to check.</param>
		/// <param name="second">Second string to check.</param>
		/// <returns>True if strings are equal, otherwise false.</returns>
		public static bool operator ==(String first, String second)
		{
			return first.Equals(second);
		}

		/// <summary>Check two strings for inequality.</summary>
		/// <param name="first">First string to check.</param>
		/// <param name="second">Second string to check.</param>
		/// <returns>True if strings are not equal, otherwise false.</returns>
		public static bool operator !=(String first, String second)
		{
			return !first.Equals(second);
		}

		public readonly string RawValue;
		public readonly string LocalizedValue;
	}
}
