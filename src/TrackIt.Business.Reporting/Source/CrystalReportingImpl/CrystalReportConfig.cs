using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;
using TrackIt.Core.DataAccess;
using TrackIt.Core.Localization;
using TrackIt.Framework.ErrorHandling;
using TrackIt.Utility.Common;
using TrackIt.Utility.Common.Logging;

namespace TrackIt.Business.Reporting.CrystalReportingImpl
{
    /// <summary>
    /// Concrete implementation of a Configuration for a Report using the 
    /// Crystal Report Implementation. Handles work with the native Crystal Report
    /// object and the various configuration settings
    /// </summary>
    internal sealed class CrystalReportConfig : IReportConfig, IDisposable
    {
        #region Constants
        /// <summary>
        /// Name of the group by formula in the report.
        /// </summary>
        private const string GroupFormulaName = "DynamicFirstGroupFormula";

        /// <summary>
        /// Name of the group by label formula in the report.
        /// </summary>
        private const string GroupLabelFormulaName = "DynamicFirstGroupLabel";

        /// <summary>
        /// Parameter name for the credentials key.
        /// </summary>
        private const string CredentialsKeyParameterName = "@CredentialKey";

        /// <summary>
        /// Alternative name of the credentials key parameter.
        /// </summary>
        private const string CredentialsKeyParameterNameAlt = "CredentialKey";

        /// <summary>
        /// Name of the credentials column in a table;
        /// </summary>
        private const string CredentialsKeyColumnName = "ReportCredentialKey";
        #endregion

        #region Private Fields
        private ConnectionInfo _connectionInfo;
        private ReportFilterFieldList[] _filters;
        private bool _isInitialized;
        private bool _isLocalizable;

        /// <summary>
        /// The complete ordered list of sort fields to apply to this report.
        /// </summary>
        private ReportSortFieldList _sortedBy;

        private string _owner;
        private DataSet _reportDataSet = null;
        private ReportDocument _reportDocument = null;
        private string _key;
        private ReportTableQueryList _queryList;
        private string _sessionToken;
        private string _title;
        private ReportField _topGroup;
        private ReportType _type;
        private ReportSource _source;
        private bool _usesRowLevelSecurity;
        private bool _supportsGridFilter;
        private bool _usesColumnMapping;
        private bool _hasCredentialParameter = false;
        private bool _isDirty = false;
        private object _reportLock = new object();
        private string _tempFilePath;
        private bool _isDisposed;
        #endregion

