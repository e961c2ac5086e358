/*
 * Keeps a report registry whose changes can also be written to configuration. Each Add or Remove
 * first changes the in-memory registry. Only when PersistChange is true does it also save or
 * remove the same report in the root configuration section, through ReportsConfigurationHelper and
 * the manager given at construction.
 */
using System.Collections.Generic;

using TrackIt.Core.BOM.Reporting;
using TrackIt.Core.Configuration;
using TrackIt.Utility.Common;

namespace TrackIt.Business.Reporting.CrystalReportingImpl
{
    public class CrystalReportsRegistry : ReportsRegistry
    {
        private ConfigurationSection _rootSection;
        private ReportingConfigurationManager _manager;

        internal CrystalReportsRegistry(ConfigurationSection rootSection, ReportingConfigurationManager manager)
        {
            // Both constructor arguments are required and are checked for null before they are
            // stored.
            ValueUtility.AssertNotNullObject("rootSection", rootSection);
            ValueUtility.AssertNotNullObject("manager", manager);

            _rootSection = rootSection;
            _manager = manager;
        }

        public override void Add(IReportConfig reportConfig, bool PersistChange)
        {
            this.Add(reportConfig);
            if (PersistChange)
            {
                ReportsConfigurationHelper.SaveReport(_rootSection, _manager, reportConfig);
            }
        }

        public override void Remove(string key, bool PersistChange)
        {
            if (this.Contains(key))
            {
                // The owner has to be read before the in-memory removal, because afterwards the
                // entry is gone. An unknown key changes nothing and persists nothing.
                string ownerKey = this[key].Owner;
                this.Remove(key);
                if (PersistChange)
                {
                    ReportsConfigurationHelper.RemoveReport(_rootSection, _manager, key, ownerKey);
                }
            }
        }

        public override void Remove(IReportConfig reportConfig, bool PersistChange)
        {
            Remove(GetKeyForItem(reportConfig), PersistChange);
        }
    }
}
