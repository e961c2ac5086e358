using TrackIt.Core.Configuration;
using TrackIt.Framework.ErrorHandling;

namespace TrackIt.Business.Reporting.CrystalReportingImpl
{
  /// <summary>
  /// This class is a helper class meant to wrap all the configuration management operation handled in the context of report management.
  /// </summary>
  internal class ReportsConfigurationHelper
  {
    #region CustomReports.xml Tags Constants

    /// <summary>
    /// This constant holds the name of the xml tags that contains the configuration section.
    /// </summary>
    public const string ConfigurationElementName = "configuration";

    /// <summary>
    /// This constant holds the name of the xml tags that contains the subsection configuration.
    /// </summary>
    public const string SectionElementName = "section";

    /// <summary>
    /// This constant holds the name of the xml tags that contains a specific report info.
    /// </summary>
    public const string ReportElementName = "report";

    /// <summary>
    /// This constant holds the name of the reports section supported by the CrystalReporting system.
    /// </summary>
    public const string ReportsSectionName = "reports";

    /// <summary>
    /// This constant holds the name of the user reports section supported by the CrystalReporting system.
    /// </summary>
    public const string UserReportsSectionName = "CustomReports";

    /// <summary>
    /// This constant holds the name of the xml attributes containing the name value.
    /// </summary>
    public const string NameAttribute = "name";

    /// <summary>
    /// This constant holds the name of the xml attributes containing the file name value.
    /// </summary>
    public const string FilenameAttribute = "filename";

    /// <summary>
    /// This constant holds the name of the xml attributes containing the report title value.
    /// </summary>
    public const string ReportTitleAttribute = "reportTitle";

    /// <summary>
    /// This constant holds the name of the xml attributes containing the type of the report value.
    /// </summary>
    public const string ReportTypeAttribute = "reportType";

    /// <summary>
    /// This constant holds the name of the xml attributes containing the source of the report value.
    /// </summary>
    public const string ReportSourceAttribute = "reportSource";

    /// <summary>
    /// This constant holds the name of the xml attributes containing the flag meant to determined
    /// if a report is localizable value.
    /// </summary>
    public const string IsLocalizableAttribute = "isLocalizable";

    /// <summary>
    /// This constant holds the name of the xml attributes containing query string value.
    /// </summary>
    public const string QueryStringAttribute = "queryString";

    /// <summary>
    /// This constant holds the name of the xml attributes containing table list value.
    /// </summary>
    public const string TableListAttribute = "tableList";

    /// <summary>
    /// This constant holds the name of the xml attributes containing the flag meant to know if a report uses row level security value.
    /// </summary>
    public const string UsesRowLevelSecurityAttribute = "securityEnabled";

    /// <summary>
    /// This constant holds the name of the xml attributes containing the flag meant to know if a report support grid filter value.
    /// </summary>
    public const string SupportsGridFilter = "supportsGridFilter";

    /// <summary>
    /// This constant holds the name of the xml attributes containing the flag meant to know if a report uses column mapping value.
    /// </summary>
    public const string UsesColumnMapping = "usesColumnMapping";

    #endregion

    /// <summary>
    /// This method creates a subsection and attaches it to a parent section.
    /// </summary>
    /// <param name="parentSection">A reference to the parent section</param>
    /// <param name="sectionName">The name of the child section</param>
    /// <returns>A reference to the created configuration section</returns>
    internal static ConfigurationSection CreateSubsection(ConfigurationSection parentSection, string sectionName)
    {
      // The child path is the parent's path plus "/" plus the name, so a parent at "root" and the
      // name "reports" give "root/reports". The child is part of the tree only after SetSubsection
      // attaches it.
      ConfigurationSection child = new ConfigurationSection(sectionName, parentSection.Path + "/" + sectionName, parentSection);
      parentSection.SetSubsection(child);
      return child;
    }

