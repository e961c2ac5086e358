/*
 * Wraps a CrystalReportingImpl so that each reporting call runs under the caller's
 * SecurityCredentials. Every credentialed method puts the credentials into the wrapped instance's
 * context, forwards the remaining arguments unchanged, and removes the credentials in a finally
 * block, so set, call and remove always happen in that order. GetInstanceInformation and the
 * lifecycle hooks pass straight through without credentials. Disposal shuts down the wrapped
 * instance only when its creation strategy is NonShared, then drops the reference, after which the
 * lifecycle hooks do nothing.
 */
using System;
using System.Data;
using System.IO;

using TrackIt.Core.BOM.Reporting;
using TrackIt.Core.Credential;
using TrackIt.Core.DataAccess;
using TrackIt.Core.Security;
using TrackIt.Framework.Component;
using TrackIt.Utility.Common;

using System.Collections.Generic;

namespace TrackIt.Business.Reporting.CrystalReportingImpl
{
#region Secure Delegator

    /// <summary>
    /// Sealed delegator implementing IReportingSecureDelegator. The DebuggerNonUserCode attribute
    /// makes the debugger step over these wrappers into the real implementation when Just My Code
    /// is on.
    /// </summary>
    [System.Diagnostics.DebuggerNonUserCode]
    internal sealed class ReportingSecure : IReportingSecureDelegator, IDisposable
    {
        /// <summary>
        /// The wrapped implementation, which holds the credential context every call depends on.
        /// Dispose sets it to null. The lifecycle hooks check for that, but the credentialed
        /// methods dereference it without a check, so they must not be called after Dispose.
        /// </summary>
        private CrystalReportingImpl impl;

        /// <summary>
        /// Stores the given instance as is, with no null check. Whether this wrapper later shuts it
        /// down depends on the instance's CreationStrategyType when Dispose runs.
        /// </summary>
        internal ReportingSecure(CrystalReportingImpl impl)
        {
            this.impl = impl;
        }

        /// <summary>
        /// Builds a report config identified by a key, with the caller's credentials in effect
        /// while the implementation resolves it.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        public IReportConfig CreateReportConfig(SecurityCredentials credentials, ReportType type, ReportSource source, string key, string title, string owner)
        {
            try
            {
                // Credentials are set before the call so the implementation sees the caller's
                // identity for the whole operation.
                this.impl.SetClientCredentialsInContext(credentials);
                return this.impl.CreateReportConfig(type, source, key, title, owner);
            }
            finally
            {
                // Runs whether the call returns or throws. Without it, the credentials would stay
                // in the context and apply to later calls that pass different or no credentials.
                this.impl.RemoveClientCredentialsFromContext();
            }
        }

        /// <summary>
        /// Same as the key-based overload, but starts from an already loaded report document object
        /// instead of a key.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        public IReportConfig CreateReportConfig(SecurityCredentials credentials, ReportType type, ReportSource source, Object reportDocument, string title, string owner)
        {
            try
            {
                this.impl.SetClientCredentialsInContext(credentials);
                return this.impl.CreateReportConfig(type, source, reportDocument, title, owner);
            }
            finally
            {
                this.impl.RemoveClientCredentialsFromContext();
            }
        }

        /// <summary>
        /// The InitializeReportDocument overloads differ only in where the report's data comes
        /// from: a session token, a ready DataSet, table queries, or table queries run on an
        /// explicit DBSession.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        public void InitializeReportDocument(SecurityCredentials credentials, IReportConfig reportConfig, string sessionToken)
        {
            try
            {
                this.impl.SetClientCredentialsInContext(credentials);
                this.impl.InitializeReportDocument(reportConfig, sessionToken);
            }
            finally
            {
                this.impl.RemoveClientCredentialsFromContext();
            }
        }

        [System.Diagnostics.DebuggerNonUserCode]
        public void InitializeReportDocument(SecurityCredentials credentials, IReportConfig reportConfig, DataSet reportData)
        {
            try
            {
                this.impl.SetClientCredentialsInContext(credentials);
                this.impl.InitializeReportDocument(reportConfig, reportData);
            }
            finally
            {
                this.impl.RemoveClientCredentialsFromContext();
            }
        }

        [System.Diagnostics.DebuggerNonUserCode]
        public void InitializeReportDocument(SecurityCredentials credentials, IReportConfig reportConfig, IEnumerable<ReportTableQuery> tableQueries)
        {
            try
            {
                this.impl.SetClientCredentialsInContext(credentials);
                this.impl.InitializeReportDocument(reportConfig, tableQueries);
            }
            finally
            {
                this.impl.RemoveClientCredentialsFromContext();
            }
        }