        #region Construction and Finalization
        /// <summary>
        /// Initializes a new instance of the <see cref="CrystalReportConfig"/> class.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="source">The source.</param>
        /// <param name="title">The title.</param>
        /// <param name="owner">The owner.</param>
        /// <param name="key">The key.</param>
        internal CrystalReportConfig(ReportType type, ReportSource source, string title, string owner, string key)
        {
            _type = type;
            _source = source;

            _title = title;
            _owner = owner;
            _key = key;
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="CrystalReportConfig"/> class.
        /// </summary>
        ~CrystalReportConfig()
        {
            // Only the temporary file is removed here, and managed objects are not touched.
            Dispose(false);
        }

        #endregion

        #region IReportConfig Members

        /// <summary>
        /// The filters applied to this report
        /// </summary>
        /// <value></value>
        public ReportFilterFieldList[] FilteredBy
        {
            get { return _filters; }
        }

        /// <summary>
        /// Applies a single filter list to this report
        /// </summary>
        /// <param name="filters">The filters.</param>
        public void UpdateFilteredBy(IList<ReportFilterField> filters)
        {
            UpdateFilteredBy(new[] { filters });
        }

        /// <summary>
        /// Applies the filter lists to this report
        /// </summary>
        /// <param name="filters">The filters.</param>
        public void UpdateFilteredBy(IList<ReportFilterField>[] filters)
        {
            // With a document present the filters are applied first and stored afterwards. If
            // applying throws, _filters keeps its earlier value.
            if (_reportDocument != null)
            {
                ApplyFiltersToReportDocument(filters);
            }
            else
            {
                MarkReportDirty();
            }

            _filters = new ReportFilterFieldList[filters.Length];
            for (int i = 0; i < filters.Length; i++)
            {
                _filters[i] = new ReportFilterFieldList(filters[i]);
            }
        }

        /// <summary>
        /// The grouping to apply to this report.
        /// </summary>
        /// <value></value>
        public ReportField GroupedBy
        {
            get
            {
                return _topGroup;
            }
            set
            {
                if (_reportDocument != null)
                {
                    ApplyTopGroupToReportDocument(value);
                }
                else
                {
                    MarkReportDirty();
                }

                _topGroup = value;
            }
        }

        /// <summary>
        /// True if this report configuration has been initialized - ie. the report data is set
        /// </summary>
        /// <value></value>
        public bool IsInitialized
        {
            get { return _isInitialized; }
            private set { _isInitialized = value; }
        }

        /// <summary>
        /// Indicates whether strings in this report can be localized (i.e. those surrounded by @@braces@@).
        /// </summary>
        public bool IsLocalizable
        {
            get { return _isLocalizable; }
            set { _isLocalizable = value; }
        }

        /// <summary>
        /// Whether or not report can be manipulated by the Grid readers in the UI.
        /// </summary>
        public bool SupportsGridFilter
        {
            get
            {
                return _supportsGridFilter;
            }
            set
            {
                _supportsGridFilter = value;
            }
        }

        /// <summary>
        /// Whether or not report has a column mapping to be used by the Grid readers in the UI.
        /// </summary>
        public bool UsesColumnMapping
        {
            get
            {
                return _usesColumnMapping;
            }
            set
            {
                _usesColumnMapping = value;
            }
        }

        /// <summary>
        /// Def Group Id of the users
        /// </summary>
        /// <value></value>
        public string Owner
        {
            get
            {
                return _owner;
            }

            set
            {
                _owner = value;
            }
        }

        /// <summary>
        /// The loaded report data for this report configuration.
        /// A report is only loaded if it requires client code to translate a Data Query into
        /// a useable DataSet.
        /// </summary>
        /// <value></value>
        public DataSet ReportData
        {
            get { return _reportDataSet; }
        }

        /// <summary>
        /// The report object
        /// </summary>
        /// <value></value>
        public object ReportDocument
        {
            get { return _reportDocument; }
            set
            {
                // Either the incoming value must be a Crystal Report or null
                if (value != null && !(value is ReportDocument))
                {
                    // Checked before the current document is disposed, so a bad argument leaves
                    // the existing state untouched.
                    throw new InvalidReportException(ErrorCode.InvalidArgumentType, value.GetType().Name,
                        typeof(CrystalDecisions.CrystalReports.Engine.ReportDocument).Name);
                }

                // The config owns the document it holds. The previous one is disposed before the
                // new one is taken.
                if (_reportDocument != null)
                {
                    _reportDocument.Dispose();
                    _reportDocument = null;
                }

                if (value != null)
                {
                    _reportDocument = (ReportDocument)value;

                    // Replays the filters, sort and grouping that were stored while no document
                    // existed.
                    if (_isDirty)
                    {
                        UpdateReportDocument();
                    }
                }
                else
                {
                    // Clearing the document makes the next InitializeReport load and prepare a new
                    // one.
                    _isInitialized = false;
                }
            }
        }

        /// <summary>
        /// The key for this report configuration. Should be a unique value across all 
        /// report configurations in a report.
        /// </summary>
        /// <value></value>
        public string ReportKey
        {
            get { return _key; }
            set { _key = value; }
        }

        /// <summary>
        /// The list of table queries to apply to the underlying report table
        /// </summary>
        /// <value></value>
        public ReportTableQueryList ReportTableQueries
        {
            get
            {
                if (_queryList == null)
                    _queryList = new ReportTableQueryList();
                return _queryList;
            }
        }

        /// <summary>
        /// Applies a set of table queries to the underlying report table
        /// </summary>
        /// <value></value>
        public void UpdateReportTableQueries(IList<ReportTableQuery> tableQueries)
        {
            _queryList = new ReportTableQueryList(tableQueries);
        }

        /// <summary>
        /// The SessionToken of the user running the report
        /// </summary>
        /// <value></value>
        public string SessionToken
        {
            get { return _sessionToken; }
            set
            {
                if (_reportDocument != null)
                {
                    SetSessionTokenParameter(_reportDocument, value);
                }
                else
                {
                    MarkReportDirty();
                }

                _sessionToken = value;
            }
        }

        /// <summary>
        /// The ordered list of sort fields that determine how to sort the data in this report.
        /// </summary>
        /// <value></value>
        public ReportSortFieldList SortedBy
        {
            get
            {
                if (_sortedBy == null)
                    _sortedBy = new ReportSortFieldList();

                return _sortedBy;
            }
        }

        /// <summary>
        /// Applies the sort fields to the underlying report.
        /// </summary>
        /// <param name="sortFields">The sort fields.</param>
        public void UpdateSortedBy(IList<ReportSortField> sortFields)
        {
            if (_reportDocument != null)
            {
                ApplySortOrderToReportDocument(sortFields);
            }
            else
            {
                MarkReportDirty();
            }

            _sortedBy = new ReportSortFieldList(sortFields);
        }

        /// <summary>
        /// The title of this report configuration.
        /// Will look up a localized string if it begins with '@@'.
        /// </summary>
        /// <value></value>
        public string Title
        {
            get
            {
                // An empty or whitespace title is returned as is, without lookup.
                if (IsLocalizable && _title.Trim().Length > 0)
                {
                    return
                        ReportLocalizationHelper.LocalizeReportResource(Localization.GetDefaultLocalizer(),
                            _title);
                }

                return _title;
            }
        }

        /// <summary>
        /// The title of this report configuration without any localization having been done
        /// </summary>
        /// <value></value>
        public string NonLocalizedTitle
        {
            get { return _title; }
        }

        /// <summary>
        /// The Source of the provider used to get the report
        /// </summary>
        /// <value></value>
        public ReportSource ReportSource
        {
            get { return _source; }
        }

        /// <summary>
        /// The Type of report (Crystal, etc.)
        /// </summary>
        /// <value></value>
        public ReportType ReportType
        {
            get { return _type; }
        }

        /// <summary>
        /// Does the report use row level security
        /// </summary>
        /// <value></value>
        public bool UsesRowLevelSecurity
        {
            get { return _usesRowLevelSecurity; }
            set { _usesRowLevelSecurity = value; }
        }

        /// <summary>
        /// Refreshes the report.
        /// </summary>
        public void RefreshReport()
        {
            if (_reportDocument != null)
            {
                try
                {
                    _reportDocument.Refresh();
                }
                catch (Exception e)
                {
                    throw new ReportingException(e, ReportingErrorCode.RefreshReport);
                }
            }
        }

        /// <summary>
        /// Clones the current by copying certain settings (but not the report or filter/sort
        /// definitions)
        /// </summary>
        /// <returns></returns>
        public IReportConfig Clone()
        {
            // The document, filters, sort, grouping, session token and temporary file are not
            // copied.
            CrystalReportConfig clone = new CrystalReportConfig(ReportType, ReportSource, _title, _owner, _key);
            clone.IsLocalizable = IsLocalizable;
            clone.UsesRowLevelSecurity = UsesRowLevelSecurity;
            clone.SupportsGridFilter = SupportsGridFilter;
            clone.UsesColumnMapping = UsesColumnMapping;
            return clone;
        }

#endregion

        #region Construction/Deconstruction Private Methods

        #region IDisposable Members
        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        public void Dispose()
        {
            Dispose(true);

            // Take this object off the finalizer queue to prevent it being called twice.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        private void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    ReleaseResources();
                }

                // The temporary file is deleted on both paths. The document is released only when
                // disposing, since during finalization it may already have been collected.
                if (!ValueUtility.IsEmptyOrNullString(_tempFilePath) && System.IO.File.Exists(_tempFilePath))
                {
                    System.IO.File.Delete(_tempFilePath);
                }
            }
            // Set even on repeat calls, so a second Dispose does nothing.
            _isDisposed = true;
        }

