using System;
using UnityEngine;

namespace TeldeTix.Extensions
{
    /// <summary>
    /// A collection of extension methods that are helpful in this solution.
    /// </summary>
    public static class HelperExtensions
    {
        /// <summary>
        /// Determines if a value is an appropriate default value.
        /// </summary>
        /// <typeparam name="T">Struct type.</typeparam>
        /// <param name="value">Value to inspect</param>
        /// <returns>Returns true if the parameter value is the default value for this struct.</returns>
        public static bool IsDefault<T>(this T value) where T : struct
        {
            // Uses the type's own Equals. A Range whose bounds are within Epsilon of zero and
            // whose Type is Empty counts as default.
            return value.Equals(default(T));
        }
    }
}