    /// <summary>
    /// This method Saves a report to the configuration file, and initializes all the required parameters.
    /// </summary>
    /// <param name="rootSection">A reference to the configuration root section</param>
    /// <param name="manager">A reference to a reporting configuration manager</param>
    /// <param name="reportConfig">A reference to a report config to be saved in the configuration file</param>
    internal static void SaveReport(ConfigurationSection rootSection, ReportingConfigurationManager manager, IReportConfig reportConfig)
    {
      // The parameter is named by the derived file key, while the raw ReportKey goes into the
      // filename attribute. RemoveReport derives the same key, and GetReportKeyFromParameter reads
      // the raw key back, so both sides must use the same derivation.
      string reportFileKey = ReportsRegistry.GetReportFileKey(reportConfig.ReportKey);

      // The reports and owner sections are created on first use, so the first report saved for a
      // new owner needs no prior setup.
      ConfigurationSection reportsSection = rootSection.GetSubsection(ReportsSectionName);
      if (reportsSection == null)
      {
        reportsSection = ReportsConfigurationHelper.CreateSubsection(rootSection, ReportsConfigurationHelper.ReportsSectionName);
      }
      ConfigurationSection customReportsSection = reportsSection.GetSubsection(reportConfig.Owner);
      if (customReportsSection == null)
      {
        customReportsSection = ReportsConfigurationHelper.CreateSubsection(reportsSection, reportConfig.Owner);
      }

      ConfigurationParametersDictionary customReports = customReportsSection.GetParameters();
      // Duplicates are checked only inside this owner's section, so the same key under another
      // owner is accepted. The check runs before any attribute is written, which means a rejected
      // save leaves this section's parameters as they were.
      if (customReports.ContainsKey(reportFileKey))
      {
        throw new ReportingException(ReportingErrorCode.ReportKeyAlreadyExists);
      }

      // The parameter value stays empty. Every report setting lives in its attributes.
      customReportsSection.SetParameterValue(reportFileKey, "");
      customReportsSection.SetParameterAttributeValue(reportFileKey, ReportsConfigurationHelper.FilenameAttribute, reportConfig.ReportKey);
      customReportsSection.SetParameterAttributeValue(reportFileKey, ReportsConfigurationHelper.ReportTitleAttribute, reportConfig.NonLocalizedTitle);
      // Enum values are stored by their ToString names and read back with Enum.Parse. Renaming a
      // ReportType or ReportSource member would make already saved entries fail to parse.
      customReportsSection.SetParameterAttributeValue(reportFileKey, ReportsConfigurationHelper.ReportTypeAttribute, reportConfig.ReportType.ToString());
      customReportsSection.SetParameterAttributeValue(reportFileKey, ReportsConfigurationHelper.ReportSourceAttribute, reportConfig.ReportSource.ToString());
      // Booleans are written as "True" or "False" and read back with bool.Parse, which ignores
      // case. Any other text makes the getters below throw.
      customReportsSection.SetParameterAttributeValue(reportFileKey, ReportsConfigurationHelper.UsesRowLevelSecurityAttribute, reportConfig.UsesRowLevelSecurity.ToString());
      customReportsSection.SetParameterAttributeValue(reportFileKey, ReportsConfigurationHelper.IsLocalizableAttribute, reportConfig.IsLocalizable.ToString());
      customReportsSection.SetParameterAttributeValue(reportFileKey, ReportsConfigurationHelper.SupportsGridFilter, reportConfig.SupportsGridFilter.ToString());
      customReportsSection.SetParameterAttributeValue(reportFileKey, ReportsConfigurationHelper.UsesColumnMapping, reportConfig.UsesColumnMapping.ToString());

      //Setting Attributes specific to SQLReports
      if (reportConfig.ReportType == ReportType.ResultSet)
      {
        // Only ResultSet reports get the query and table list attributes. For other types,
        // GetReportQuery and GetTableList read attributes this method never wrote.
        customReportsSection.SetParameterAttributeValue(reportFileKey, ReportsConfigurationHelper.QueryStringAttribute, reportConfig.ReportTableQueries.GetQueriesAsBatch());
        customReportsSection.SetParameterAttributeValue(reportFileKey, ReportsConfigurationHelper.TableListAttribute, reportConfig.ReportTableQueries.GetTableNamesAsBatch());
      }


      // The whole root section is written in one call, after every attribute is set.
      manager.SaveConfiguration(rootSection);
    }

    /// <summary>
    /// This method removes a report from the configuration and apply the changes to the file.
    /// </summary>
    /// <param name="rootSection">A reference to the root of the configuration sections tree</param>
    /// <param name="manager">A reference to a reporting configuration manager</param>
    /// <param name="key">The key corresponding to the report to be removed</param>
    /// <param name="owner">the owner of the report to be removed</param>
    internal static void RemoveReport(ConfigurationSection rootSection, ReportingConfigurationManager manager, string key, string owner)
    {
      string reportFileKey = ReportsRegistry.GetReportFileKey(key);
      ConfigurationSection reportsSection = rootSection.GetSubsection(ReportsSectionName);
      // When there is no reports section at all, nothing is deleted and no exception is raised.
      // Only a missing owner section reports ReportNotFoundInConfiguration.
      if (reportsSection != null)
      {
        ConfigurationSection userReports = reportsSection.GetSubsection(owner);
        if (userReports != null)
        {
          userReports.DeleteParameter(reportFileKey);
        }
        else
        {
          throw new ReportingException(ReportingErrorCode.ReportNotFoundInConfiguration);
        }
      }
      
      // The configuration is saved even when nothing was removed.
      manager.SaveConfiguration(rootSection);
    }

    /// <summary>
    /// This method gets the reports section from the root of the configuration tree.
    /// </summary>
    /// <param name="rootSection">A reference to the root of the configuration section tree</param>
    /// <returns>A reference to the reports section</returns>
    internal static ConfigurationSection GetReportsSection(ConfigurationSection rootSection)
    {
      // The result is null when no reports section exists yet, the same case SaveReport and
      // RemoveReport test for.
      return rootSection.GetSubsection(ReportsSectionName);
    }