        /// <summary>
        /// Releases resources held by report objects.
        /// </summary>
        private void ReleaseResources()
        {
            // Have to release the RAS report resources (which are external to .NET)
            try
            {
                // Close comes before Dispose. Failures are logged, so Dispose itself never throws
                // from here.
                if (_reportDocument != null)
                {
                    _reportDocument.Close();
                    _reportDocument.Dispose();
                    _reportDocument = null;
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
        }

        #endregion

        /// <summary>
        /// Retrieves the db connection info for a Crystal Report.
        /// </summary>
        /// <returns></returns>
        private static ConnectionInfo GetDBConnectionInfo(bool hasCredentialParameter)
        {
            ConnectionInformationConfiguration connections = TrackIt.Core.DataAccess.DataAccess.ConfigurationManager.ConnectionInformationConfiguration;
            ConnectionInformation connection = null;

            // A report with a credential parameter uses the Default connection, and all other
            // reports use the Reports connection.
            if (hasCredentialParameter)
            {
                connection = connections.Default;
            }
            else
            {
                connection = connections.Reports;
            }

            ConnectionInfo connectionInfo = new ConnectionInfo();
            connectionInfo.ServerName = connection.Server;
            connectionInfo.DatabaseName = connection.Database;
            connectionInfo.UserID = connection.User;
            connectionInfo.Password = connection.Password;
            return connectionInfo;
        }

        /// <summary>
        /// Initializes the report.
        /// </summary>
        /// <param name="localizer">The localizer.</param>
        /// <param name="sessionToken">The session token.</param>
        internal void InitializeReport(ILocalizer localizer, string sessionToken)
        {
            // On the first call the report is prepared, connected and filtered. Later calls only
            // reapply the security filter and token, then refresh.
            if (!IsInitialized)
            {
                lock (_reportLock)
                {
                    PrepareReportDocument(localizer);

                    // Removed before setup and re-added after it, so the handler is attached
                    // exactly once however often initialization runs. It also cannot fire while
                    // the connection is being set up.
                    _reportDocument.RefreshReport -= OnRefreshReport;
                    SetUpDBConnection(sessionToken);
                    AddSecurityFilter(_reportDocument, sessionToken);
                    _reportDocument.RefreshReport += OnRefreshReport;

                    IsInitialized = true;
                }
            }
            else
            {
                // Must run before SessionToken is updated. AddSecurityFilter reads SessionToken as
                // the previous token so it can find and replace the old criterion.
                AddSecurityFilter(_reportDocument, sessionToken);
                SessionToken = sessionToken;
                RefreshReport();
            }
        }

        /// <summary>
        /// Called when [refresh report].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void OnRefreshReport(object sender, EventArgs e)
        {
            // The credential parameter is reapplied on every refresh with the current token.
            SetSessionTokenParameter(_reportDocument, SessionToken);
        }

        /// <summary>
        /// Initializes the report.
        /// </summary>
        /// <param name="localizer">The localizer.</param>
        /// <param name="reportData">The report data.</param>
        internal void InitializeReport(ILocalizer localizer, DataSet reportData)
        {
            //hold the lock while we're making adjustments to the report
            //can only set data on the report once
            if (!IsInitialized)
            {
                lock (_reportLock)
                {
                    PrepareReportDocument(localizer);
                    SetUpReportData(reportData);
                    IsInitialized = true;
                }
            }
            else
            {
                RefreshReport();
            }
        }

        /// <summary>
        /// Updates the underlying report dataset with new data
        /// </summary>
        /// <param name="dataSet"></param>
        internal void UpdateReportData(DataSet dataSet)
        {
            // Clear then Merge keeps the same DataSet instance bound to the document, so no rebind
            // is needed. SetUpReportData must have run first.
            _reportDataSet.Clear();
            _reportDataSet.Merge(dataSet);
        }

        /// <summary>
        /// Sets the local report path.
        /// </summary>
        /// <param name="path">The path.</param>
        internal void SetLocalReportPath(string path)
        {
            // Clean up existing temporary file.
            if (!ValueUtility.IsEmptyOrNullString(_tempFilePath) && System.IO.File.Exists(_tempFilePath))
            {
                System.IO.File.Delete(_tempFilePath);
            }
            _tempFilePath = path;
        }

        /// <summary>
        /// Prepares the report document.
        /// </summary>
        /// <param name="localizer">The localizer.</param>
        private void PrepareReportDocument(ILocalizer localizer)
        {
            if (ReportDocument == null)
            {
                CreateReportDocument();
            }
            LocalizeReport(localizer, _reportDocument, Title);
        }

        internal void CreateReportDocument()
        {
            ReportDocument crystalReport;
            try
            {
                crystalReport = new ReportDocument();
            }
            catch (Exception e)
            {
                throw new ReportingException(e, ReportingErrorCode.UnableToCreateReportDocument);
            }

            try
            {
                crystalReport.Load(_tempFilePath);
            }
            catch (Exception e)
            {
                // Disposes the half-built document before throwing so it does not leak.
                crystalReport.Dispose();
                throw new InvalidReportException(e);
            }

            // Set the report document on the configuration.
            ReportDocument = crystalReport;
        }

        /// <summary>
        /// Localizes the report.
        /// </summary>
        /// <param name="localizer">The localizer.</param>
        /// <param name="reportDocument">The report document.</param>
        /// <param name="reportTitle">The report title.</param>
        private static void LocalizeReport(ILocalizer localizer, ReportDocument reportDocument, string reportTitle)
        {
            reportDocument.SummaryInfo.ReportTitle = reportTitle;

            LocalizeParameterPrompts(localizer, reportDocument);
            LocalizeReportDocuments(localizer, reportDocument);
        }

        /// <summary>
        /// Localizes the parameter prompts.
        /// </summary>
        /// <param name="localizer">The localizer.</param>
        /// <param name="reportDocument">The report document.</param>
        private static void LocalizeParameterPrompts(ILocalizer localizer, ReportDocument reportDocument)
        {
            foreach (ParameterField param in reportDocument.ParameterFields)
            {
                if (!ValueUtility.IsEmptyOrNullString(param.PromptText))
                {
                    string localizedPrompt = ReportLocalizationHelper.LocalizeReportResource(localizer,
                        param.PromptText);
                    {
                        // Null means there is no localized text. A failure to set one prompt is
                        // logged and the others still proceed.
                        if (localizedPrompt != null)
                        {
                            try
                            {
                                param.PromptText = localizedPrompt;
                            }
                            catch (Exception e)
                            {
                                Log.Error(e);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Localizes the report documents.
        /// </summary>
        /// <param name="localizer">The localizer.</param>
        /// <param name="reportDocument">The report document.</param>
        private static void LocalizeReportDocuments(ILocalizer localizer, ReportDocument reportDocument)
        {
            foreach (Area area in reportDocument.ReportDefinition.Areas)
            {
                foreach (Section section in area.Sections)
                {
                    foreach (ReportObject reportObj in section.ReportObjects)
                    {
                        LocalizeReportObject(localizer, reportDocument, reportObj);
                    }
                }
            }
        }

        /// <summary>
        /// Localizes the report object.
        /// </summary>
        /// <param name="localizer">The localizer.</param>
        /// <param name="reportDocument">The report document.</param>
        /// <param name="reportObj">The report obj.</param>
        private static void LocalizeReportObject(ILocalizer localizer, ReportDocument reportDocument, ReportObject reportObj)
        {
            try
            {
                // Text objects are localized in place and subreports recursively. Any failure is
                // logged per object so the rest of the report is still processed.
                if (reportObj is TextObject)
                {
                    TextObject textObject = (TextObject)reportObj;
                    string localized = ReportLocalizationHelper.LocalizeReportResource(localizer, textObject.Text);
                    if (localized != null)
                    {
                        textObject.Text = localized;
                    }
                }
                else if (reportObj is SubreportObject)
                {
                    SubreportObject subreportObject = (SubreportObject)reportObj;
                    ReportDocument report = reportDocument.OpenSubreport(subreportObject.SubreportName);
                    if (report != null)
                    {
                        LocalizeReportDocuments(localizer, report);
                    }
                    else
                    {
                        Log.Error(string.Format("Could not open subreport {0} for localization, {1}",
                            subreportObject.SubreportName, reportDocument.SummaryInfo.ReportTitle));
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
            }
        }

        /// <summary>
        /// Determines whether [is string in braces] [the specified STR].
        /// </summary>
        /// <param name="str">The STR.</param>
        /// <returns>
        /// 	<c>true</c> if [is string in braces] [the specified STR]; otherwise, <c>false</c>.
        /// </returns>
        private static bool IsStringInBraces(string str)
        {
            // Only the first and last characters are tested. An empty string throws
            // ArgumentOutOfRangeException, and a single character never passes.
            bool beginsWithBrace = str.IndexOf('{', 0, 1) == 0;
            bool endsWithBrace =
                str.LastIndexOf('}', str.Length - 1, 1) == str.Length - 1;
            if (beginsWithBrace && endsWithBrace) return true;
            return false;
        }

        /// <summary>
        /// Determines whether [is string in brackets] [the specified STR].
        /// </summary>
        /// <param name="str">The STR.</param>
        /// <returns>
        /// 	<c>true</c> if [is string in brackets] [the specified STR]; otherwise, <c>false</c>.
        /// </returns>
        private static bool IsStringInBrackets(string str)
        {
            bool beginsWithBrace = str.IndexOf('[', 0, 1) == 0;
            bool endsWithBrace =
                str.LastIndexOf(']', str.Length - 1, 1) == str.Length - 1;
            if (beginsWithBrace && endsWithBrace) return true;
            return false;
        }

        /// <summary>
        /// Removes the braces.
        /// </summary>
        /// <param name="str">The STR.</param>
        /// <returns></returns>
        /// <exception cref="ReportingException"/>
        private static string RemoveBraces(string str)
        {
            string result;
            if (IsStringInBraces(str))
            {
                // "{Table.Field}" becomes "Table.Field".
                result = str.Substring(1, str.Length - 2);
            }
            else
            {
                throw new ReportingException(ErrorCode.InvalidArgument, str);
            }
            return result;
        }

        /// <summary>
        /// Removes the brackets.
        /// </summary>
        /// <param name="str">The STR.</param>
        /// <returns></returns>
        private static string RemoveBrackets(string str)
        {
            string result;
            if (IsStringInBrackets(str))
            {
                result = str.Substring(1, str.Length - 2);
            }
            else
            {
                throw new ReportingException(ErrorCode.InvalidArgument, str);
            }
            return result;
        }

        /// <summary>
        /// Sets up the DB connection.
        /// </summary>
        /// <param name="sessionToken">The session token.</param>
        /// <exception cref="ReportingException"/>
        private void SetUpDBConnection(string sessionToken)
        {
            // Set before the connection is chosen. When a document exists, the setter runs
            // SetSessionTokenParameter, which decides _hasCredentialParameter, and that flag
            // selects the connection.
            SessionToken = sessionToken;
            _connectionInfo = GetDBConnectionInfo(_hasCredentialParameter);

            try
            {
                SetConnectionInfo(_reportDocument, _connectionInfo, sessionToken);
            }
            catch (EngineException e)
            {
                throw new ReportingException(e, ReportingErrorCode.UnableToSetDatabaseLogin);
            }
        }

        /// <summary>
        /// Sets the connection info.
        /// </summary>
        /// <param name="report">The report.</param>
        /// <param name="connectionInfo">The connection info.</param>
        /// <param name="sessionToken">The session token.</param>
        /// <exception cref="ReportingException"/>
        private void SetConnectionInfo(ReportDocument report, ConnectionInfo connectionInfo, string sessionToken)
        {
            foreach (IConnectionInfo connectionInfoItem in report.DataSourceConnections)
            {
                // Only the database name, user and password are applied. The server argument is
                // passed as an empty string.
                connectionInfoItem.SetConnection("", connectionInfo.DatabaseName,
                    connectionInfo.UserID, connectionInfo.Password);
            }

            try
            {
                // Verification follows the credential change so that a bad login surfaces here as
                // ReportInitializationException.
                report.VerifyDatabase();
            }
            catch (EngineException e)
            {
                throw new ReportInitializationException(e, ReportingErrorCode.UnableToVerifyDatabase);
            }

            SessionToken = sessionToken;
            Sections sections = report.ReportDefinition.Sections;
            foreach (Section section in sections)
            {
                ReportObjects reportObjects = section.ReportObjects;
                foreach (ReportObject reportObject in reportObjects)
                {
                    if (reportObject.Kind == ReportObjectKind.SubreportObject)
                    {
                        SubreportObject subreportObject = (SubreportObject)reportObject;
                        ReportDocument subRepDoc = subreportObject.OpenSubreport(subreportObject.SubreportName);
                        // Subreports get the same connection, recursively.
                        SetConnectionInfo(subRepDoc, connectionInfo, sessionToken);
                    }
                }
            }
        }

        /// <summary>
        /// Upper cases existing criteria.
        /// </summary>
        /// <param name="selectionFormula">Selection formula.</param>
        /// <returns></returns>
        private static string UpperCaseExistingCriteria(string selectionFormula)
        {
            string searchFormula = selectionFormula;
            int braceIndex = searchFormula.IndexOf('{');
            while (braceIndex != -1)
            {
                int nextBrace = searchFormula.IndexOf('}', braceIndex);
                string sectionText = searchFormula.Substring(braceIndex, nextBrace - braceIndex);
                string[] tables = sectionText.Split('.');

                if (tables.Length == 2)
                {
                    searchFormula = searchFormula.Replace(
                        sectionText,
                        String.Format(
                            "{0}.{1}",
                            tables[0].ToUpper(),
                            tables[1].ToUpper()));
                }

                braceIndex = searchFormula.IndexOf('{', nextBrace);
            }
            return searchFormula;
        }

        /// <summary>
        /// Sets up the report data.
        /// </summary>
        /// <param name="reportData">The report data.</param>
        private void SetUpReportData(DataSet reportData)
        {
            try
            {
                // A fresh DataSet is filled by merge, so the caller's DataSet is never bound to
                // the report directly.
                _reportDataSet = new DataSet();
                UpdateReportData(reportData);
                _reportDocument.SetDataSource(_reportDataSet);
            }
            catch (EngineException e)
            {
                throw new ReportingException(e, ReportingErrorCode.UnableToApplyDataSet);
            }
        }
        #endregion

        #region Modification Methods

        /// <summary>
        /// Markes the report as needing to be updated once we have a report document.
        /// </summary>
        private void MarkReportDirty()
        {
            _isDirty = true;
        }

        /// <summary>
        /// Updates the report document with the currently provided sort fields, filters, etc.
        /// </summary>
        private void UpdateReportDocument()
        {
            // FilteredBy may be null, which clears the formula. SortedBy is created empty if
            // needed, and a null GroupedBy does nothing.
            ApplyFiltersToReportDocument(FilteredBy);
            ApplySortOrderToReportDocument(SortedBy);
            ApplyTopGroupToReportDocument(GroupedBy);
        }

        /// <summary>
        /// Applies the list of filter field expressions to the report document.
        /// </summary>
        /// <param name="filters">The filters.</param>
        private void ApplyFiltersToReportDocument(IList<ReportFilterField>[] filters)
        {
            // A null, empty or fully skipped filter set clears any existing record selection
            // formula.
            if (filters != null && filters.Length > 0)
            {
                string recordSelectionFormula = ConvertFiltersToRecordSelectionFormula(filters, _reportDocument);
                if (recordSelectionFormula.Trim().Length > 0)
                {
                    try
                    {
                        // The formula is cleared and the DataSet re-bound before the new formula
                        // is assigned. The re-bind runs only for reports built on a DataSet.
                        _reportDocument.RecordSelectionFormula = string.Empty;
                        if (_reportDataSet != null)
                        {
                            _reportDocument.SetDataSource(_reportDataSet);
                        }
                        _reportDocument.RecordSelectionFormula = recordSelectionFormula;
                    }
                    catch (EngineException e)
                    {
                        throw new ReportInitializationException(e, ReportingErrorCode.UnableToApplyFilter,
                            recordSelectionFormula);
                    }
                }
                else
                {
                    ClearRecordSelectionFormula();
                }
            }
            else
            {
                ClearRecordSelectionFormula();
            }
        }

        /// <summary>
        /// Translates a grid-filter expression into a Crystal-Reports formula
        /// which can be applied to the RecordSelectionFormula property of the report.
        /// e.g.
        /// 
        /// Table {Table.Field1} = 'Value' AND (Table.Field2 = 'Hello' OR Table.Field2 = 'Bye') 
        /// 
        /// becomes
        /// 
        /// ({Table.Field1} = 'Value') AND ((Table.Field2 = 'Hello') OR (Table.Field2 = 'Bye'))
        /// 
        /// Surprisingly encompassing the filters in brackets has no affect on the result set.
        /// </summary>
        /// <param name="filterExpressions">The filter expressions.</param>
        /// <param name="reportDocument">The report document.</param>
        /// <returns></returns>
        private static string ConvertFiltersToRecordSelectionFormula(IList<ReportFilterField>[] filterExpressions, ReportDocument reportDocument)
        {
            string selectionFormula = string.Empty;
            List<string> filtersList = new List<string>();

            // Each list becomes one parenthesized group, and the groups are joined with AND.
            // Inside a list, the join between items comes from the previous included item. [A(Or),
            // B(And), C] gives " ( A OR B AND C ) ". Items with an unknown column or empty text
            // are skipped together with their join.
            foreach (IList<ReportFilterField> filterExpression in filterExpressions)
            {
                StringBuilder filterString = new StringBuilder();
                string currentJoin = null;
                for (int i = 0; i < filterExpression.Count; i++)
                {
                    ReportFilterField filter = filterExpression[i];
                    DatabaseFieldDefinition reportField = FindReportDatabaseFieldDefinition(reportDocument,
                                                                                    filter.ColumnName.Trim());
                    if (reportField != null)
                    {
                        string filterItem = CrystalFormulaHelper.ConvertFormulaToCrystalSyntax(reportField.FormulaName, filter);
                        if (!string.IsNullOrEmpty(filterItem))
                        {
                            if (!string.IsNullOrEmpty(currentJoin))
                            {
                                filterString.Append(currentJoin);
                            }

                            filterString.Append(filterItem);
                            // Throws unless Join is And or Or, even for the last included item,
                            // whose join is never appended.
                            currentJoin = CrystalFormulaHelper.ConvertJoinToCrystalSyntax(filter);
                        }
                    }
                }

                if (!string.IsNullOrEmpty(filterString.ToString()))
                {
                    filtersList.Add(" ( " + filterString + " ) ");
                }
            }

            selectionFormula = string.Join(" AND ", filtersList.ToArray());
            return selectionFormula;
        }

        /// <summary>
        /// Clears the record selection formula.
        /// </summary>
        private void ClearRecordSelectionFormula()
        {
            try
            {
                _reportDocument.RecordSelectionFormula = string.Empty;
                if (_reportDataSet != null)
                {
                    _reportDocument.SetDataSource(_reportDataSet);
                }
            }
            catch (EngineException e)
            {
                throw new ReportInitializationException(e, ReportingErrorCode.UnableToRemoveFilter);
            }
        }

        /// <summary>
        /// Applies the sort order to a report document.
        /// </summary>
        /// <param name="reportSortFieldList">The report sort field list.</param>
        private void ApplySortOrderToReportDocument(IList<ReportSortField> reportSortFieldList)
        {
            if (reportSortFieldList != null && reportSortFieldList.Count > 0)
            {
                SortFields sortFields = _reportDocument.DataDefinition.SortFields;
                // Group sort fields are assumed to fill the first slots, and only the slots after
                // them are overwritten, in order. With 5 sort fields of which 2 are group fields,
                // slots 2 to 4 take at most 3 requested fields, and any extra are ignored.
                int count = GetGroupSortFieldsCount(sortFields);
                for (int limit = sortFields.Count - count, i = 0; i < limit && i < reportSortFieldList.Count; i++)
                {
                    ReportSortField sortField = reportSortFieldList[i];
                    string fieldName = sortField.ColumnName.Trim();
                    DatabaseFieldDefinition field = FindReportDatabaseFieldDefinition(_reportDocument, fieldName);
                    // A missing column still consumes its slot index, so that slot keeps the
                    // report's own sort field.
                    if (field == null)
                    {
                        Log.Warn(string.Format("Column {0} could not be found in the report.", fieldName));
                        continue;
                    }

                    SortField sortByField = null;
                    try
                    {
                        sortByField = sortFields[i + count];
                        sortByField.Field = field;
                        if (sortField.SortDirection == ReportSortField.SortFieldDirection.Ascending)
                        {
                            sortByField.SortDirection = SortDirection.AscendingOrder;
                        }
                        else if (sortField.SortDirection == ReportSortField.SortFieldDirection.Descending)
                        {
                            sortByField.SortDirection = SortDirection.DescendingOrder;
                        }
                    }
                    catch (EngineException e)
                    {
                        throw new ReportInitializationException(e, ReportingErrorCode.UnableToApplySortOrder, fieldName);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the count of group sort fields in a Crystal Report sort fields.
        /// </summary>
        /// <param name="sortFields">The sort fields.</param>
        /// <returns></returns>
        private static int GetGroupSortFieldsCount(SortFields sortFields)
        {
            int count = 0;

            for (int i = 0; i < sortFields.Count; i++)
            {
                if (sortFields[i].SortType == SortFieldType.GroupSortField)
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// Applies the top group to report document.
        /// </summary>
        /// <param name="topGroup">The top group.</param>
        private void ApplyTopGroupToReportDocument(ReportField topGroup)
        {
            if (topGroup != null && topGroup.ColumnName != null && topGroup.ColumnName.Trim().Length > 0)
            {
                // Grouping works only if the report defines a formula with this name. Its text is
                // replaced by the field's formula name, and the label formula is optional.
                FieldDefinition groupField = FindFieldDefinitionByName(_reportDocument.DataDefinition.FormulaFields, GroupFormulaName);
                FormulaFieldDefinition groupFieldFormula = groupField as FormulaFieldDefinition;
                if (groupFieldFormula != null)
                {
                    string columnName = topGroup.ColumnName.Trim();
                    if (columnName.Length > 0)
                    {
                        DatabaseFieldDefinition reportField = FindReportDatabaseFieldDefinition(_reportDocument,
                                                                                        columnName);
                        if (reportField == null)
                        {
                            Log.Warn(string.Format("Column {0} could not be found in the report.", columnName));
                            return;
                        }

                        try
                        {
                            groupFieldFormula.Text = reportField.FormulaName;
                            FieldDefinition groupFieldLabel = FindFieldDefinitionByName(_reportDocument.DataDefinition.FormulaFields, GroupLabelFormulaName);
                            FormulaFieldDefinition groupFieldLabelFormula = groupFieldLabel as FormulaFieldDefinition;
                            if (groupFieldLabelFormula != null)
                            {
                                string localizedGroupText =
                                    ReportLocalizationHelper.LocalizeReportResource(Localization.GetDefaultLocalizer(),
                                                                                    reportField.FormulaName);
                                if (!ValueUtility.IsEmptyOrNullString(localizedGroupText))
                                {
                                    // The label is wrapped in double quotes so the formula yields
                                    // a string literal.
                                    groupFieldLabelFormula.Text = String.Format(@"""{0}""", localizedGroupText);
                                }
                                else
                                {
                                    groupFieldLabelFormula.Text = String.Format(@"""{0}""", columnName);
                                }
                            }
                        }
                        catch (EngineException e)
                        {
                            throw new ReportInitializationException(e, ReportingErrorCode.UnableToApplyGrouping,
                                                                    columnName);
                        }
                    }
                    else
                    {
                        throw new ReportInitializationException(ErrorCode.EmptyStringParameter, topGroup);
                    }
                }
                else
                {
                    Log.Warn(string.Format("The report {0} does not contain the expected grouping formula, so the " +
                        "group cannot be modified.", Path.GetFileName(_reportDocument.FileName)));
                }
            }
        }

        /// <summary>
        /// Find a field definition given the name of the field.
        /// </summary>
        /// <param name="reportDocument">The report document containing the field.</param>
        /// <param name="fieldName">Name of the field.</param>
        private static DatabaseFieldDefinition FindReportDatabaseFieldDefinition(ReportDocument reportDocument, string fieldName)
        {
            DatabaseFieldDefinition result = null;
            // "Field" searches every table and takes the first match. "Table.Field" is matched
            // case-insensitively. Any other number of dots throws.
            string[] fieldNameTokens = fieldName.Split('.');

            // If no table qualifier is given, find the first table that has this column.
            if (fieldNameTokens.Length == 1)
            {
                foreach (Table table in reportDocument.Database.Tables)
                {
                    FieldDefinition fieldDef = FindFieldDefinitionByName(table.Fields, fieldName);
                    if (fieldDef != null)
                    {
                        result = fieldDef as DatabaseFieldDefinition;
                        break;
                    }
                }
            }
            // A table qualifier is given, so find the given column in the fully qualified table.
            else if (fieldNameTokens.Length == 2)
            {
                string tableName = fieldNameTokens[0];
                string columnName = fieldNameTokens[1];

                // Find the target table in the report.
                Table targetTable = null;
                foreach (Table table in reportDocument.Database.Tables)
                {
                    // There is no break here, so if several tables match, the last one wins.
                    if (string.Compare(table.Name, tableName, true) == 0)
                    {
                        targetTable = table;
                    }
                }

                // Found the table.
                if (targetTable != null)
                {
                    FieldDefinition fieldDef = FindFieldDefinitionByName(targetTable.Fields, columnName);
                    if (fieldDef != null)
                    {
                        result = fieldDef as DatabaseFieldDefinition;
                    }
                }
            }
            // Do not understand this query format.
            else
            {
                throw new ReportingException(ErrorCode.InvalidArgument, fieldName);
            }

            return result;
        }

        /// <summary>
        /// Find a field definition given the name of the field.
        /// </summary>
        /// <param name="fieldDefs">All of the field definitions to search.</param>
        /// <param name="name">Name of the field definition.</param>
        private static FieldDefinition FindFieldDefinitionByName(FieldDefinitions fieldDefs, string name)
        {
            FieldDefinition result = null;
            foreach (FieldDefinition fieldDef in fieldDefs)
            {
                // Case-insensitive, and the first match wins.
                if (string.Compare(fieldDef.Name, name, true) == 0)
                {
                    result = fieldDef;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Sets the session token parameter.
        /// </summary>
        /// <param name="reportDocument">The report document.</param>
        /// <param name="sessionToken">The session token.</param>
        /// <exception cref="ReportingException"/>
        private void SetSessionTokenParameter(ReportDocument reportDocument, string sessionToken)
        {
            // Reset on every call, then true only when a credential parameter was found and set.
            // The first matching name in parameter order wins.
            _hasCredentialParameter = false;
            foreach (ParameterField param in reportDocument.ParameterFields)
            {

                if (string.Compare(param.Name, CredentialsKeyParameterName, true) == 0)
                {
                    try
                    {
                        reportDocument.SetParameterValue(CredentialsKeyParameterName, sessionToken);
                        _hasCredentialParameter = true;
                        break;
                    }
                    catch (CrystalDecisions.CrystalReports.Engine.EngineException e)
                    {
                        throw new ReportingException(e, ReportingErrorCode.UnableToApplyParameter,
                            CredentialsKeyParameterName);
                    }
                }

                if (string.Compare(param.Name, CredentialsKeyParameterNameAlt, true) == 0)
                {
                    try
                    {
                        reportDocument.SetParameterValue(CredentialsKeyParameterNameAlt, sessionToken);
                        _hasCredentialParameter = true;
                        break;
                    }
                    catch (CrystalDecisions.CrystalReports.Engine.EngineException e)
                    {
                        throw new ReportingException(e, ReportingErrorCode.UnableToApplyParameter,
                            CredentialsKeyParameterNameAlt);
                    }
                }
            }

        }

        /// <summary>
        /// Adds the security filter to the given report document.
        /// The filter is also applied to all subreports of the document.
        /// A filter for the previous session token is replaced by the one for the given token.
        /// </summary>
        /// <param name="reportDocument">The report document.</param>
        /// <param name="sessionToken">The session token.</param>
        private void AddSecurityFilter(ReportDocument reportDocument, string sessionToken)
        {
            // The security filter applies only when the configured user ID contains TRACKITRPT,
            // compared case-insensitively. Requires _connectionInfo, which SetUpDBConnection sets,
            // so it must run after that.
            if (!_connectionInfo.UserID.ToUpper().Contains("TRACKITRPT"))
            {
                return;
            }

            string securityCriteria = "";
            List<string> filters = new List<string>();
            List<string> previousFilters = new List<string>();

            foreach (Table table in reportDocument.Database.Tables)
            {
                FieldDefinition field = FindFieldDefinitionByName(table.Fields, CredentialsKeyColumnName);

                if (field != null)
                {
                    string critValue = string.Format("'{0}'", (sessionToken ?? string.Empty).Replace("'", "''"));
                    // SessionToken still holds the previous token at this point. That text is used
                    // to locate the earlier criterion in the formula.
                    string previousCritValue = string.Format("'{0}'", (SessionToken ?? string.Empty).Replace("'", "''"));
                    string tableName = (field as DatabaseFieldDefinition).FormulaName;
                    string crit = string.Format("({0} = {1})", tableName, critValue);

                    if (!string.IsNullOrEmpty(crit))
                    {
                        filters.Add(crit);
                        previousFilters.Add(string.Format("({0} = {1})", tableName, previousCritValue));
                    }
                }
            }

            securityCriteria = string.Join(" AND ", filters.ToArray());
            string previousSecurityCriteria = string.Join(" AND ", previousFilters.ToArray());

            if (!string.IsNullOrEmpty(securityCriteria))
            {
                // Nothing changes if the current criteria are already present. Otherwise the
                // previous token's criteria are replaced in place, or the criteria are put in
                // front of the existing formula. For example, "{T.A} = 1" with token x becomes
                // "({T.ReportCredentialKey} = 'x') AND ({T.A} = 1)".
                if (!reportDocument.DataDefinition.RecordSelectionFormula.Contains(securityCriteria))
                {
                    string updateRecordSelectionFormula = securityCriteria;

                    if (reportDocument.DataDefinition.RecordSelectionFormula.Contains(previousSecurityCriteria))
                    {
                        updateRecordSelectionFormula = reportDocument.DataDefinition.RecordSelectionFormula
                            .Replace(previousSecurityCriteria, securityCriteria);
                    }
                    else if (!string.IsNullOrEmpty(reportDocument.DataDefinition.RecordSelectionFormula))
                    {
                        updateRecordSelectionFormula += string.Format(" AND ({0})",
                            reportDocument.DataDefinition.RecordSelectionFormula);
                    }

                    reportDocument.DataDefinition.RecordSelectionFormula = updateRecordSelectionFormula;
                }
            }

            Sections sections = reportDocument.ReportDefinition.Sections;
            foreach (Section section in sections)
            {
                ReportObjects objects = section.ReportObjects;
                foreach (ReportObject obj in objects)
                {
                    if (obj.Kind == ReportObjectKind.SubreportObject)
                    {
                        SubreportObject subObject = (SubreportObject)obj;
                        ReportDocument subDocument = subObject.OpenSubreport(subObject.SubreportName);

                        // Each subreport builds its criteria from its own tables, so a subreport
                        // without ReportCredentialKey is left unfiltered.
                        AddSecurityFilter(subDocument, sessionToken);
                    }
                }
            }
        }

        #endregion
    }
}
