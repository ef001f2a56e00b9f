/*
 * Describes a measurement by id, name, units, value range and flags, with value equality over all
 * of them. The fields are protected and exposed read-only, so subclasses fill them in their
 * constructors. MeasurementInfo carries the descriptive values as a settable struct.
 */
using Range = TeldeTix.Math.Range;
using System;
using TeldeTix.Data;
using static TeldeTix.Math;

namespace TeldeTix.Biofeedback {
	public class Measurement : IEquatable<Measurement> {
		#region Properties
		protected string id;
		protected string name;
		protected string units;
		protected string shortUnits;
		protected Range range;
		protected bool isSpectral;
		protected bool isActual;
		protected bool reverseRange;

		public string Id { get { return id; } }
		public string Name { get { return name; } }
		/// <summary>
		/// Null units read as empty, so null and empty units compare equal and hash the same.
		/// </summary>
		public string Units { get { return units ?? string.Empty; } }
		public string ShortUnits { get { return shortUnits ?? string.Empty; } }
		public Range Range { get { return range; } }
		public bool ReverseRange { get { return reverseRange; } }
		public bool IsSpectral { get { return isSpectral; } }
		public bool IsActual { get { return isActual; } }
		#endregion

		#region Methods
		public override bool Equals(object obj) {
			if (obj == null) {
				return false;
			}
			if (ReferenceEquals(this, obj)) {
				return true;
			}
			// An object of any other type becomes null through the cast and so compares unequal.
			return Equals(obj as Measurement);
		}

		public bool Equals(Measurement m) {
			if (m == null) {
				return false;
			}
			if (ReferenceEquals(this, m)) {
				return true;
			}

			return Id.Equals(m.Id)
				&& Name.Equals(m.Name)
				&& Units.Equals(m.Units)
				&& ShortUnits.Equals(m.ShortUnits)
				&& Range.Equals(m.Range)
				&& IsSpectral == m.IsSpectral
				&& IsActual == m.IsActual
				&& ReverseRange == m.ReverseRange;
		}

		/// <summary>
		/// Every field that Equals compares also feeds the XOR, so equal measurements get equal
		/// hashes.
		/// </summary>
		public override int GetHashCode() {
			return Id.GetHashCode() ^ Name.GetHashCode() ^ Units.GetHashCode() ^ ShortUnits.GetHashCode() ^ Range.GetHashCode()
				^ (IsSpectral ? 1 : 0) ^ (IsActual ? 1 : 0) ^ (ReverseRange ? 1 : 0);
		}
		#endregion
	}

	public struct MeasurementInfo {
		public string Id { get; set; }
		public string Name { get; set; }
		public string Units { get; set; }
		public string ShortUnits { get; set; }
		public Range Range { get; set; }
	}
}