    /// <summary>
    /// This method gets the report type associated to a report.
    /// </summary>
    /// <param name="reportParam">A reference to the report parameter</param>
    /// <returns>The type of the report that the report parameter is associated to</returns>
    internal static ReportType GetReportTypeFromParameter(ConfigurationParameter reportParam)
    {
      // Enum.Parse is case-sensitive here and throws on a name that is not a ReportType member. It
      // also accepts a numeric string.
      return (ReportType)System.Enum.Parse(typeof(ReportType), reportParam.GetAttributeValue(ReportsConfigurationHelper.ReportTypeAttribute));
    }

    /// <summary>
    /// This method gets the report source associated to a report.
    /// </summary>
    /// <param name="reportParam">A reference to the report parameter</param>
    /// <returns>The source of the report that the report parameter is associated to</returns>
    internal static ReportSource GetReportSourceFromParameter(ConfigurationParameter reportParam)
    {
      return (ReportSource)System.Enum.Parse(typeof(ReportSource), reportParam.GetAttributeValue(ReportsConfigurationHelper.ReportSourceAttribute));
    }

    /// <summary>
    /// This method gets the report title associated to a report.
    /// </summary>
    /// <param name="reportParam">A reference to the report parameter</param>
    /// <returns>The title of the report that the report parameter is associated to</returns>
    internal static string GetReportTitleFromParameter(ConfigurationParameter reportParam)
    {
      return reportParam.GetAttributeValue(ReportsConfigurationHelper.ReportTitleAttribute);
    }

    /// <summary>
    /// This method gets the report key associated to a report.
    /// </summary>
    /// <param name="reportParam">A reference to the report parameter</param>
    /// <returns>The key of the report that the report parameter is associated to</returns>
    internal static string GetReportKeyFromParameter(ConfigurationParameter reportParam)
    {
      // This returns the raw report key, not the derived file key used as the parameter name.
      return reportParam.GetAttributeValue(ReportsConfigurationHelper.FilenameAttribute);
    }

    /// <summary>
    /// This method gets the query string associated to a report.
    /// </summary>
    /// <param name="reportParam">A reference to the report parameter</param>
    /// <returns>The query string of the report that the report parameter is associated to</returns>
    internal static string GetReportQuery(ConfigurationParameter reportParam)
    {
      return reportParam.GetAttributeValue(ReportsConfigurationHelper.QueryStringAttribute);
    }

    /// <summary>
    /// This method gets the table list associated to a report.
    /// </summary>
    /// <param name="reportParam">A reference to the report parameter</param>
    /// <returns>The table list of the report that the report parameter is associated to</returns>
    internal static string GetTableList(ConfigurationParameter reportParam)
    {
      return reportParam.GetAttributeValue(ReportsConfigurationHelper.TableListAttribute);
    }

    /// <summary>
    /// This method checks if a report is localizable.
    /// </summary>
    /// <param name="reportParam">A reference to the report parameter</param>
    /// <returns>true if the report that the param is associated to is localizable, false otherwise</returns>
    internal static bool GetReportIsLocalizableFromParameter(ConfigurationParameter reportParam)
    {
      // A value other than "true" or "false" (in any case) makes bool.Parse throw rather than fall
      // back to false.
      return bool.Parse(reportParam.GetAttributeValue(ReportsConfigurationHelper.IsLocalizableAttribute));
    }

    /// <summary>
    /// This method checks if a report uses column mapping (to a report parameter)
    /// </summary>
    /// <param name="reportParam">A reference to the report parameter</param>
    /// <returns>true if the report that the param is associated to uses column mapping, false otherwise</returns>
    internal static bool GetReportUsesColumnMappingFromParameter(ConfigurationParameter reportParam)
    {
      return bool.Parse(reportParam.GetAttributeValue(ReportsConfigurationHelper.UsesColumnMapping));
    }


    /// <summary>
    /// This method checks if a report supports grid filter (to a report parameter)
    /// </summary>
    /// <param name="reportParam">A reference to the report parameter</param>
    /// <returns>true if the report that the param is associated to supports grid filter, false otherwise</returns>
    internal static bool GetReportSupportsGridFilterFromParameter(ConfigurationParameter reportParam)
    {
      return bool.Parse(reportParam.GetAttributeValue(ReportsConfigurationHelper.SupportsGridFilter));
    }

    /// <summary>
    /// This method checks if a report supports row level security (to a report parameter)
    /// </summary>
    /// <param name="reportParam">A reference to the report parameter</param>
    /// <returns>true if the report that the param is associated to supports row level security, false otherwise</returns>
    internal static bool GetReportUsesRowLevelSecurityFromParameter(ConfigurationParameter reportParam)
    {
      return bool.Parse(reportParam.GetAttributeValue(ReportsConfigurationHelper.UsesRowLevelSecurityAttribute));
    }
  }
}
