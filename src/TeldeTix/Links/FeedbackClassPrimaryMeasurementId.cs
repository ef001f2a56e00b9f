/*
 * Resolves a measurement id lazily from a named feedback class. It takes that class's primary
 * measurement id from the client lookup and caches it.
 */
using UnityEngine;

namespace TeldeTix.Links
{
    public sealed class FeedbackClassPrimaryMeasurementId : MeasurementId
    {
        private string feedbackClassName;
        private string value;

        public FeedbackClassPrimaryMeasurementId(string feedbackClassName)
        {
            this.feedbackClassName = feedbackClassName;
        }

        public override string Value
        {
            get
            {
                // Only a non-empty result is cached; null or empty means the lookup repeats on the
                // next read.
                if (!string.IsNullOrEmpty(this.value)) { return this.value; }

                FeedbackClass fbClass = SVClient.instance.FindFeedbackClass(this.feedbackClassName);
                if (fbClass != null) { this.value = fbClass.PrimaryMeasurementID; }

                return this.value;
            }

            // The setter discards its value, so the id cannot be assigned directly.
            protected set { } // Only the getter is relevant for this subclass
        }


    }
}
