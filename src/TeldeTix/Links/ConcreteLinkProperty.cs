using UnityEngine;

namespace TeldeTix.Links
{
    public class ConcreteLinkProperty : ILinkProperty
    {
        private float? rangedResult;
        private float? nonRangedResult;

        public float? High;
        public float? Low;
        private string label;
        private string shortLabel;
        private bool reverse;

        public ConcreteLinkProperty() { }

        /// <summary>
        /// Each label falls back to the other, so setting only one fills both; empty strings are
        /// stored as null.
        /// </summary>
        public string Label
        {
            get { return (this.label ?? this.shortLabel); }
            set
            {
                if (string.IsNullOrEmpty(value)) { this.label = null; }
                else { this.label = value; }
            }
        }

        public string ShortLabel
        {
            get { return (this.shortLabel ?? this.label); }
            set
            {
                if (string.IsNullOrEmpty(value)) { this.shortLabel = null; }
                else { this.shortLabel = value; }
            }
        }

        public virtual string Data { get; set; }

        /// <summary>
        /// Defines the amount of smoothing to apply to this measurement with a suggested range of [1, ).
        /// A greater value most closely approximates infinity in the amount of smoothing.
        /// A value of one (1) results in no smoothing.
        /// A value less than one and greater than zero will just amplify the signal (rate of change) instead.
        /// A value of zero or less is invalid and results in NaN (not a number) for the ranged result.
        /// </summary>
        public float? SmoothAmount { get; set; }

        public LinkPropertyChangeType ChangeType { get; set; }

        public float? DefaultRangedResult { get; set; }
        public float? DefaultNonRangedResult { get; set; }

        /// <summary>
        /// Order: clamp to [0,1], reverse, square for Logarithmic, then smooth toward the previous
        /// value. For example 0.8 reversed is 0.2, and squared is 0.04.
        /// </summary>
        public float? RangedResult
        {
            get { return this.rangedResult; }
            set
            {
                if (value == null)
                {
                    this.rangedResult = null;
                    this.nonRangedResult = null;
                    return;
                }

                float rResult = Mathf.Clamp01(value.Value);
                if (this.reverse) { rResult = 1.0f - rResult; }
                // Squaring keeps the value in [0,1] but bends it downward, so 0.5 becomes 0.25.
                if (this.ChangeType == LinkPropertyChangeType.Logarithmic) { rResult *= rResult; }

                // Only smooth if we have a previous value to compare against
                if (this.SmoothAmount != null && this.rangedResult != null)
                {
                    rResult = ConcreteLinkProperty.Smooth(this.rangedResult.Value, rResult, this.SmoothAmount.Value);
                }
                this.rangedResult = rResult;

                if (this.High != null && this.Low != null)
                {
                    // Maps back to the Low..High scale; with Low=10, High=20 and ranged 0.25 this
                    // gives 12.5.
                    this.nonRangedResult = this.Low.Value + (this.rangedResult * (this.High.Value - this.Low.Value));
                }
                else { this.nonRangedResult = this.rangedResult; }
            }
        }

        public float? NonRangedResult
        {
            get { return this.nonRangedResult; }
            // Setting a null value clears both results.
            set
            {
                if (value == null)
                {
                    this.rangedResult = null;
                    this.nonRangedResult = null;
                    return;
                }

                this.nonRangedResult = value.Value;
                if (this.High != null && this.Low != null)
                {
                    // Divides by High minus Low, so High equal to Low gives infinity or NaN before
                    // the clamp.
                    float rResult = Mathf.Clamp01(
                        (this.nonRangedResult.Value - this.Low.Value) / (this.High.Value - this.Low.Value));
                    if (this.reverse) { rResult = 1.0f - rResult; }
                    if (this.ChangeType == LinkPropertyChangeType.Logarithmic) { rResult *= rResult; }

                    // Only smooth if we have a previous value to compare against
                    if (this.SmoothAmount != null && this.rangedResult != null)
                    {
                        rResult = ConcreteLinkProperty.Smooth(
                            this.rangedResult.Value, rResult, this.SmoothAmount.Value);
                    }
                    this.rangedResult = rResult;
                }
                else { this.rangedResult = null; }
            }
        }

        public bool Reverse
        {
            get { return this.reverse; }
            set
            {
                if (this.reverse == value) { return; }
                // The stored ranged value is flipped at once so it matches the new direction; the
                // non-ranged value is left as it was.
                if (this.rangedResult != null) { this.rangedResult = 1.0f - this.rangedResult; }
                this.reverse = value;
            }
        }

        /// <summary>
        /// Moves 1/smoothAmount of the way toward target; with smoothed 0.2, target 0.6 and amount
        /// 4 this gives 0.3.
        /// </summary>
        private static float Smooth(float smoothed, float target, float smoothAmount)
        {
            smoothed = smoothed + (((target) - smoothed) / smoothAmount);
            return smoothed;
        }

        /// <summary>
        /// Defaults are written straight to the fields, with no reverse, log curve or smoothing
        /// applied.
        /// </summary>
        public void SetDefault()
        {
            // Since we're clacluating from the non-ranged value to the ranged value, and the ranged from the non-ranged
            // value requires having the low and high set up, we must check for that first
            if (this.DefaultRangedResult == null && this.DefaultNonRangedResult == null)
            {
                this.rangedResult = null;
                this.nonRangedResult = null;
            }
            else if (this.DefaultNonRangedResult != null && this.High != null && this.Low != null)
            {
                this.rangedResult = Mathf.Clamp01(
                    (this.DefaultNonRangedResult.Value - this.Low.Value) / (this.High.Value - this.Low.Value));
                this.nonRangedResult = this.DefaultNonRangedResult;
            }
            else if (this.DefaultRangedResult == null)
            {
                this.rangedResult = null;
                this.nonRangedResult = null;
            }
            else
            {
                this.rangedResult = Mathf.Clamp01(this.DefaultRangedResult.Value);
                if (this.High != null && this.Low != null)
                {
                    nonRangedResult = this.Low.Value + (this.rangedResult * (this.High.Value - this.Low.Value));
                }
                else { this.nonRangedResult = this.rangedResult; }
            }
        }
    }
}
