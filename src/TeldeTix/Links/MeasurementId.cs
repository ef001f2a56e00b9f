/*
 * Base for measurement ids, which convert to and from string. A null id converts to a null string,
 * and any string becomes a DirectMeasurementId.
 */
using UnityEngine;

namespace TeldeTix.Links
{
    public abstract class MeasurementId
    {
        public abstract string Value { get; protected set; }

        public static implicit operator string(MeasurementId m)
        {
            if (m == null) { return null; }
            return m.Value;
        }

        public static implicit operator MeasurementId(string id)
        {
            return new DirectMeasurementId(id);
        }
    }
}
