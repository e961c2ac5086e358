/*
 * Forwards every Reporting service call to SecureDelegator, adding the SecurityCredentials that
 * OnInit stored. SecureDelegator must be set, and OnInit called, before any service call. Without
 * SecureDelegator a call throws NullReferenceException. Without OnInit the credentials passed on
 * are null. OnRegister, OnDispose and OnRelease are forwarded unchanged. Every method is virtual,
 * so a subclass can wrap a call and then invoke the base version to keep the forwarding.
 */
using System.Collections.Generic;
using System.Data;
using System.IO;
using TrackIt.Core.BOM.Reporting;
using TrackIt.Core.Credential;
using TrackIt.Core.DataAccess;

namespace TrackIt.Business.Reporting
{
    /// <summary>
    /// Stands in front of the secure delegator and hands each service call on to it with the credentials
    /// the component was initialized with. A deployment may name a subclass that overrides the calls it intercepts.
    /// </summary>
    public class ReportingInterceptor
    {
        /// <summary>
        /// Shared by every forwarding method. It is set only in OnInit and is null until then.
        /// </summary>
        private SecurityCredentials _credentials;

        /// <summary>
        /// Public setter, so the delegator is assigned from outside the class.
        /// </summary>
        public IReportingSecureDelegator SecureDelegator { get; set; }

        /// <summary>
        /// A reference-type cast throws InvalidCastException for any other type of initData. A null
        /// initData is stored as null.
        /// </summary>
        public virtual void OnInit(object initData)
        {
            // OnInit keeps the credentials here and, unlike the other lifecycle calls, does not
            // forward to the delegator.
            _credentials = (SecurityCredentials)initData;
        }

        /// <summary>
        /// The lifecycle calls take no credentials and pass straight through.
        /// </summary>
        public virtual void OnRegister()
        {
            SecureDelegator.OnRegister();
        }

        public virtual void OnDispose()
        {
            SecureDelegator.OnDispose();
        }

        public virtual void OnRelease()
        {
            SecureDelegator.OnRelease();
        }

        /// <summary>
        /// The delegator receives exactly the arguments given here, with the stored credentials put
        /// first.
        /// </summary>
        public virtual IReportConfig CreateReportConfig(ReportType type, ReportSource source, string key, string title, string owner)
        {
            return SecureDelegator.CreateReportConfig(_credentials, type, source, key, title, owner);
        }

        public virtual IReportConfig CreateReportConfig(ReportType type, ReportSource source, object reportDocument, string title, string owner)
        {
            return SecureDelegator.CreateReportConfig(_credentials, type, source, reportDocument, title, owner);
        }

        /// <summary>
        /// Each InitializeReportDocument overload forwards to the delegator overload with the same
        /// data parameter.
        /// </summary>
        public virtual void InitializeReportDocument(IReportConfig reportConfig, string sessionToken)
        {
            SecureDelegator.InitializeReportDocument(_credentials, reportConfig, sessionToken);
        }

        public virtual void InitializeReportDocument(IReportConfig reportConfig, DataSet reportData)
        {
            SecureDelegator.InitializeReportDocument(_credentials, reportConfig, reportData);
        }

        public virtual void InitializeReportDocument(IReportConfig reportConfig, IEnumerable<ReportTableQuery> tableQueries)
        {
            SecureDelegator.InitializeReportDocument(_credentials, reportConfig, tableQueries);
        }

        public virtual void InitializeReportDocument(IReportConfig reportConfig, IEnumerable<ReportTableQuery> tableQueries, DBSession session)
        {
            SecureDelegator.InitializeReportDocument(_credentials, reportConfig, tableQueries, session);
        }

        /// <summary>
        /// The UpdateReportData overloads forward the same way, each to its matching delegator
        /// overload.
        /// </summary>
        public virtual void UpdateReportData(IReportConfig reportConfig, DataSet reportData)
        {
            SecureDelegator.UpdateReportData(_credentials, reportConfig, reportData);
        }

        public virtual void UpdateReportData(IReportConfig reportConfig, IEnumerable<ReportTableQuery> tableQueries)
        {
            SecureDelegator.UpdateReportData(_credentials, reportConfig, tableQueries);
        }

        public virtual void UpdateReportData(IReportConfig reportConfig, IEnumerable<ReportTableQuery> tableQueries, DBSession session)
        {
            SecureDelegator.UpdateReportData(_credentials, reportConfig, tableQueries, session);
        }

        /// <summary>
        /// The out value is whatever the delegator assigns. It is passed straight back to the
        /// caller.
        /// </summary>
        public virtual bool IsValidReportFileName(string reportFileName, out string invalidNameCharacters)
        {
            return SecureDelegator.IsValidReportFileName(_credentials, reportFileName, out invalidNameCharacters);
        }

        /// <summary>
        /// reportContent is forwarded as the same array reference. It is not copied.
        /// </summary>
        public virtual void AddReport(string key, ReportSource source, byte[] reportContent)
        {
            SecureDelegator.AddReport(_credentials, key, source, reportContent);
        }

        public virtual void DeleteReport(string key, ReportSource source)
        {
            SecureDelegator.DeleteReport(_credentials, key, source);
        }

        public virtual void SaveReportToFile(string key, ReportSource source, string path)
        {
            SecureDelegator.SaveReportToFile(_credentials, key, source, path);
        }

        /// <summary>
        /// The registry returned is the delegator's, unchanged.
        /// </summary>
        public virtual ReportsRegistry CreateReportsRegistry()
        {
            return SecureDelegator.CreateReportsRegistry(_credentials);
        }

        /// <summary>
        /// Unlike the Reporting and delegator declarations, this method has no default for
        /// releaseResources, so callers must pass it.
        /// </summary>
        public virtual int GetReportParameterCount(IReportConfig reportConfig, bool releaseResources)
        {
            return SecureDelegator.GetReportParameterCount(_credentials, reportConfig, releaseResources);
        }

        /// <summary>
        /// filters and releaseResources have no defaults here. Both are passed on explicitly, so
        /// the delegator's defaults never apply to these calls.
        /// </summary>
        public virtual Stream CreateReport(ReportsRegistry reportsRegistry, string reportKey, ReportFilterFieldList filters, bool releaseResources)
        {
            return SecureDelegator.CreateReport(_credentials, reportsRegistry, reportKey, filters, releaseResources);
        }

        /// <summary>
        /// The caller's DBSession goes through unchanged, next to the stored credentials.
        /// </summary>
        public virtual ReportSchedule GetReportSchedule(DBSession session, object id)
        {
            return SecureDelegator.GetReportSchedule(_credentials, session, id);
        }

        public virtual void DeleteReportSchedule(DBSession session, ReportSchedule o)
        {
            SecureDelegator.DeleteReportSchedule(_credentials, session, o);
        }

        public virtual void PersistReportSchedule(DBSession session, ReportSchedule o)
        {
            SecureDelegator.PersistReportSchedule(_credentials, session, o);
        }

        /// <summary>
        /// Returns the delegator's collection as is.
        /// </summary>
        public virtual ReportScheduleCollection GetAllEnabledReportSchedules(DBSession session)
        {
            return SecureDelegator.GetAllEnabledReportSchedules(_credentials, session);
        }
    }
}
