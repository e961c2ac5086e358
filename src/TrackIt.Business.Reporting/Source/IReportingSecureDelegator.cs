/*
 * Declares the Reporting service calls again, each with a SecurityCredentials argument put first.
 * ReportingInterceptor calls these methods, supplying the credentials it stored in OnInit, so an
 * implementation receives the caller's identity on every call. The remaining parameters match the
 * abstract methods of Reporting one for one.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using TrackIt.Core.BOM.Reporting;
using TrackIt.Core.Credential;
using TrackIt.Core.DataAccess;
using TrackIt.Framework.Component;

namespace TrackIt.Business.Reporting
{
    /// <summary>
    /// The secure side of the Reporting component: each service call carries the caller's credentials.
    /// </summary>
    public interface IReportingSecureDelegator : IComponentImpl, IDisposable
    {
        /// <summary>
        /// The key overload and the report document overload differ only in their fourth parameter.
        /// </summary>
        IReportConfig CreateReportConfig(SecurityCredentials credentials, ReportType type, ReportSource source, string key, string title, string owner);
        IReportConfig CreateReportConfig(SecurityCredentials credentials, ReportType type, ReportSource source, object reportDocument, string title, string owner);
        /// <summary>
        /// Four overloads differ in where the report's data comes from: a session token, a DataSet,
        /// table queries, or table queries on a given DBSession.
        /// </summary>
        void InitializeReportDocument(SecurityCredentials credentials, IReportConfig reportConfig, string sessionToken);
        void InitializeReportDocument(SecurityCredentials credentials, IReportConfig reportConfig, DataSet reportData);
        void InitializeReportDocument(SecurityCredentials credentials, IReportConfig reportConfig, IEnumerable<ReportTableQuery> tableQueries);
        void InitializeReportDocument(SecurityCredentials credentials, IReportConfig reportConfig, IEnumerable<ReportTableQuery> tableQueries, DBSession session);
        void UpdateReportData(SecurityCredentials credentials, IReportConfig reportConfig, DataSet reportData);
        void UpdateReportData(SecurityCredentials credentials, IReportConfig reportConfig, IEnumerable<ReportTableQuery> tableQueries);
        void UpdateReportData(SecurityCredentials credentials, IReportConfig reportConfig, IEnumerable<ReportTableQuery> tableQueries, DBSession session);
        /// <summary>
        /// invalidNameCharacters is an out parameter, so an implementation must assign it on every
        /// return path.
        /// </summary>
        bool IsValidReportFileName(SecurityCredentials credentials, string reportFileName, out string invalidNameCharacters);
        void AddReport(SecurityCredentials credentials, string key, ReportSource source, byte[] reportContent);
        void DeleteReport(SecurityCredentials credentials, string key, ReportSource source);
        void SaveReportToFile(SecurityCredentials credentials, string key, ReportSource source, string path);
        ReportsRegistry CreateReportsRegistry(SecurityCredentials credentials);
        /// <summary>
        /// The default of true applies only to callers who leave the argument out.
        /// ReportingInterceptor always passes it explicitly.
        /// </summary>
        int GetReportParameterCount(SecurityCredentials credentials, IReportConfig reportConfig, bool releaseResources = true);
        /// <summary>
        /// filters defaults to null and releaseResources to true. ReportingInterceptor passes both
        /// explicitly, so these defaults matter only to other callers.
        /// </summary>
        Stream CreateReport(SecurityCredentials credentials, ReportsRegistry reportsRegistry, string reportKey, ReportFilterFieldList filters = null, bool releaseResources = true);
        /// <summary>
        /// The schedule calls take the caller's DBSession alongside the credentials.
        /// </summary>
        ReportSchedule GetReportSchedule(SecurityCredentials credentials, DBSession session, object id);
        void DeleteReportSchedule(SecurityCredentials credentials, DBSession session, ReportSchedule o);
        void PersistReportSchedule(SecurityCredentials credentials, DBSession session, ReportSchedule o);
        ReportScheduleCollection GetAllEnabledReportSchedules(SecurityCredentials credentials, DBSession session);
        /// <summary>
        /// The only call here that takes no credentials.
        /// </summary>
        InstanceInformation GetInstanceInformation();
    }
}
