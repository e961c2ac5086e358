using System.Collections.Generic;
using TrackIt.Business.Reporting.CrystalReportingImpl;
using TrackIt.Core.Configuration;

namespace TrackIt.Core.Localization
{
    /// <summary>
    /// Gives the localized label of a metadata id.
    /// </summary>
    public interface ILocalizer
    {
        bool IsValidMetadataId(int metadataId);
        string GetLabelLocalized(int metadataId);
    }

    public static class Localization
    {
        /// <summary>
        /// The localizer over the Labels section of TrackIt.config.
        /// </summary>
        public static ILocalizer GetDefaultLocalizer()
        {
            return new LabelsLocalizer(ConfigurationFactory.GetTrackItSection("Labels"));
        }

        /// <summary>
        /// Labels by the ids of the strings they localize. String hashes differ between processes,
        /// so the ids are computed when the labels are read.
        /// </summary>
        private sealed class LabelsLocalizer : ILocalizer
        {
            private readonly Dictionary<int, string> _labels = new Dictionary<int, string>();

            internal LabelsLocalizer(ConfigurationSection labels)
            {
                foreach (ConfigurationParameter label in labels.GetParameters().Values)
                {
                    _labels[ReportLocalizationHelper.GenerateIdForString(label.Name)] = label.Value;
                }
            }

            public bool IsValidMetadataId(int metadataId)
            {
                return _labels.ContainsKey(metadataId);
            }

            public string GetLabelLocalized(int metadataId)
            {
                return _labels[metadataId];
            }
        }
    }
}
