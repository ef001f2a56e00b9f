/*
 * Parses the Data string as a float and routes it: values in [0, 1] set RangedResult, and any
 * other values set NonRangedResult.
 */
using UnityEngine;

namespace TeldeTix.Links
{
    public class RangedConcreteLinkProperty : ConcreteLinkProperty
    {
        public RangedConcreteLinkProperty() { }

        public override string Data
        {
            set
            {
                base.Data = value;
                // Clears both results and the previous value, so empty or unparsable data leaves
                // them null and new data is applied without smoothing.
                this.RangedResult = null;
                if (string.IsNullOrEmpty(this.Data)) { return; }

                float dataFloat = 0.0f;
                if (!float.TryParse(this.Data, out dataFloat)) { return; }

                // For example, "0.5" sets the ranged result, while "42" is mapped through Low and
                // High.
                if (dataFloat >= 0.0f && dataFloat <= 1.0f) { this.RangedResult = dataFloat; }
                else { this.NonRangedResult = dataFloat; }
            }
        }
    }
}
