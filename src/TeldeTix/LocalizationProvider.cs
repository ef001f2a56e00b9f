using System;
using UnityEngine;

namespace TeldeTix
{
    /// <summary>
    /// Provides localization information.
    /// </summary>
    public sealed class LocalizationProvider : Singleton<LocalizationProvider>
    {
        /// <summary>
        /// Event that is thrown when the current language is changed.
        /// </summary>
        public static event Action CurrentLanguageChanged;

        /// <summary>
        /// Translation unit separator.
        /// </summary>
        private enum TranslationUnitSeparatorType
        {
            /// <summary>
            /// With a comment marker and a new line.
            /// </summary>
            NewLineComment = 0,

            /// <summary>
            /// With a new line character.
            /// </summary>
            BlankLine
        };

        /// <summary>
        /// Translation unit separator.
        /// </summary>
        private const TranslationUnitSeparatorType TranslationUnitSeparator = TranslationUnitSeparatorType.NewLineComment;

        /// <summary>
        /// Gets language resource information.
        /// </summary>
        /// <param name="language">System language.</param>
        /// <param name="resource">Application's resource information for language.</param>
        private void GetLanguageResource(string language,
                                         ref string resource)
        {
            // Matches only on the two-letter prefix with a hyphen, so a bare "en" or any other
            // language leaves the resource unchanged. The caller's value acts as the default.
            if (language.StartsWith("zh-"))
            {
                resource = "Localization/Chinese (CN)";
            }
            else if (language.StartsWith("en-"))
            {
                resource = "Localization/English (US)";
            }
            else if (language.StartsWith("ru-"))
            {
                resource = "Localization/Russian (RU)";
            }
        }

        /// <summary>
        /// Gets a localized string.
        /// </summary>
        /// <param name="key">Key to lookup.</param>
        /// <returns>Localized string.</returns>
        public static string GetLocalizedValue(string key)
        {
            // Returns the key unchanged, so callers see the key text itself for every lookup.
            return key;
        }
    }
}
