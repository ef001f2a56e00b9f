using System;
using UnityEngine;

namespace TeldeTix.Links
{
    public struct LinkPropertyConfigurationSettings
    {
        /// <summary>
        /// Copies every setting field by field; reference values such as MeasurementId and
        /// DataFormatter are shared, not cloned.
        /// </summary>
        public LinkPropertyConfigurationSettings(LinkPropertyConfigurationSettings other) : this()
        {
            this.MeasurementId = other.MeasurementId;
            this.LabelText = other.LabelText;
            this.ShortLabelText = other.ShortLabelText;
            this.DataFormatter = other.DataFormatter;
            this.Reverse = other.Reverse;
            this.SmoothAmount = other.SmoothAmount;
            this.ChangeType = other.ChangeType;
            this.DefaultRangedResult = other.DefaultRangedResult;
            this.DefaultNonRangedResult = other.DefaultNonRangedResult;
        }

        public MeasurementId MeasurementId { get; set; }
        public string LabelText { get; set; }
        public string ShortLabelText { get; set; }
        public Func<float, string> DataFormatter { get; set; }
        public bool Reverse { get; set; }
        /// <summary>
        /// Defines the amount of smoothing to apply to this measurement with a suggested range of [1, ).
        /// A greater value most closely approximates infinity in the amount of smoothing.
        /// A value of one (1) results in no smoothing.
        /// A value less than one and greater than zero will just amplify the signal (rate of change) instead.
        /// A value of zero or less is invalid and results in NaN (not a number).
        /// </summary>
        public float? SmoothAmount { get; set; }
        public LinkPropertyChangeType ChangeType { get; set; }
        public float? DefaultRangedResult { get; set; }
        public float? DefaultNonRangedResult { get; set; }
    }
}
