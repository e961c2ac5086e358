using System.Collections.ObjectModel;
using System.IO;

namespace TrackIt.Business.Reporting
{
    /// <summary>
    /// The report configurations known to the component, by report key.
    /// </summary>
    public abstract class ReportsRegistry : KeyedCollection<string, IReportConfig>
    {
        /// <summary>
        /// The key under which a report file is registered: its name without extension.
        /// </summary>
        public static string GetReportFileKey(string fileName)
        {
            return Path.GetFileNameWithoutExtension(fileName);
        }

        protected override string GetKeyForItem(IReportConfig item)
        {
            return item.ReportKey;
        }

        public abstract void Add(IReportConfig reportConfig, bool PersistChange);
        public abstract void Remove(string key, bool PersistChange);
        public abstract void Remove(IReportConfig reportConfig, bool PersistChange);
    }
}
