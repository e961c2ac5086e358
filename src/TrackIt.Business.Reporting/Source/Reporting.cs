/*
 * Declares the Reporting component as an abstract base. Every service call, the Observer, the Host
 * and the Port are left to a concrete subclass. The component's lifecycle hooks, OnInit, OnReinit,
 * OnRegister, OnDispose and OnRelease, are declared abstract beside Dispose. Two static properties
 * give access to settings without an instance: a configuration manager, and the parsed
 * CustomReports.xml.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using TrackIt.Core.BOM.Reporting;
using TrackIt.Core.Configuration;
using TrackIt.Core.DataAccess;
using TrackIt.Framework.Component;

namespace TrackIt.Business.Reporting
{
    /// <summary>
    /// The Reporting component: report configurations, report documents, the reports registry,
    /// the stored report files and the report schedules.
    /// </summary>
    public abstract class Reporting : IDisposable
    {
        /// <summary>
        /// Category name under which the component's service calls are meant to be logged.
        /// </summary>
        public static readonly string ServiceLoggingCategory = "Reporting";

        /// <summary>
        /// Each read returns a new manager. ReportingConfigurationManager has no instance fields,
        /// so separate instances share nothing and differ in nothing.
        /// </summary>
        public static ReportingConfigurationManager ConfigurationManager
        {
            get { return new ReportingConfigurationManager(); }
        }

        /// <summary>
        /// The root section of CustomReports.xml as it stands.
        /// </summary>
        public static ConfigurationSection Configuration
        {
            // The file is read and parsed on every access, with nothing cached. A tree saved
            // through ReportingConfigurationManager.SaveConfiguration is seen by the next read.
            get { return ConfigurationSection.Load(ReportingConfigurationManager.CustomReportsFileName); }
        }

        /// <summary>
        /// Observer whose Pre and Post hooks are meant to bracket the service calls. Its type has
        /// empty hooks, so a subclass overrides only what it needs.
        /// </summary>
        public abstract AbstractReportingObserver Observer { get; set; }
        /// <summary>
        /// Host and Port are abstract with no default.
        /// </summary>
        public abstract string Host { get; set; }
        public abstract int Port { get; set; }

        public abstract IReportConfig CreateReportConfig(ReportType type, ReportSource source, string key, string title, string owner);
        public abstract IReportConfig CreateReportConfig(ReportType type, ReportSource source, object reportDocument, string title, string owner);
        public abstract void InitializeReportDocument(IReportConfig reportConfig, string sessionToken);
        public abstract void InitializeReportDocument(IReportConfig reportConfig, DataSet reportData);
        public abstract void InitializeReportDocument(IReportConfig reportConfig, IEnumerable<ReportTableQuery> tableQueries);
        public abstract void InitializeReportDocument(IReportConfig reportConfig, IEnumerable<ReportTableQuery> tableQueries, DBSession session);
        public abstract void UpdateReportData(IReportConfig reportConfig, DataSet reportData);
        public abstract void UpdateReportData(IReportConfig reportConfig, IEnumerable<ReportTableQuery> tableQueries);
        public abstract void UpdateReportData(IReportConfig reportConfig, IEnumerable<ReportTableQuery> tableQueries, DBSession session);
        public abstract bool IsValidReportFileName(string reportFileName, out string invalidNameCharacters);
        public abstract void AddReport(string key, ReportSource source, byte[] reportContent);
        public abstract void DeleteReport(string key, ReportSource source);
        public abstract void SaveReportToFile(string key, ReportSource source, string path);
        public abstract ReportsRegistry CreateReportsRegistry();
        /// <summary>
        /// C# takes default argument values from the declaration the call is compiled against. A
        /// caller through a Reporting reference therefore gets releaseResources true here, whatever
        /// an override declares.
        /// </summary>
        public abstract int GetReportParameterCount(IReportConfig reportConfig, bool releaseResources = true);
        /// <summary>
        /// Through a Reporting reference, an omitted filters argument is null and releaseResources
        /// is true.
        /// </summary>
        public abstract Stream CreateReport(ReportsRegistry reportsRegistry, string reportKey, ReportFilterFieldList filters = null, bool releaseResources = true);
        /// <summary>
        /// id is an object, unlike the int Id of ReportSchedule.
        /// </summary>
        public abstract ReportSchedule GetReportSchedule(DBSession session, object id);
        public abstract void DeleteReportSchedule(DBSession session, ReportSchedule o);
        public abstract void PersistReportSchedule(DBSession session, ReportSchedule o);
        public abstract ReportScheduleCollection GetAllEnabledReportSchedules(DBSession session);

        public abstract InstanceInformation GetInstanceInformation();

        /// <summary>
        /// initData is untyped here. Program passes SecurityCredentials, and
        /// ReportingInterceptor.OnInit casts its argument to that type.
        /// </summary>
        public abstract void OnInit(object initData);
        public abstract void OnReinit(object initData);
        public abstract void OnRegister();
        public abstract void OnDispose();
        public abstract void OnRelease();
        /// <summary>
        /// Dispose is abstract, so each subclass decides how IDisposable is met.
        /// </summary>
        public abstract void Dispose();
    }
}