        /// <summary>
        /// The session is passed through unchanged. This wrapper neither opens nor closes it.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        public void InitializeReportDocument(SecurityCredentials credentials, IReportConfig reportConfig, IEnumerable<ReportTableQuery> tableQueries, TrackIt.Core.DataAccess.DBSession session)
        {
            try
            {
                this.impl.SetClientCredentialsInContext(credentials);
                this.impl.InitializeReportDocument(reportConfig, tableQueries, session);
            }
            finally
            {
                this.impl.RemoveClientCredentialsFromContext();
            }
        }


        /// <summary>
        /// The UpdateReportData overloads mirror the InitializeReportDocument data sources, apart
        /// from the session token, and use the same credential handling.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        public void UpdateReportData(SecurityCredentials credentials, IReportConfig reportConfig, DataSet reportData)
        {
            try
            {
                this.impl.SetClientCredentialsInContext(credentials);
                this.impl.UpdateReportData(reportConfig, reportData);
            }
            finally
            {
                this.impl.RemoveClientCredentialsFromContext();
            }
        }

        [System.Diagnostics.DebuggerNonUserCode]
        public void UpdateReportData(SecurityCredentials credentials, IReportConfig reportConfig, IEnumerable<ReportTableQuery> tableQueries)
        {
            try
            {
                this.impl.SetClientCredentialsInContext(credentials);
                this.impl.UpdateReportData(reportConfig, tableQueries);
            }
            finally
            {
                this.impl.RemoveClientCredentialsFromContext();
            }
        }

        [System.Diagnostics.DebuggerNonUserCode]
        public void UpdateReportData(SecurityCredentials credentials, IReportConfig reportConfig, IEnumerable<ReportTableQuery> tableQueries, TrackIt.Core.DataAccess.DBSession session)
        {
            try
            {
                this.impl.SetClientCredentialsInContext(credentials);
                this.impl.UpdateReportData(reportConfig, tableQueries, session);
            }
            finally
            {
                this.impl.RemoveClientCredentialsFromContext();
            }
        }

        /// <summary>
        /// Validation also runs with credentials set. The invalid characters come back through the
        /// out parameter assigned by the implementation.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        public bool IsValidReportFileName(SecurityCredentials credentials, string reportFileName, out string invalidNameCharacters)
        {
            try
            {
                this.impl.SetClientCredentialsInContext(credentials);
                // The return expression is evaluated inside the try, before the finally runs, so
                // the credentials are still present while the name is checked.
                return this.impl.IsValidReportFileName(reportFileName, out invalidNameCharacters);
            }
            finally
            {
                this.impl.RemoveClientCredentialsFromContext();
            }
        }

        /// <summary>
        /// Stores raw report content under a key for the given source. The byte array is forwarded
        /// as received.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        public void AddReport(SecurityCredentials credentials, string key, ReportSource source, byte[] reportContent)
        {
            try
            {
                this.impl.SetClientCredentialsInContext(credentials);
                this.impl.AddReport(key, source, reportContent);
            }
            finally
            {
                this.impl.RemoveClientCredentialsFromContext();
            }
        }

        /// <summary>
        /// Removes the report stored under the key for the given source.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        public void DeleteReport(SecurityCredentials credentials, string key, ReportSource source)
        {
            try
            {
                this.impl.SetClientCredentialsInContext(credentials);
                this.impl.DeleteReport(key, source);
            }
            finally
            {
                this.impl.RemoveClientCredentialsFromContext();
            }
        }

        /// <summary>
        /// Writes the report identified by key and source to the given path while the caller's
        /// credentials are in effect.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        public void SaveReportToFile(SecurityCredentials credentials, string key, ReportSource source, string path)
        {
            try
            {
                this.impl.SetClientCredentialsInContext(credentials);
                this.impl.SaveReportToFile(key, source, path);
            }
            finally
            {
                this.impl.RemoveClientCredentialsFromContext();
            }
        }


        /// <summary>
        /// The registry returned here is the one CreateReport takes, so it is built under the same
        /// caller's credentials.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        public ReportsRegistry CreateReportsRegistry(SecurityCredentials credentials)
        {
            try
            {
                this.impl.SetClientCredentialsInContext(credentials);
                return this.impl.CreateReportsRegistry();
            }
            finally
            {
                this.impl.RemoveClientCredentialsFromContext();
            }
        }

        /// <summary>
        /// The releaseResources default of true is forwarded unchanged, so the implementation
        /// decides what is released after counting.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        public int GetReportParameterCount(SecurityCredentials credentials, IReportConfig reportConfig, bool releaseResources = true)
        {
            try
            {
                this.impl.SetClientCredentialsInContext(credentials);
                return this.impl.GetReportParameterCount(reportConfig, releaseResources);
            }
            finally
            {
                this.impl.RemoveClientCredentialsFromContext();
            }
        }

