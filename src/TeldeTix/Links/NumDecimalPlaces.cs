/*
 * Wraps a decimal-place count that the formatter selector reads; it also converts implicitly to
 * int.
 */
using UnityEngine;

namespace TeldeTix.Links
{
    public struct NumDecimalPlaces
    {
        public readonly int Value;

        public NumDecimalPlaces(int value) { this.Value = value; }

        public static implicit operator int(NumDecimalPlaces n) { return n.Value; }
    }
}
