/*
 * Gives each Reporting service call an empty Pre and Post hook. Each hook takes the same
 * parameters as the matching abstract method of Reporting, without the credentials that the secure
 * delegator adds. A subclass overrides only the hooks it cares about and inherits empty bodies for
 * the rest. Overloads follow the service overloads one for one, so a hook is chosen by its
 * parameter types, not by its name alone.
 */
using System.Collections.Generic;
using System.Data;
using TrackIt.Core.BOM.Reporting;
using TrackIt.Core.DataAccess;

namespace TrackIt.Business.Reporting
{
    /// <summary>
    /// Observes the service calls of the Reporting component: a Pre and a Post method for each call,
    /// doing nothing, so that an observer overrides the ones it needs.
    /// </summary>
    public abstract class AbstractReportingObserver
    {
        /// <summary>
        /// Observes the overload that names its report by key.
        /// </summary>
        public virtual void PreCreateReportConfig(ReportType type, ReportSource source, string key, string title, string owner) { }
        public virtual void PostCreateReportConfig(ReportType type, ReportSource source, string key, string title, string owner) { }
        /// <summary>
        /// Observes the overload that is given an existing report document object instead of a key.
        /// </summary>
        public virtual void PreCreateReportConfig(ReportType type, ReportSource source, object reportDocument, string title, string owner) { }
        public virtual void PostCreateReportConfig(ReportType type, ReportSource source, object reportDocument, string title, string owner) { }
        /// <summary>
        /// The InitializeReportDocument hooks come in four overloads. Their data comes from a
        /// session token, a ready DataSet, table queries, or table queries run on a given
        /// DBSession.
        /// </summary>
        public virtual void PreInitializeReportDocument(IReportConfig reportConfig, string sessionToken) { }
        public virtual void PostInitializeReportDocument(IReportConfig reportConfig, string sessionToken) { }
        public virtual void PreInitializeReportDocument(IReportConfig reportConfig, DataSet reportData) { }
        public virtual void PostInitializeReportDocument(IReportConfig reportConfig, DataSet reportData) { }
        public virtual void PreInitializeReportDocument(IReportConfig reportConfig, IEnumerable<ReportTableQuery> tableQueries) { }
        public virtual void PostInitializeReportDocument(IReportConfig reportConfig, IEnumerable<ReportTableQuery> tableQueries) { }
        public virtual void PreInitializeReportDocument(IReportConfig reportConfig, IEnumerable<ReportTableQuery> tableQueries, DBSession session) { }
        public virtual void PostInitializeReportDocument(IReportConfig reportConfig, IEnumerable<ReportTableQuery> tableQueries, DBSession session) { }
        /// <summary>
        /// UpdateReportData has the same three data forms as InitializeReportDocument except the
        /// session token one.
        /// </summary>
        public virtual void PreUpdateReportData(IReportConfig reportConfig, DataSet reportData) { }
        public virtual void PostUpdateReportData(IReportConfig reportConfig, DataSet reportData) { }
        public virtual void PreUpdateReportData(IReportConfig reportConfig, IEnumerable<ReportTableQuery> tableQueries) { }
        public virtual void PostUpdateReportData(IReportConfig reportConfig, IEnumerable<ReportTableQuery> tableQueries) { }
        public virtual void PreUpdateReportData(IReportConfig reportConfig, IEnumerable<ReportTableQuery> tableQueries, DBSession session) { }
        public virtual void PostUpdateReportData(IReportConfig reportConfig, IEnumerable<ReportTableQuery> tableQueries, DBSession session) { }
        /// <summary>
        /// C# requires an out parameter to be assigned before the method returns, so these defaults
        /// set it to string.Empty. An override that does not call the base must assign it itself.
        /// </summary>
        public virtual void PreIsValidReportFileName(string reportFileName, out string invalidNameCharacters) { invalidNameCharacters = string.Empty; }
        public virtual void PostIsValidReportFileName(string reportFileName, out string invalidNameCharacters) { invalidNameCharacters = string.Empty; }
        /// <summary>
        /// Receives the report file's raw bytes as passed to AddReport. A hook that changes the
        /// array's contents would change them for the caller too, since arrays are passed by
        /// reference.
        /// </summary>
        public virtual void PreAddReport(string key, ReportSource source, byte[] reportContent) { }
        public virtual void PostAddReport(string key, ReportSource source, byte[] reportContent) { }
        public virtual void PreDeleteReport(string key, ReportSource source) { }
        public virtual void PostDeleteReport(string key, ReportSource source) { }
        public virtual void PreSaveReportToFile(string key, ReportSource source, string path) { }
        public virtual void PostSaveReportToFile(string key, ReportSource source, string path) { }
        public virtual void PreCreateReportsRegistry() { }
        public virtual void PostCreateReportsRegistry() { }
        /// <summary>
        /// releaseResources carries the same flag the service call got, so an observer can tell
        /// whether the call was asked to release the document's resources.
        /// </summary>
        public virtual void PreGetReportParameterCount(IReportConfig reportConfig, bool releaseResources) { }
        public virtual void PostGetReportParameterCount(IReportConfig reportConfig, bool releaseResources) { }
        /// <summary>
        /// filters may be null, since null is the default of the service call's filters parameter.
        /// </summary>
        public virtual void PreCreateReport(ReportsRegistry reportsRegistry, string reportKey, ReportFilterFieldList filters, bool releaseResources) { }
        public virtual void PostCreateReport(ReportsRegistry reportsRegistry, string reportKey, ReportFilterFieldList filters, bool releaseResources) { }
        /// <summary>
        /// The schedule hooks receive the DBSession that the caller supplied to the service call.
        /// id is an object, not the int Id of ReportSchedule.
        /// </summary>
        public virtual void PreGetReportSchedule(DBSession session, object id) { }
        public virtual void PostGetReportSchedule(DBSession session, object id) { }
        public virtual void PreDeleteReportSchedule(DBSession session, ReportSchedule o) { }
        public virtual void PostDeleteReportSchedule(DBSession session, ReportSchedule o) { }
        public virtual void PrePersistReportSchedule(DBSession session, ReportSchedule o) { }
        public virtual void PostPersistReportSchedule(DBSession session, ReportSchedule o) { }
        /// <summary>
        /// Last hook pair; it matches GetAllEnabledReportSchedules.
        /// </summary>
        public virtual void PreGetAllEnabledReportSchedules(DBSession session) { }
        public virtual void PostGetAllEnabledReportSchedules(DBSession session) { }
    }
}