        /// <summary>
        /// A null filters argument is forwarded as null. The Stream is produced inside the try, but
        /// the caller reads it after the credentials have been removed.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        public Stream CreateReport(SecurityCredentials credentials, ReportsRegistry reportsRegistry, string reportKey, ReportFilterFieldList filters = null, bool releaseResources = true)
        {
            try
            {
                this.impl.SetClientCredentialsInContext(credentials);
                return this.impl.CreateReport(reportsRegistry, reportKey, filters, releaseResources);
            }
            finally
            {
                this.impl.RemoveClientCredentialsFromContext();
            }
        }

        /// <summary>
        /// The report schedule methods take an explicit DBSession from the caller and forward it
        /// with the credentials set.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        public TrackIt.Core.BOM.Reporting.ReportSchedule GetReportSchedule(SecurityCredentials credentials, TrackIt.Core.DataAccess.DBSession session, object id)
        {
            try
            {
                this.impl.SetClientCredentialsInContext(credentials);
                return this.impl.GetReportSchedule(session, id);
            }
            finally
            {
                this.impl.RemoveClientCredentialsFromContext();
            }
        }

        /// <summary>
        /// Deletes the given schedule through the caller's session.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        public void DeleteReportSchedule(SecurityCredentials credentials, TrackIt.Core.DataAccess.DBSession session, TrackIt.Core.BOM.Reporting.ReportSchedule o)
        {
            try
            {
                this.impl.SetClientCredentialsInContext(credentials);
                this.impl.DeleteReportSchedule(session, o);
            }
            finally
            {
                this.impl.RemoveClientCredentialsFromContext();
            }
        }

        /// <summary>
        /// Saves the given schedule through the caller's session.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        public void PersistReportSchedule(SecurityCredentials credentials, TrackIt.Core.DataAccess.DBSession session, TrackIt.Core.BOM.Reporting.ReportSchedule o)
        {
            try
            {
                this.impl.SetClientCredentialsInContext(credentials);
                this.impl.PersistReportSchedule(session, o);
            }
            finally
            {
                this.impl.RemoveClientCredentialsFromContext();
            }
        }

        /// <summary>
        /// Returns the enabled schedules read through the given session.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        public TrackIt.Core.BOM.Reporting.ReportScheduleCollection GetAllEnabledReportSchedules(SecurityCredentials credentials, TrackIt.Core.DataAccess.DBSession session)
        {
            try
            {
                this.impl.SetClientCredentialsInContext(credentials);
                return this.impl.GetAllEnabledReportSchedules(session);
            }
            finally
            {
                this.impl.RemoveClientCredentialsFromContext();
            }
        }

        /// <summary>
        /// Runs without setting credentials and without a null check, so it must be called before
        /// Dispose.
        /// </summary>
        public InstanceInformation GetInstanceInformation()
        {
            return this.impl.GetInstanceInformation();
        }

        /// <summary>
        /// Safe to call twice: the second call finds the field already null and returns.
        /// </summary>
        public void Dispose()
        {
            if (this.impl != null)
            {
                // Only a NonShared instance belongs to this wrapper alone. A shared instance, for
                // example one created under another strategy, is left running for its other users,
                // and this wrapper only drops its reference.
                if (this.impl.CreationStrategyType == InstanceCreationStrategyType.NonShared)
                {
                    this.impl.OnDispose();
                }

                this.impl = null;
            }
        }

        /// <summary>
        /// Does nothing. The wrapped instance is not notified of OnInit.
        /// </summary>
        public void OnInit(object initData)
        {
        }

        /// <summary>
        /// Forwards re-initialization only while the wrapped instance is still attached.
        /// </summary>
        public void OnReinit(object initData)
        {
            if (this.impl != null)
            {
                this.impl.OnReinit(initData);
            }
        }

        /// <summary>
        /// Forwards registration only while the wrapped instance is still attached.
        /// </summary>
        public void OnRegister()
        {
            if (this.impl != null)
            {
                this.impl.OnRegister();
            }
        }

        /// <summary>
        /// Goes through Dispose so both shutdown paths apply the same NonShared rule and clear the
        /// field.
        /// </summary>
        public void OnDispose()
        {
            this.Dispose();
        }

        /// <summary>
        /// Forwards release without clearing the field, so the wrapper can still be used or
        /// disposed afterwards.
        /// </summary>
        public void OnRelease()
        {
            if (this.impl != null)
            {
                this.impl.OnRelease();
            }
        }
    }

#endregion
}
