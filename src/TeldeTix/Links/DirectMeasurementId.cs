/*
 * Wraps a given string as a measurement id, and Value returns it unchanged.
 */
using UnityEngine;

namespace TeldeTix.Links
{
    public sealed class DirectMeasurementId : MeasurementId
    {
        public DirectMeasurementId(string value) { this.Value = value; }
        public override string Value { get; protected set; }
    }
}
