/*
 * Runs the Reporting component in-process. OnInit stores the caller's credentials and gets a
 * CrystalReportingImpl through a creation strategy that is chosen once per process from
 * configuration. It wraps that implementation in ReportingSecure and hands it to a new
 * ReportingInterceptor. Every report operation then follows one pattern: trace in, observer Pre
 * hook, interceptor call, observer Post hook, trace out. BaseException passes through unchanged
 * and any other exception is wrapped in ReportingException. The static fields and ObjectLock are
 * shared by all instances, so strategy setup, registration, disposal and release across wrappers
 * serialize on one lock; OnInit must run before any operation.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Collections.Generic;
using System.IO;

using TrackIt.Core.Credential;
using TrackIt.Core.DataAccess;
using TrackIt.Core.Localization;
using TrackIt.Framework.Component;
using TrackIt.Utility.Common; 
using CrystalDecisions.Shared;
using TrackIt.Core.BOM.Reporting;
using TrackIt.Core.Configuration;
using TrackIt.Framework.ErrorHandling;
using Logging = TrackIt.Utility.Common.Logging;

namespace TrackIt.Business.Reporting.CrystalReportingImpl
{
    public sealed class ReportingLocal : Reporting
    {
        #region Members Declaration Area
        /// <summary>
        /// Static, so this single lock guards strategy setup and the interceptor lifecycle calls of
        /// every ReportingLocal instance in the process, not only this one.
        /// </summary>
        private static object ObjectLock = new object();
        /// <summary>
        /// Static flags that limit warnings. Once a failed dispose or release has been logged,
        /// later failures of the same kind stay silent until a successful call sets the flag back
        /// to true.
        /// </summary>
        private static bool _logOnDisposeError = true;
        private static bool _logOnReleaseError = true; 
        /// <summary>
        /// Read from DeploymentSpec during strategy setup, then passed to the strategy each time an
        /// implementation instance is requested.
        /// </summary>
        private static string ImplementationClassName;
        /// <summary>
        /// Built on the first GetInstanceInformation call and then returned to every instance,
        /// since the field is static.
        /// </summary>
        private static InstanceInformation InstanceInfo;
        
        // the CreationStrategy instance is initialized by the first thread reaching the code protected by
        // the "lock (ObjectLock)" - the first one initializes CreationStrategy 
        private static IInstanceCreationStrategy CreationStrategy;
        /// <summary>
        /// Read from DeploymentSpec once and copied onto every implementation instance that
        /// GetImplementationInstance returns.
        /// </summary>
        private static InstanceCreationStrategyType CreationStrategyType;
        // this flag is used to ensure that CreationStrategy is initialized

        private static bool IsCreationStrategyInitialized;        

        /// <summary>
        /// Set by the first Dispose call, so a later call from code or from the finalizer does not
        /// call OnDispose again.
        /// </summary>
        private bool _disposed;
        /// <summary>
        /// Captured by OnInit. It is passed to the interceptor, to implementation instances that
        /// get initialized, and to the singleton on OnReinit.
        /// </summary>
        private SecurityCredentials _credentials;

        // interceptor to access Secure Delegator Component
        private ReportingInterceptor _interceptor;

        // observes this component
        private AbstractReportingObserver _observer;
        /// <summary>
        /// Filled lazily by ImplementationAssemblyVersion; null means the version has not been
        /// looked up yet.
        /// </summary>
        private string _implementationAssemblyVersion = null;

        #endregion

        #region Property Accessors Area 

        /// <summary>
        /// Optional. Every operation checks it for null before calling the Pre and Post hooks, and
        /// OnDispose resets it to null.
        /// </summary>
        public override AbstractReportingObserver Observer
        {
            get { return _observer; }
            set { _observer = value; }
        }

        /// <summary>
        /// Returns the local machine name; the setter accepts and discards any value.
        /// </summary>
        public override string Host
        {
            get { return Environment.MachineName; }
            set { }
        }

        /// <summary>
        /// Always -1; the setter discards its value, so assigning a port has no effect.
        /// </summary>
        public override int Port
        {
            get { return -1; }
            set { }
        }
        /// <summary>
        /// Because the cached object is static, every instance gets the same InstanceInformation
        /// built with the class name and assembly version known at the first call. Apart from those
        /// and the Local instance type, the fields are fixed placeholders such as N/A and
        /// localhost.
        /// </summary>
        public override InstanceInformation GetInstanceInformation()
        {
            if (InstanceInfo == null)
            {
                InstanceInfo = new InstanceInformation(
                    "N/A",  // instance Id
                    "Reporting", // component name
                    "Component", // component type
                    "N/A", // product version
                    "localhost", // host
                    "N/A", // port
                    "N/A", // concurrency type
                    ImplementationClassName, // implementation class name
                    ComponentInstanceType.Local.ToString(), // impl class instance type
                    ImplementationAssemblyVersion);
            }

            return InstanceInfo;
        }

        /// <summary>
        /// Looked up once per instance through SystemUtility and reused on later reads.
        /// </summary>
        private String ImplementationAssemblyVersion
        {
            get
            {
                if (_implementationAssemblyVersion == null)
                {
                    _implementationAssemblyVersion = SystemUtility.GetAssemblyVersionAsString(this);
                }
                return _implementationAssemblyVersion;
            }

        }
        #endregion

        /// <summary>
        /// Finalizer path that reaches the same Dispose(bool) as Dispose(), so OnDispose still runs
        /// if the caller never disposed. Dispose() suppresses this path.
        /// </summary>
        ~ReportingLocal()
        {
            Dispose(false);
        }

        #region Public Method Implimentation Area

        /// <summary>
        /// Every wrapper keeps this order: start a trace, Pre hook, interceptor call, Post hook,
        /// end the trace. A failure at any step skips the rest, including the Post hook and
        /// TraceOut. If OnInit never ran or OnDispose cleared the interceptor, the call throws
        /// NullReferenceException, which is not a BaseException and so reaches the caller wrapped
        /// in ReportingException.
        /// </summary>
        public override IReportConfig CreateReportConfig(ReportType type, ReportSource source, string key, string title, string owner)
        {
            IReportConfig retval = null;

            try
            {
                Stopwatch sw = Logging.Log.TraceIn(Reporting.ServiceLoggingCategory);
                if (Observer != null) Observer.PreCreateReportConfig(type, source, key, title, owner);

                // Failures leave the method by exception, so retval's null start value reaches the
                // caller only when the interceptor itself returns null.
                retval = _interceptor.CreateReportConfig(type, source, key, title, owner);

                if (Observer != null) Observer.PostCreateReportConfig(type, source, key, title, owner);
                Logging.Log.TraceOut(Reporting.ServiceLoggingCategory, sw);
            }
            catch (BaseException)
            {
                throw;
            }
            catch (System.Exception ex)
            {
                throw new ReportingException(ex);
            }
            return retval;
        }

        /// <summary>
        /// Overload taking an already loaded report document object instead of a key. The object is
        /// forwarded as given, with the same hooks and exception mapping.
        /// </summary>
        public override IReportConfig CreateReportConfig(ReportType type, ReportSource source, object reportDocument, string title, string owner)
        {
            IReportConfig retval = null;

            try
            {
                Stopwatch sw = Logging.Log.TraceIn(Reporting.ServiceLoggingCategory);
                if (Observer != null) Observer.PreCreateReportConfig(type, source, reportDocument, title, owner);

                retval = _interceptor.CreateReportConfig(type, source, reportDocument, title, owner);

                if (Observer != null) Observer.PostCreateReportConfig(type, source, reportDocument, title, owner);
                Logging.Log.TraceOut(Reporting.ServiceLoggingCategory, sw);
            }
            catch (BaseException)
            {
                throw;
            }
            catch (System.Exception ex)
            {
                throw new ReportingException(ex);
            }
            return retval;
        }

        /// <summary>
        /// This overload and the three after it differ only in the data argument forwarded: a
        /// session token, a prepared DataSet, table queries, or table queries with a
        /// caller-supplied DBSession.
        /// </summary>
        public override void InitializeReportDocument(IReportConfig reportConfig, string sessionToken)
        {
            try
            {
                Stopwatch sw = Logging.Log.TraceIn(Reporting.ServiceLoggingCategory);
                if (Observer != null) Observer.PreInitializeReportDocument(reportConfig, sessionToken);

                _interceptor.InitializeReportDocument(reportConfig, sessionToken);

                if (Observer != null) Observer.PostInitializeReportDocument(reportConfig, sessionToken);
                Logging.Log.TraceOut(Reporting.ServiceLoggingCategory, sw);
            }
            catch (BaseException)
            {
                throw;
            }
            catch (System.Exception ex)
            {
                throw new ReportingException(ex);
            }
        }

        public override void InitializeReportDocument(IReportConfig reportConfig, DataSet reportData)
        {
            try
            {
                Stopwatch sw = Logging.Log.TraceIn(Reporting.ServiceLoggingCategory);
                if (Observer != null) Observer.PreInitializeReportDocument(reportConfig, reportData);

                // The DataSet reference goes straight to the interceptor; this wrapper neither
                // reads nor changes it.
                _interceptor.InitializeReportDocument(reportConfig, reportData);

                if (Observer != null) Observer.PostInitializeReportDocument(reportConfig, reportData);
                Logging.Log.TraceOut(Reporting.ServiceLoggingCategory, sw);
            }
            catch (BaseException)
            {
                throw;
            }
            catch (System.Exception ex)
            {
                throw new ReportingException(ex);
            }
        }

        public override void InitializeReportDocument(IReportConfig reportConfig, IEnumerable<ReportTableQuery> tableQueries)
        {
            try
            {
                Stopwatch sw = Logging.Log.TraceIn(Reporting.ServiceLoggingCategory);
                if (Observer != null) Observer.PreInitializeReportDocument(reportConfig, tableQueries);

                _interceptor.InitializeReportDocument(reportConfig, tableQueries);

                if (Observer != null) Observer.PostInitializeReportDocument(reportConfig, tableQueries);
                Logging.Log.TraceOut(Reporting.ServiceLoggingCategory, sw);
            }
            catch (BaseException)
            {
                throw;
            }
            catch (System.Exception ex)
            {
                throw new ReportingException(ex);
            }
        }

        /// <summary>
        /// The caller's DBSession is forwarded unchanged; this wrapper neither opens nor closes it.
        /// </summary>
        public override void InitializeReportDocument(IReportConfig reportConfig, IEnumerable<ReportTableQuery> tableQueries, DBSession session)
        {
            try
            {
                Stopwatch sw = Logging.Log.TraceIn(Reporting.ServiceLoggingCategory);
                if (Observer != null) Observer.PreInitializeReportDocument(reportConfig, tableQueries, session);

                _interceptor.InitializeReportDocument(reportConfig, tableQueries, session);

                if (Observer != null) Observer.PostInitializeReportDocument(reportConfig, tableQueries, session);
                Logging.Log.TraceOut(Reporting.ServiceLoggingCategory, sw);
            }
            catch (BaseException)
            {
                throw;
            }
            catch (System.Exception ex)
            {
                throw new ReportingException(ex);
            }
        }

        /// <summary>
        /// The UpdateReportData overloads mirror the DataSet, table-query and session forms of
        /// InitializeReportDocument, but call the Update hooks instead.
        /// </summary>
        public override void UpdateReportData(IReportConfig reportConfig, DataSet reportData)
        {
            try
            {
                Stopwatch sw = Logging.Log.TraceIn(Reporting.ServiceLoggingCategory);
                if (Observer != null) Observer.PreUpdateReportData(reportConfig, reportData);

                _interceptor.UpdateReportData(reportConfig, reportData);

                if (Observer != null) Observer.PostUpdateReportData(reportConfig, reportData);
                Logging.Log.TraceOut(Reporting.ServiceLoggingCategory, sw);
            }
            catch (BaseException)
            {
                throw;
            }
            catch (System.Exception ex)
            {
                throw new ReportingException(ex);
            }
        }

        public override void UpdateReportData(IReportConfig reportConfig, IEnumerable<ReportTableQuery> tableQueries)
        {
            try
            {
                Stopwatch sw = Logging.Log.TraceIn(Reporting.ServiceLoggingCategory);
                if (Observer != null) Observer.PreUpdateReportData(reportConfig, tableQueries);

                _interceptor.UpdateReportData(reportConfig, tableQueries);

                if (Observer != null) Observer.PostUpdateReportData(reportConfig, tableQueries);
                Logging.Log.TraceOut(Reporting.ServiceLoggingCategory, sw);
            }
            catch (BaseException)
            {
                throw;
            }
            catch (System.Exception ex)
            {
                throw new ReportingException(ex);
            }
        }

        /// <summary>
        /// As in the matching InitializeReportDocument overload, the session belongs to the caller
        /// and is only passed along.
        /// </summary>
        public override void UpdateReportData(IReportConfig reportConfig, IEnumerable<ReportTableQuery> tableQueries, DBSession session)
        {
            try
            {
                Stopwatch sw = Logging.Log.TraceIn(Reporting.ServiceLoggingCategory);
                if (Observer != null) Observer.PreUpdateReportData(reportConfig, tableQueries, session);

                _interceptor.UpdateReportData(reportConfig, tableQueries, session);

                if (Observer != null) Observer.PostUpdateReportData(reportConfig, tableQueries, session);
                Logging.Log.TraceOut(Reporting.ServiceLoggingCategory, sw);
            }
            catch (BaseException)
            {
                throw;
            }
            catch (System.Exception ex)
            {
                throw new ReportingException(ex);
            }
        }

        public override bool IsValidReportFileName(string reportFileName, out string invalidNameCharacters)
        {
            bool retval = false;

            try
            {
                Stopwatch sw = Logging.Log.TraceIn(Reporting.ServiceLoggingCategory);
                if (Observer != null) Observer.PreIsValidReportFileName(reportFileName, out invalidNameCharacters);

                retval = _interceptor.IsValidReportFileName(reportFileName, out invalidNameCharacters);

                // invalidNameCharacters is the out argument of up to three calls, so the caller
                // gets the value assigned last. That is the Post hook's value when an observer is
                // set, otherwise the interceptor's.
                if (Observer != null) Observer.PostIsValidReportFileName(reportFileName, out invalidNameCharacters);
                Logging.Log.TraceOut(Reporting.ServiceLoggingCategory, sw);
            }
            catch (BaseException)
            {
                throw;
            }
            catch (System.Exception ex)
            {
                throw new ReportingException(ex);
            }
            return retval;
        }

        /// <summary>
        /// The report key, its source and its raw content are forwarded together; the Pre hook sees
        /// them before the interceptor does.
        /// </summary>
        public override void AddReport(string key, ReportSource source, byte[] reportContent)
        {
            try
            {
                Stopwatch sw = Logging.Log.TraceIn(Reporting.ServiceLoggingCategory);
                if (Observer != null) Observer.PreAddReport(key, source, reportContent);

                _interceptor.AddReport(key, source, reportContent);

                if (Observer != null) Observer.PostAddReport(key, source, reportContent);
                Logging.Log.TraceOut(Reporting.ServiceLoggingCategory, sw);
            }
            catch (BaseException)
            {
                throw;
            }
            catch (System.Exception ex)
            {
                throw new ReportingException(ex);
            }
        }

        /// <summary>
        /// Deletion is keyed by the same key and source pair that AddReport takes.
        /// </summary>
        public override void DeleteReport(string key, ReportSource source)
        {
            try
            {
                Stopwatch sw = Logging.Log.TraceIn(Reporting.ServiceLoggingCategory);
                if (Observer != null) Observer.PreDeleteReport(key, source);

                _interceptor.DeleteReport(key, source);

                if (Observer != null) Observer.PostDeleteReport(key, source);
                Logging.Log.TraceOut(Reporting.ServiceLoggingCategory, sw);
            }
            catch (BaseException)
            {
                throw;
            }
            catch (System.Exception ex)
            {
                throw new ReportingException(ex);
            }
        }

        /// <summary>
        /// The path is forwarded as given. Any IO failure from the interceptor that is not a
        /// BaseException reaches the caller as a ReportingException.
        /// </summary>
        public override void SaveReportToFile(string key, ReportSource source, string path)
        {
            try
            {
                Stopwatch sw = Logging.Log.TraceIn(Reporting.ServiceLoggingCategory);
                if (Observer != null) Observer.PreSaveReportToFile(key, source, path);

                _interceptor.SaveReportToFile(key, source, path);

                if (Observer != null) Observer.PostSaveReportToFile(key, source, path);
                Logging.Log.TraceOut(Reporting.ServiceLoggingCategory, sw);
            }
            catch (BaseException)
            {
                throw;
            }
            catch (System.Exception ex)
            {
                throw new ReportingException(ex);
            }
        }

        /// <summary>
        /// Returns whatever registry the interceptor builds; the hooks take no arguments here.
        /// </summary>
        public override ReportsRegistry CreateReportsRegistry()
        {
            ReportsRegistry retval = null;

            try
            {
                Stopwatch sw = Logging.Log.TraceIn(Reporting.ServiceLoggingCategory);
                if (Observer != null) Observer.PreCreateReportsRegistry();

                retval = _interceptor.CreateReportsRegistry();

                if (Observer != null) Observer.PostCreateReportsRegistry();
                Logging.Log.TraceOut(Reporting.ServiceLoggingCategory, sw);
            }
            catch (BaseException)
            {
                throw;
            }
            catch (System.Exception ex)
            {
                throw new ReportingException(ex);
            }
            return retval;
        }

        public override int GetReportParameterCount(IReportConfig reportConfig, bool releaseResources = true)
        {
            // The -1 start value cannot reach the caller: either the interceptor's count is
            // assigned or an exception leaves the method. releaseResources defaults to true and is
            // forwarded unchanged.
            int retval = -1;

            try
            {
                Stopwatch sw = Logging.Log.TraceIn(Reporting.ServiceLoggingCategory);
                if (Observer != null) Observer.PreGetReportParameterCount(reportConfig, releaseResources);

                retval = _interceptor.GetReportParameterCount(reportConfig, releaseResources);

                if (Observer != null) Observer.PostGetReportParameterCount(reportConfig, releaseResources);
                Logging.Log.TraceOut(Reporting.ServiceLoggingCategory, sw);
            }
            catch (BaseException)
            {
                throw;
            }
            catch (System.Exception ex)
            {
                throw new ReportingException(ex);
            }
            return retval;
        }

        /// <summary>
        /// filters defaults to null and releaseResources to true; both reach the observer and the
        /// interceptor unchanged. The returned Stream comes straight from the interceptor, and this
        /// wrapper does not close it.
        /// </summary>
        public override Stream CreateReport(ReportsRegistry reportsRegistry, string reportKey, ReportFilterFieldList filters = null, bool releaseResources = true)
        {
            Stream retval = null;

            try
            {
                Stopwatch sw = Logging.Log.TraceIn(Reporting.ServiceLoggingCategory);
                if (Observer != null) Observer.PreCreateReport(reportsRegistry, reportKey, filters, releaseResources);

                retval = _interceptor.CreateReport(reportsRegistry, reportKey, filters, releaseResources);

                if (Observer != null) Observer.PostCreateReport(reportsRegistry, reportKey, filters, releaseResources);
                Logging.Log.TraceOut(Reporting.ServiceLoggingCategory, sw);
            }
            catch (BaseException)
            {
                throw;
            }
            catch (System.Exception ex)
            {
                throw new ReportingException(ex);
            }
            return retval;
        }

        /// <summary>
        /// id is typed as object and forwarded without conversion, together with the caller's
        /// session.
        /// </summary>
        public override ReportSchedule GetReportSchedule(DBSession session, object id)
        {
            ReportSchedule retval = null;

            try
            {
                Stopwatch sw = Logging.Log.TraceIn(Reporting.ServiceLoggingCategory);
                if (Observer != null) Observer.PreGetReportSchedule(session, id);

                retval = _interceptor.GetReportSchedule(session, id);

                if (Observer != null) Observer.PostGetReportSchedule(session, id);
                Logging.Log.TraceOut(Reporting.ServiceLoggingCategory, sw);
            }
            catch (BaseException)
            {
                throw;
            }
            catch (System.Exception ex)
            {
                throw new ReportingException(ex);
            }
            return retval;
        }

        /// <summary>
        /// The schedule object and session go to the Pre hook, the interceptor and the Post hook in
        /// that order.
        /// </summary>
        public override void DeleteReportSchedule(DBSession session, ReportSchedule o)
        {
            try
            {
                Stopwatch sw = Logging.Log.TraceIn(Reporting.ServiceLoggingCategory);
                if (Observer != null) Observer.PreDeleteReportSchedule(session, o);

                _interceptor.DeleteReportSchedule(session, o);

                if (Observer != null) Observer.PostDeleteReportSchedule(session, o);
                Logging.Log.TraceOut(Reporting.ServiceLoggingCategory, sw);
            }
            catch (BaseException)
            {
                throw;
            }
            catch (System.Exception ex)
            {
                throw new ReportingException(ex);
            }
        }

        /// <summary>
        /// Same forwarding as DeleteReportSchedule, through the Persist hooks instead.
        /// </summary>
        public override void PersistReportSchedule(DBSession session, ReportSchedule o)
        {
            try
            {
                Stopwatch sw = Logging.Log.TraceIn(Reporting.ServiceLoggingCategory);
                if (Observer != null) Observer.PrePersistReportSchedule(session, o);

                _interceptor.PersistReportSchedule(session, o);

                if (Observer != null) Observer.PostPersistReportSchedule(session, o);
                Logging.Log.TraceOut(Reporting.ServiceLoggingCategory, sw);
            }
            catch (BaseException)
            {
                throw;
            }
            catch (System.Exception ex)
            {
                throw new ReportingException(ex);
            }
        }

        /// <summary>
        /// Returns the interceptor's collection as is; only the session is forwarded.
        /// </summary>
        public override ReportScheduleCollection GetAllEnabledReportSchedules(DBSession session)
        {
            ReportScheduleCollection retval = null;

            try
            {
                Stopwatch sw = Logging.Log.TraceIn(Reporting.ServiceLoggingCategory);
                if (Observer != null) Observer.PreGetAllEnabledReportSchedules(session);

                retval = _interceptor.GetAllEnabledReportSchedules(session);

                if (Observer != null) Observer.PostGetAllEnabledReportSchedules(session);
                Logging.Log.TraceOut(Reporting.ServiceLoggingCategory, sw);
            }
            catch (BaseException)
            {
                throw;
            }
            catch (System.Exception ex)
            {
                throw new ReportingException(ex);
            }
            return retval;
        }

        #endregion

        #region Dispose Method Implimetation Area

        /// <summary>
        /// Runs OnDispose at most once, then suppresses the finalizer so it does not repeat the
        /// work.
        /// </summary>
        public override void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// disposeManagedResources does not change what happens: both paths call OnDispose, guarded
        /// by _disposed.
        /// </summary>
        private void Dispose(bool disposeManagedResources)
        {

            if (!_disposed)
            {
                OnDispose();

                _disposed = true;
            }
        }
        #endregion

        #region TrackIt Framework Component Interface Impl Area

        public override void OnInit(object initData)
        {
            // The cast sits before the try, so initData of another type throws
            // InvalidCastException unwrapped. Failures while building the interceptor chain become
            // ReportingException with ComponentInitializationError.
            _credentials = (SecurityCredentials)initData;
            try
            {
                InitializeInterceptorInstance();
            }
            catch (BaseException)
            {
                throw;
            }
            catch (System.Exception ex)
            {
                throw new ReportingException(ex, ErrorCode.ComponentInitializationError, "ReportingLocal");
            }
        }

        /// <summary>
        /// Only a singleton implementation is re-initialized, and only after strategy setup; for
        /// other strategies the call does nothing. The credentials passed are the ones OnInit
        /// stored, not initData.
        /// </summary>
        public override void OnReinit(object initData)
        {
            if (IsCreationStrategyInitialized && 
                CreationStrategy is SingletonInstanceCreationStrategy)
            {
                lock (ObjectLock)
                {
                    CrystalReportingImpl CrystalReportingInst = (CrystalReportingImpl)CreationStrategy.GetInstance(ImplementationClassName);
                    CrystalReportingInst.OnReinit(_credentials);                
                }

            }
        }

        /// <summary>
        /// The order matters. The implementation must exist before ReportingSecure wraps it, and
        /// the interceptor is initialized with the credentials before it receives the secure
        /// delegator that leads to the implementation.
        /// </summary>
        private void InitializeInterceptorInstance()
        {
            CrystalReportingImpl CrystalReportingInst = GetImplementationInstance();
            IReportingSecureDelegator secureDelegator = new ReportingSecure(CrystalReportingInst);

            // Each call yields a new interceptor; InterceptorHelper caches only its type.
            _interceptor = InterceptorHelper.GetInterceptorInstance();
            _interceptor.OnInit(_credentials);
            _interceptor.SecureDelegator = secureDelegator;
        }

        /// <summary>
        /// Double-checked setup. The unlocked flag test lets callers skip the lock once setup is
        /// done, and the second test inside the lock stops a thread that was waiting from repeating
        /// the setup. Setup is the only code that reads the deployment spec, so the strategy and
        /// class name stay fixed for the life of the process.
        /// </summary>
        private CrystalReportingImpl GetImplementationInstance()
        {
            CrystalReportingImpl CrystalReportingInst = null;

            if (!IsCreationStrategyInitialized)
            {
                lock (ObjectLock)
                {
                    if (!IsCreationStrategyInitialized)
                    {
                        ImplementationClassName = ConfigurationManager.DeploymentSpec.ImplementationClass;

                        CreationStrategyType = ConfigurationManager.DeploymentSpec.InstanceCreationStrategy;

                        ConfigurationSection componentFrameworkConfigSection = RampComponentConfiguration.GetComponentFrameworkConfigurationSection();

                        // The parameter name is the strategy enum member's name followed by
                        // InstanceCreationStrategy. Its Class attribute holds the type name that
                        // Type.GetType resolves.
                        string strategyClassTypeName = componentFrameworkConfigSection
                                                        .GetParameter(Enum.GetName(typeof(InstanceCreationStrategyType), CreationStrategyType) + "InstanceCreationStrategy")
                                                        .GetAttribute("Class").Value;

                        // Type.GetType returns null for an unknown name, and CreateInstance then
                        // throws. The flag is set only at the end, so a failed setup leaves
                        // IsCreationStrategyInitialized false and the next caller retries it.
                        System.Type cStrategyClass = System.Type.GetType(strategyClassTypeName);

                        CreationStrategy = (IInstanceCreationStrategy)System.Activator.CreateInstance(cStrategyClass);
                        Logging.Log.Debug(Reporting.ServiceLoggingCategory, "Using " + CreationStrategy + " to obtain instance of CrystalReportingImpl");
                    }

                    // Checked on every pass through the lock, including by threads that found
                    // setup already done.
                    if (CreationStrategy == null)
                    {
                        throw new ReportingException(ErrorCode.ComponentInitializationError, "Reporting Strategy");
                    }

                    // Every caller that takes the lock initializes the singleton with its own
                    // credentials: the one doing setup and any already waiting for the lock.
                    // Callers arriving after the flag is set skip this and get the instance below
                    // without OnInit.
                    if (CreationStrategy is SingletonInstanceCreationStrategy)
                    {
                        CrystalReportingInst = (CrystalReportingImpl)CreationStrategy.GetInstance(ImplementationClassName);
                        CrystalReportingInst.OnInit(_credentials);
                    }

                    IsCreationStrategyInitialized = true;
                }
            }

            // Reached by every caller that did not get a singleton above. Only the always-create
            // strategy gets OnInit here; for other strategies the returned instance is used
            // without calling OnInit.
            if (CrystalReportingInst == null)
            {
                
                CrystalReportingInst = (CrystalReportingImpl)CreationStrategy.GetInstance(ImplementationClassName);
                

                if (CreationStrategy is AlwaysCreateInstanceCreationStrategy)
                {
                    CrystalReportingInst.OnInit(_credentials);
                }
            }
            // The strategy type is set on the instance on every call, whichever path produced it.
            CrystalReportingInst.CreationStrategyType = CreationStrategyType;
            return CrystalReportingInst;
        }

        /// <summary>
        /// Serialized through the static lock with the other lifecycle calls of all instances. It
        /// fails as ReportingException if the interceptor was never created or has already been
        /// cleared.
        /// </summary>
        public override void OnRegister()
        {

            try
            {
                lock (ObjectLock)
                {
                    _interceptor.OnRegister();
                }
            }
            catch (BaseException)
            {
                throw;
            }
            catch (System.Exception ex)
            {
                throw new ReportingException(ex);
            }
        }
        

        /// <summary>
        /// Unlike the operations, failures here are logged, not thrown. The finally block clears
        /// the interceptor and observer even when the interceptor's OnDispose fails, so later
        /// operations on this instance fail. Example across any instances: disposals that fail,
        /// fail, succeed, fail log warnings only for the first and fourth, since the flag is
        /// static.
        /// </summary>
        public override void OnDispose()
        {
            
            try
            {
                lock (ObjectLock)
                {
                    if (_interceptor != null)
                    {
                        _interceptor.OnDispose();
                    }
                    _logOnDisposeError = true;
                }
                
            }
            catch (System.Exception err)
            {
                if (_logOnDisposeError)
                {
                    Logging.Log.Warn(Reporting.ServiceLoggingCategory, "Problems disposing Local Wrapper. Details: " + err.Message);
                    _logOnDisposeError = false;
                }
            }
            finally
            {
                _interceptor = null;
                Observer = null;
            }
        }

        /// <summary>
        /// Follows the same logging rule with its own flag, but the interceptor and observer are
        /// left in place after a release.
        /// </summary>
        public override void OnRelease()
        {
            try
            {
                lock (ObjectLock)
                {
                    if (_interceptor != null)
                    {
                        _interceptor.OnRelease();
                    }
                    _logOnReleaseError = true;
                }
            }
            catch (System.Exception err)
            {
                if (_logOnReleaseError)
                {
                    Logging.Log.Warn(Reporting.ServiceLoggingCategory, "Problems releasing Local Wrapper. Details: " + err.Message);
                    _logOnReleaseError = false;
                }
            }
        }
        #endregion
    }

    // utility class to resolve the ReportingInterceptor type only once
    internal static class InterceptorHelper
    {
        private static object _interceptorCreationLock = new object();
        /// <summary>
        /// Stays null when no interceptor class is configured, which selects the base
        /// ReportingInterceptor.
        /// </summary>
        private static System.Type _interceptorClassReflectedType;
        /// <summary>
        /// Volatile, so a thread that sees true without taking the lock also sees the type written
        /// before the flag.
        /// </summary>
        private static volatile bool _interceptorClassInitialized;

        /// <summary>
        /// Resolves the configured interceptor type once per process and creates a new instance on
        /// every call.
        /// </summary>
        public static ReportingInterceptor GetInterceptorInstance()
        {
            ReportingInterceptor interceptorInstance = null;
            if (!_interceptorClassInitialized)
            {
                lock (_interceptorCreationLock)
                {
                    if (!_interceptorClassInitialized)
                    {
                        try
                        {
                            string interceptorClassName = Reporting.ConfigurationManager.DeploymentSpec.InterceptorClass;

                            // A null or empty class name is not an error: the flag is still set,
                            // and the base class is used from then on.
                            if (ValueUtility.IsNotEmptyOrNullString(interceptorClassName))
                            {
                                _interceptorClassReflectedType = System.Type.GetType(interceptorClassName);

                                if (_interceptorClassReflectedType == null)
                                {
                                    // An unresolvable name throws before the flag is set, so every
                                    // later call retries the lookup and throws again.
                                    throw new ReportingException(ErrorCode.ComponentInitializationError,
                                                                  "Service Interceptor type: " + interceptorClassName);
                                }
                            }

                            _interceptorClassInitialized = true;
                        }
                        catch (BaseException)
                        {
                            throw;
                        }
                        catch (System.Exception ex)
                        {
                            throw new ReportingException(ex, ErrorCode.ComponentInitializationError,
                                                          "Service Interceptor");
                        }
                    }
                }
            }

            if (_interceptorClassReflectedType != null)
            {
                // The configured type needs a constructor with no parameters and must derive from
                // ReportingInterceptor. Otherwise CreateInstance or the cast throws outside the
                // try, unwrapped here, and OnInit then wraps it as a ReportingException.
                interceptorInstance = (ReportingInterceptor)System.Activator.CreateInstance(_interceptorClassReflectedType);
            }
            else
            {
                interceptorInstance = new ReportingInterceptor();
            }

            return interceptorInstance;
        }
    }
}
