using TrackIt.Core.Localization;
using TrackIt.Utility.Common;
using Logging = TrackIt.Utility.Common.Logging;

namespace TrackIt.Business.Reporting.CrystalReportingImpl
{
    /// <summary>
    /// Reporting's internal class for localizing Reports and their objects.
    /// </summary>
    internal class ReportLocalizationHelper
    {
        /// <summary>
        /// Generate/Employ Metadata IDs for specified custom string which includes page header, page
        /// footer, field label, and group name.
        /// </summary>
        /// <param name="stringKey">String</param>
        /// <returns>Value of Metadata ID, a negative number, associated with specified string</returns>
        public static int GenerateIdForString(string stringKey)
        {
            // Metadata ID generated here will be zero or negative.
            // This algorithm will identity duplicate strings as identical because they generate the same hash code.
            int id = stringKey.Trim().ToUpper().GetHashCode();

            // Trim and ToUpper make " Title " and "TITLE" map to the same id. Negating a positive
            // int always fits, and zero and int.MinValue pass through unchanged, so the result is
            // never positive. A null key throws NullReferenceException.
            if (id > 0)
            {
                id = -id;
            }

            return id;
        }

        /// <summary>
        /// Localize Report's resource defined by specified key
        /// </summary>
        /// <param name="localizer">ILocalizer</param>
        /// <param name="resourceKey">Report's resource key</param>
        /// <returns>Report's resource localized for the specified language Id via the localizer</returns>
        public static string LocalizeReportResource(ILocalizer localizer, string resourceKey)
        {
            // recreate hashcode to get a negative metadataID
            string localizedString = null;

            // Lookups must normalize the key exactly as the id was generated, so they go through
            // GenerateIdForString rather than hashing on their own.
            int metadataID = GenerateIdForString(resourceKey);

            if (localizer.IsValidMetadataId(metadataID))
            {
                localizedString = localizer.GetLabelLocalized(metadataID);
            }
            else
            {
                // An unknown id gives null after logging, so callers must cope with a missing
                // localization.
                Logging.Log.Error("Unable to localize report resource '{0}' because metadataID {1} was not valid.", resourceKey, metadataID);
            }

            return localizedString;
        }
    }
}
