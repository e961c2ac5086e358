/*
 * Implements reporting on Crystal Reports. Report binaries (.RPT) live in configuration sections
 * whose keys are prefixed by source ("User." or "System."). Before a document is initialized, its
 * binary is copied into a fresh temp file. The document is then filled with data from SQL batches,
 * run either under the calling thread's client credentials or under a supplied DB session, and
 * CreateReport exports it as a PDF stream. Callers must store credentials with
 * SetClientCredentialsInContext on the same thread before using any overload that reads them from
 * context. The registry is built from the reports configuration, and schedule calls pass through
 * to the schedule DAO.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Xml;

using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;

using TrackIt.Core.Configuration;
using TrackIt.Core.Credential;
using TrackIt.Core.DAO.Reporting;
using TrackIt.Core.DataAccess;
using TrackIt.Core.BOM.Reporting;
using TrackIt.Core.Localization;
using TrackIt.Core.Security;

using TrackIt.Framework.ErrorHandling;
using TrackIt.Framework.Component;

using TrackIt.Utility.Common;
using TrackIt.Utility.Common.Logging;
using TrackIt.Utility.Encryption;

namespace TrackIt.Business.Reporting.CrystalReportingImpl
{
	/// <summary>
	/// Shares one lock-guarded credential map across threads and caches the component credentials
	/// for its lifetime; the other instance state is the init flag, the creation strategy and the
	/// observer.
	/// </summary>
	internal sealed class CrystalReportingImpl : Reporting, IComponentImpl
	{
		private const string CrystalReportFileExtension = ".RPT";
		/// <summary>
		/// Prefixes turn a report file name into its configuration key, so "Sales.rpt" from a user
		/// source is stored as "User.Sales.rpt" and from the system source as "System.Sales.rpt".
		/// </summary>
		private const string CustomReportKeyPrefix = "User.";
		private const string SystemReportKeyPrefix = "System.";

		/// <summary>
		/// Inserted before the extension to form the name of a customized copy, e.g. "Sales.rpt"
		/// becomes "Sales_custom.rpt".
		/// </summary>
		private const string CustomReportKeySuffix = "_custom";

		/// <summary>
		/// Every report produced by CreateReport is exported in this format (PDF).
		/// </summary>
		private const ExportFormatType ReportExportFormatType = ExportFormatType.PortableDocFormat;

		/// <summary>
		/// Set by OnInit and cleared by OnReinit; nothing else in this class reads it.
		/// </summary>
		private bool								_isInitialized;
		private InstanceCreationStrategyType		_creationStrategyType;
		private AbstractReportingObserver			_observer;
		/// <summary>
		/// Filled on the first GetComponentCredentials call and returned unchanged afterwards.
		/// </summary>
		private SecurityCredentials                 _generatedComponentCredentials;

		public override IReportConfig CreateReportConfig (ReportType type, ReportSource source, string key, string title, string owner)
		{
			// Title is not checked, so it may be null or empty; note that the key is passed last
			// to the config constructor.
			ValueUtility.AssertNotEmptyOrNullString("key", key);
			ValueUtility.AssertNotEmptyOrNullString("owner", owner);
			
			CrystalReportConfig crystalReport = new CrystalReportConfig(type, source, title, owner, key);
			
			return crystalReport;
		}
		
		/// <summary>
		/// Keyed by managed thread id; an entry stays until RemoveClientCredentialsFromContext runs
		/// on that thread, so a later task reusing the same thread id sees it.
		/// </summary>
		private Dictionary<int, SecurityCredentials> ThreadingContextMap = new Dictionary<int, SecurityCredentials> ();
		/// <summary>
		/// Taken by every read and write of ThreadingContextMap, because Dictionary is not safe for
		/// concurrent use.
		/// </summary>
		private object ContextMapLock = new object ();

		public override IReportConfig CreateReportConfig (ReportType type, ReportSource source, object reportDocument, string title, string owner)
		{
			ValueUtility.AssertNotNullObject("reportDocument", reportDocument);

			// Only Crystal ReportDocument instances are accepted; any other object raises
			// WrongReportObjectType.
			if (!(reportDocument is ReportDocument))
			{
				throw new InvalidReportException(ReportingErrorCode.WrongReportObjectType);
			}

			ReportDocument crystalDocument = (ReportDocument) reportDocument;

			// Only the file name of the document's path becomes the key, e.g.
			// "C:\reports\Sales.rpt" gives "Sales.rpt", so lookups by source prefix work on that
			// name alone.
			string fileName = Path.GetFileName(crystalDocument.FileName);

			CrystalReportConfig crystalReport = new CrystalReportConfig(type, source, title, owner, fileName);
			
			// The already loaded document is attached, so the config carries it from the start.
			crystalReport.ReportDocument = reportDocument;
			
			return crystalReport;
		}

		public override void InitializeReportDocument (IReportConfig reportConfig, string sessionToken)
		{
			if (!(reportConfig is CrystalReportConfig))
			{
				throw new ReportingException(ErrorCode.InvalidArgument, reportConfig);
			}
				
			CrystalReportConfig crystalReport = (CrystalReportConfig) reportConfig;

			// Copies the stored binary to a new temp file first; the report must exist in
			// configuration under its prefixed key, otherwise ReportNotFoundInConfiguration is
			// thrown before any initialization.
			SetLocalReportFile(crystalReport);

			crystalReport.InitializeReport(Localization.GetDefaultLocalizer(), sessionToken);
		}

		public override void InitializeReportDocument (IReportConfig reportConfig, DataSet reportData)
		{
			if (!(reportConfig is CrystalReportConfig))
			{
				throw new ReportingException(ErrorCode.InvalidArgument, reportConfig);
			}
				
			CrystalReportConfig crystalReport = (CrystalReportConfig) reportConfig;

			SetLocalReportFile(crystalReport);

			crystalReport.InitializeReport(Localization.GetDefaultLocalizer(), reportData);
		}

		/// <summary>
		/// Runs all table queries as one batch under the current thread's credentials, which throws
		/// when none are set, then delegates to the DataSet overload, which does the type check.
		/// </summary>
		public override void InitializeReportDocument (IReportConfig reportConfig, IEnumerable<ReportTableQuery> tableQueries)
		{
			DataSet reportData = null;

			using (DataAccess dao = DataAccessFactory.GetInstance())
			{
				ReportTableQueryList queryList	= new ReportTableQueryList(tableQueries);

				reportData = dao.ExecuteSQLQueryAsDataSet(GetClientCredentialsFromContext(), queryList.GetQueriesAsBatch(), queryList.GetTableNames(), false);
			}

			InitializeReportDocument(reportConfig, reportData);
		}
		
		/// <summary>
		/// Same as the context overload, but the supplied session replaces thread credentials, so
		/// no context entry is needed.
		/// </summary>
		public override void InitializeReportDocument (IReportConfig reportConfig, IEnumerable<ReportTableQuery> tableQueries, DBSession session)
		{
			DataSet reportData = null;

			using (DataAccess dao = DataAccessFactory.GetInstance())
			{
				ReportTableQueryList queryList	= new ReportTableQueryList(tableQueries);

				reportData = dao.ExecuteSQLQueryAsDataSet(session, queryList.GetQueriesAsBatch(), queryList.GetTableNames(), false);
			}

			InitializeReportDocument(reportConfig, reportData);
		}
		
		/// <summary>
		/// Pushes new data into the existing document without copying the report file again.
		/// </summary>
		public override void UpdateReportData (IReportConfig reportConfig, DataSet reportData)
		{
			if (!(reportConfig is CrystalReportConfig))
			{
				throw new ReportingException(ErrorCode.InvalidArgument, reportConfig);
			}

			CrystalReportConfig crystalReport = (CrystalReportConfig) reportConfig;
				
			crystalReport.UpdateReportData(reportData);
		}
		
		public override void UpdateReportData (IReportConfig reportConfig, IEnumerable<ReportTableQuery> tableQueries)
		{
			DataSet reportData = null;

			using (DataAccess dao = DataAccessFactory.GetInstance())
			{
				ReportTableQueryList queryList	= new ReportTableQueryList(tableQueries);

				reportData = dao.ExecuteSQLQueryAsDataSet(GetClientCredentialsFromContext(), queryList.GetQueriesAsBatch(), queryList.GetTableNames(), false);
			}

			// The type check comes after the batch has run, so the queries execute even when the
			// config is rejected.
			if (!(reportConfig is CrystalReportConfig))
			{
				throw new ReportingException(ErrorCode.InvalidArgument, reportConfig);
			}

			CrystalReportConfig crystalReport = (CrystalReportConfig) reportConfig;
				
			crystalReport.UpdateReportData(reportData);
		}
		
		public override void UpdateReportData (IReportConfig reportConfig, IEnumerable<ReportTableQuery> tableQueries, DBSession session)
		{
			DataSet reportData = null;

			using (DataAccess dao = DataAccessFactory.GetInstance())
			{
				ReportTableQueryList queryList	= new ReportTableQueryList(tableQueries);

				reportData = dao.ExecuteSQLQueryAsDataSet(session, queryList.GetQueriesAsBatch(), queryList.GetTableNames(), false);
			}

			if (!(reportConfig is CrystalReportConfig))
			{
				throw new ReportingException(ErrorCode.InvalidArgument, reportConfig);
			}

			CrystalReportConfig crystalReport = (CrystalReportConfig) reportConfig;
				
			crystalReport.UpdateReportData(reportData);
		}

		/// <summary>
		/// Encodes the file key with XmlConvert.EncodeName; an unchanged result means every
		/// character is allowed, otherwise the loop recovers which characters were escaped.
		/// </summary>
		public override bool IsValidReportFileName (string reportFileName, out string invalidNameCharacters)
		{
			invalidNameCharacters = string.Empty;
			
			if (ValueUtility.IsEmptyOrNullString(reportFileName))
			{
				// The literal text "null" is reported as the offending value for a null or empty
				// name.
				invalidNameCharacters = "null";

				return false;
			}

			string fileKey		  = ReportsRegistry.GetReportFileKey(reportFileName);
			string encodedFileKey = XmlConvert.EncodeName(fileKey);

			if (string.Equals(encodedFileKey, fileKey))
			{
				return true;
			}
			
			int encodedStartIndex	= 0;

			// The loop walks the raw key and the encoded key together; on a mismatch it records
			// the raw character and jumps to the underscore that closes its _xHHHH_ escape. For
			// key "a b", encoded "a_x0020_b": at i=1 ' ' differs from '_', so ' ' is recorded, the
			// index jumps to 7 and then moves to 8, where 'b' matches, giving " ".
			for (int i = 0; i < fileKey.Length; i++)
			{
				if (encodedFileKey[encodedStartIndex] != fileKey[i])
				{
					invalidNameCharacters			+= fileKey[i];
					encodedStartIndex				 = encodedFileKey.IndexOf("_", encodedStartIndex + 1);
				}

				encodedStartIndex++;
			}

			return false;
		}

		public override void AddReport (string key, ReportSource source, byte[] reportContent)
		{
			ValueUtility.AssertNotEmptyOrNullString ("key", key);
			ValueUtility.AssertNotNullObject ("source", source);
			ValueUtility.AssertNotNullObject ("reportContent", reportContent);
			
			// Directory parts of the key are dropped before validation and storage.
			string fileName = Path.GetFileName(key);
			string invalidCharacters;

			// The exception carries the characters found by IsValidReportFileName.
			if (!IsValidReportFileName(fileName, out invalidCharacters))
			{
				throw new ReportingException(ReportingErrorCode.InvalidReportFileName, invalidCharacters);
			}

			SaveReportFileToConfiguration(fileName, source, reportContent);
		}

		public override void DeleteReport (string key, ReportSource source)
		{
            // Also reduces the key to its file name but, unlike AddReport, does not validate it.
            RemoveReportFromConfiguration(Path.GetFileName(key), source);
		}

		public override void SaveReportToFile (string key, ReportSource source, string path)
		{
			// The key is used as given, without Path.GetFileName, and an existing file at path is
			// overwritten.
			GetReportFileFromConfiguration(key, source, path);
		}

		/// <summary>
		/// Each subsection of the reports section supplies the owner name, and each of its
		/// parameters describes one report whose flags are copied onto a new config.
		/// </summary>
		public override ReportsRegistry CreateReportsRegistry ()
		{
			CrystalReportsRegistry registry = new CrystalReportsRegistry(Configuration, ConfigurationManager);
			ConfigurationSection	reportsSection = ReportsConfigurationHelper.GetReportsSection(Configuration);

			if (reportsSection != null)
			{
				foreach (ConfigurationSection section in reportsSection.GetSubsections().Values)
				{
					foreach (ConfigurationParameter parameter in section.GetParameters().Values)
					{
						ReportType	reportType		    = ReportsConfigurationHelper.GetReportTypeFromParameter(parameter);
						ReportSource reportSource		= ReportsConfigurationHelper.GetReportSourceFromParameter(parameter);
						string		reportKey		    = ReportsConfigurationHelper.GetReportKeyFromParameter(parameter);
						string		reportTitle		    = ReportsConfigurationHelper.GetReportTitleFromParameter(parameter);
                        bool        usesRowLevelSecurity = ReportsConfigurationHelper.GetReportUsesRowLevelSecurityFromParameter(parameter);
						bool		isReportLocalizable	= ReportsConfigurationHelper.GetReportIsLocalizableFromParameter(parameter);
						bool        isGridFilterable    = ReportsConfigurationHelper.GetReportSupportsGridFilterFromParameter(parameter);
                        bool        usesColumnMapping   = ReportsConfigurationHelper.GetReportUsesColumnMappingFromParameter(parameter);

						IReportConfig reportConfig	= CreateReportConfig(reportType, reportSource, reportKey, reportTitle, section.Name);
						
						reportConfig.IsLocalizable = isReportLocalizable;
                        reportConfig.UsesRowLevelSecurity = usesRowLevelSecurity;
						reportConfig.SupportsGridFilter = isGridFilterable;
                        reportConfig.UsesColumnMapping = usesColumnMapping;

						// Only result-set reports carry a query text and table list; other types
						// get no table queries here.
						if (reportType == ReportType.ResultSet)
						{
							string queryText		            = ReportsConfigurationHelper.GetReportQuery(parameter);
							string reportTableNames             = ReportsConfigurationHelper.GetTableList(parameter);

							reportConfig.UpdateReportTableQueries(new ReportTableQueryList(queryText, reportTableNames));
						}
						
						registry.Add(reportConfig);
					}
				}
			}
			else
			{
				// Raised only when the whole reports section is absent; a present but empty
				// section yields an empty registry.
				throw new ReportingException(ReportingErrorCode.ReportsConfigurationMissing, new object[0]);
			}

			// Runs after the registry is built; a failure is only logged, so the registry is still
			// returned.
			EnsureApplicationDSN();
			
			return registry;
		}

		public override int GetReportParameterCount(IReportConfig reportConfig, bool releaseResources = true)
		{
			// With releaseResources the work happens on a clone disposed in finally, leaving the
			// registry's config without a loaded document; otherwise the given config is changed
			// and kept. A non-Crystal config gives null here and is rejected inside the try.
			var crystalReportConfig = (releaseResources ? reportConfig.Clone() : reportConfig) as CrystalReportConfig;

			try
			{
				if (crystalReportConfig == null)
				{
					throw new ReportingException(ErrorCode.InvalidArgument, reportConfig);
				}
				// The report file is copied again on every call, and a document is created only
				// when none is loaded yet.
				SetLocalReportFile(crystalReportConfig);
				if (crystalReportConfig.ReportDocument == null)
				{
					crystalReportConfig.CreateReportDocument();
				}
				// The count comes from the Crystal document's parameter field collection.
				return ((ReportDocument)crystalReportConfig.ReportDocument).ParameterFields.Count;
			}
			finally
			{
				if (releaseResources && crystalReportConfig != null)
				{
					crystalReportConfig.Dispose();
				}
			}
		}

		/// <summary>
		/// Initialize and create the report document of a config registered inside the provided registry under the provided key.
		/// </summary>
		/// <param name="reportsRegistry">The registry containing the report configuration.</param>
		/// <param name="reportKey">The key of the config used to locate the report to output.</param>
		/// <param name="filters">The collection of filters to apply to the report.</param>
		/// <param name="releaseResources">true if the configuration is only used locally to generate this report instance, false otherwise.</param>
		/// <returns>The report's content as a stream of bytes ready to be exploited.</returns>
		public override Stream CreateReport(ReportsRegistry reportsRegistry, string reportKey, ReportFilterFieldList filters = null, bool releaseResources = true)
		{
			// A customized copy of the report takes precedence over the standard one.
			IReportConfig reportConfig = GetReportConfig(reportsRegistry, reportKey);

			var localReportConfig = (releaseResources ? reportConfig.Clone() : reportConfig);

			try
			{
				if (filters != null)
				{
					// Filters are stored on the local config before initialization, so with
					// releaseResources they never reach the registry's config.
					localReportConfig.UpdateFilteredBy (filters);
				}

				// Needs client credentials for the current thread; only their token is handed to
				// the report.
				InitializeReportDocument(localReportConfig, GetClientCredentialsFromContext().Token);

				var crystalReport = (ReportDocument)localReportConfig.ReportDocument;

				var reportStream = crystalReport.ExportToStream(ReportExportFormatType);

				// The exported stream is rewound so the caller reads from the start; the caller
				// owns and must dispose it, while finally disposes only the cloned config.
				reportStream.Position = 0;

				return reportStream;
			}
			finally
			{
				if (releaseResources && localReportConfig != null)
				{
					localReportConfig.Dispose();
				}
			}
		}

		/// <summary>
		/// Fetch the right report configuration from the registry.
		/// </summary>
		/// <param name="reportsRegistry">The registry containing the report configurations.</param>
		/// <param name="reportKey">The unique key identifier for this report.</param>
		/// <returns>The report configuration.</returns>
		private IReportConfig GetReportConfig(ReportsRegistry reportsRegistry, string reportKey)
		{
			IReportConfig reportConfig;

			// For "Sales.rpt" the lookup tries "Sales_custom.rpt" first and falls back to
			// "Sales.rpt".
			string customReportKey = GetCustomReportKey(reportKey);

			if (reportsRegistry.Contains(customReportKey))
			{
				reportConfig = reportsRegistry[customReportKey];
			}
			else if (reportsRegistry.Contains(reportKey))
			{
				reportConfig = reportsRegistry[reportKey];
			}
			else
			{
				throw new ReportingException(ReportingErrorCode.ReportNotFoundInConfiguration, reportKey);
			}

			return reportConfig;
		}

		#region IComponentImpl

		#region Properties

		public InstanceCreationStrategyType CreationStrategyType
		{
			get
			{
				return _creationStrategyType;
			}
			internal set
			{
                _creationStrategyType = value;
			}
		}
		#endregion

		#region Methods

		/// <summary>
		/// Repeated calls are no-ops until OnReinit clears the flag.
		/// </summary>
		public override void OnInit (object initData)
		{
			if (_isInitialized)
			{
				return;
			}
			
			_isInitialized = true;
		}

		/// <summary>
		/// Clears the flag first so that OnInit runs its body again.
		/// </summary>
		public override void OnReinit (object initData)
		{
			Log.InfoForce(ServiceLoggingCategory, "Reinitializing Reporting Service...");
			
			_isInitialized = false;
			
			OnInit(initData);
		}

		public override void OnRegister ()
		{

		}

		public override void OnDispose ()
		{
		}

		public override void OnRelease ()
		{
		}

		#endregion Methods
		#endregion

 
		#region private methods

		/// <summary>
		/// Without an extension the suffix is simply appended, e.g. "Sales" becomes "Sales_custom".
		/// </summary>
		private static string GetCustomReportKey(string reportKey)
		{
			return Path.GetFileNameWithoutExtension(reportKey) + CustomReportKeySuffix +
				   Path.GetExtension (reportKey);
		}

		private static void SetLocalReportFile(CrystalReportConfig reportConfig)
		{
			// Path.GetTempFileName creates an empty file, which is then overwritten with the
			// report binary.
			string tempFileLocation = Path.GetTempFileName();

			GetReportFileFromConfiguration(reportConfig.ReportKey, reportConfig.ReportSource, tempFileLocation);

			reportConfig.SetLocalReportPath(tempFileLocation);
		}

		/// <summary>
		/// Locates the binary section for the prefixed key under "ReportsConfig" and writes its
		/// bytes to path, replacing any existing file.
		/// </summary>
		private static void GetReportFileFromConfiguration (string key, ReportSource source, string path)
		{
			string processedReportKey		 = PrefixKeyFromSourceType(key, source);
			ConfigurationLocator locator	 = ConfigurationLocatorFactory.GetReportsConfigurationLocator("ReportsConfig", processedReportKey);
			
			using (Configuration config = ConfigurationFactory.GetInstance())
			{
				ConfigurationSection section = config.GetRootSection(locator, ConfigurationContentType.Binary);

				if (section != null)
				{
					byte[] blob	= section.ConfigurationData.Content;
							
					File.WriteAllBytes(path, blob);
				}
				else
				{
					throw new ReportingException(ReportingErrorCode.ReportNotFoundInConfiguration, processedReportKey);
				}
			}
		}
		
		/// <summary>
		/// Upserts the binary: an existing section gets its content replaced; otherwise a new
		/// section is created at "Reports/" plus the prefixed key and saved through the same
		/// locator.
		/// </summary>
		private static void SaveReportFileToConfiguration (string key, ReportSource source, byte[] content)
		{
			string processedReportKey		 = PrefixKeyFromSourceType(key, source);
			ConfigurationLocator locator	 = ConfigurationLocatorFactory.GetReportsConfigurationLocator("ReportsConfig", processedReportKey);
			
			using (Configuration config = ConfigurationFactory.GetInstance())
			{
				ConfigurationSection section = config.GetRootSection (locator, ConfigurationContentType.Binary);

				if (section != null)
				{
					section.ConfigurationData.Content = content;
					
					config.SetSection(locator, section);
				}
				else
				{
					section = new ConfigurationSection("Reports/" + processedReportKey, "/", null);
					
					ConfigurationData configData = new ConfigurationData(section);
					configData.Content = content;
				
					section.ConfigurationData = configData;
				
					config.SetSection(locator, section);
				}
			}
		}

		/// <summary>
		/// Deletes the section at "Reports/" plus the prefixed key, which matches the path used
		/// when SaveReportFileToConfiguration creates a section.
		/// </summary>
		private static void RemoveReportFromConfiguration (string key, ReportSource source)
		{
			string processedReportKey				 = PrefixKeyFromSourceType(key, source);
			ConfigurationLocator locator = ConfigurationLocatorFactory.GetReportsConfigurationLocator ("ReportsConfig", processedReportKey);

			using (Configuration config = ConfigurationFactory.GetInstance ())
			{
				config
					.DeleteSection (locator, "Reports/" + processedReportKey);
			}
		}
		
		/// <summary>
		/// Only User and System sources are accepted; any other value raises InvalidArgument naming
		/// the source.
		/// </summary>
		private static string PrefixKeyFromSourceType (string key, ReportSource source)
		{
			string processedKey = string.Empty;
			
			switch (source)
			{
				case ReportSource.User:
				{
					processedKey = CustomReportKeyPrefix + key;
					break;
				}
				case ReportSource.System:
				{
					processedKey = SystemReportKeyPrefix + key;							  
					break;
				}
				default:
				{
					throw new ReportingException(ErrorCode.InvalidArgument, "source", source.ToString());
				}
			}

			return processedKey;
		}

		/// <summary>
		/// A failed DSN creation is logged as a ReportingException instead of being thrown.
		/// </summary>
		private static void EnsureApplicationDSN ()
		{
			using (DataAccess dao = DataAccessFactory.GetInstance())
			{
				if (!dao.CreateTrackItDSN())
				{
					Log.Error (new ReportingException(ReportingErrorCode.UnableToCreateDSN));
				}
			}
		}

		#endregion private methods
		public override AbstractReportingObserver Observer
		{
			[System.Diagnostics.DebuggerNonUserCode]
			get
			{
				return _observer;
			}
			[System.Diagnostics.DebuggerNonUserCode]
			set
			{
				_observer = value;
			}
		}

		/// <summary>
		/// This implementation has no network endpoint: Host always reads "N/A", Port always reads
		/// -1, and both setters ignore their values.
		/// </summary>
		public override string Host
		{
			[System.Diagnostics.DebuggerNonUserCode]
			get
			{
				return "N/A";
			}
			[System.Diagnostics.DebuggerNonUserCode]
			set
			{
			}
		}

		public override int Port
		{
			[System.Diagnostics.DebuggerNonUserCode]
			get
			{
				return -1;
			}
			[System.Diagnostics.DebuggerNonUserCode]
			set
			{
			}
		}
		
		#region ReportSchedule
		/// <summary>
		/// Each schedule method passes straight to ReportScheduleDAO; BaseException subclasses are
		/// rethrown unchanged and any other exception is wrapped in a ReportingException.
		/// </summary>
		public override ReportSchedule GetReportSchedule(DBSession session, object id)
		{
			try
			{
				return ReportScheduleDAO.Instance().Retrieve(session, id);
			}
			catch (BaseException)
			{
				throw;
			}
			catch (Exception e)
			{
				throw new ReportingException(e);
			}
		}

		public override void DeleteReportSchedule(DBSession session, ReportSchedule o)
		{
			try
			{
				ReportScheduleDAO.Instance().Delete(session, o);
			}
			catch (BaseException)
			{
				throw;
			}
			catch (Exception e)
			{
				throw new ReportingException(e);
			}

		}

		public override void PersistReportSchedule(DBSession session, ReportSchedule o)
		{
			try
			{
				ReportScheduleDAO.Instance().Persist(session, o);
			}
			catch (BaseException)
			{
				throw;
			}
			catch (Exception e)
			{
				throw new ReportingException(e);
			}
		}

		public override ReportScheduleCollection GetAllEnabledReportSchedules(DBSession session)
		{
			try
			{
				return ReportScheduleDAO.Instance().GetAllEnabledSchedules(session);
			}
			catch (BaseException)
			{
				throw;
			}
			catch (Exception e)
			{
				throw new ReportingException(e);
			}

		}

		#endregion ReportSchedule
		#region IComponentImpl
		/// <summary>
		/// Authenticates as the "Reporting" component once and reuses the result for this
		/// instance's lifetime.
		/// </summary>
		internal SecurityCredentials GetComponentCredentials()
		{
			if (_generatedComponentCredentials != null)
			{
				return _generatedComponentCredentials;
			}
			ComponentName component = CreateComponentName();
			using (Security	SecurityProvider = SecurityFactory.GetInstance())
			{
				_generatedComponentCredentials = SecurityProvider.Authenticate(component);
			}
			return _generatedComponentCredentials;
		}
		/// <summary>
		/// Stores credentials for the current thread, replacing any earlier entry for the same
		/// thread id.
		/// </summary>
		internal void SetClientCredentialsInContext(TrackIt.Core.Credential.SecurityCredentials credentials)
		{
			lock (ContextMapLock)
			{
				int threadId = SystemUtility.CurrentThreadId;
				if (ThreadingContextMap.ContainsKey(threadId))
				{
					ThreadingContextMap.Remove(threadId);
				}
				ThreadingContextMap[threadId] = credentials;
			}
		}
		/// <summary>
		/// Throws CredentialsNotInContextException when the current thread has no entry, so
		/// context-based calls fail unless SetClientCredentialsInContext ran first on the same
		/// thread.
		/// </summary>
		internal SecurityCredentials GetClientCredentialsFromContext()
		{
			SecurityCredentials credentials;
			lock (ContextMapLock)
			{
				int threadId = SystemUtility.CurrentThreadId;
				if (ThreadingContextMap.ContainsKey(threadId))
				{
					credentials = ThreadingContextMap[threadId];
				}
				else
				{
					throw new CredentialsNotInContextException(CredentialsErrorCode.NoCredentialsInContext);
				}
			}
			return credentials;
		}
		/// <summary>
		/// Does nothing when the current thread has no entry.
		/// </summary>
		internal void RemoveClientCredentialsFromContext()
		{
			lock (ContextMapLock)
			{
				int threadId = SystemUtility.CurrentThreadId;
				if (ThreadingContextMap.ContainsKey(threadId))
				{
					ThreadingContextMap.Remove(threadId);
				}
			}
		}
		private ComponentName CreateComponentName()
		{

			string componentName = "Reporting";
			// The password is derived from the component name by ComponentEncryption.
			string componentPassword = ComponentEncryption.CreateComponentPassword(componentName);
			ComponentName component = new ComponentName(componentName, componentPassword);
			return component;
		}


		#endregion
		/// <summary>
		/// Always returns null.
		/// </summary>
		public override InstanceInformation GetInstanceInformation()
		{

			return null;

		}

		public override void Dispose()
		{

		}
	}
}
