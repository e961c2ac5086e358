/*
 * Defines the Reporting error codes and three exception types over BaseException.
 * ReportingException offers overloads with and without an inner exception, for both the general
 * ErrorCode type and ReportingErrorCode. InvalidReportException and ReportInitializationException
 * narrow these overloads down to the cases each one takes.
 */
using System;
using TrackIt.Framework.ErrorHandling;

namespace TrackIt.Business.Reporting
{
    /// <summary>
    /// Error codes of the Reporting component.
    /// </summary>
    public enum ReportingErrorCode
    {
        /// <summary>
        /// Only the first code is fixed. Each later member is one greater than the one before it:
        /// InvalidReportFileName is 5002 and UnableToApplyParameter is 5017. Inserting a member
        /// mid-list shifts every code after it.
        /// </summary>
        WrongReportObjectType = 5001,
        InvalidReportFileName,
        ReportsConfigurationMissing,
        ReportNotFoundInConfiguration,
        ReportKeyAlreadyExists,
        UnableToCreateDSN,
        InvalidJoinOperator,
        RefreshReport,
        UnableToCreateReportDocument,
        UnableToSetDatabaseLogin,
        UnableToVerifyDatabase,
        UnableToApplyDataSet,
        UnableToRemoveFilter,
        UnableToApplyFilter,
        UnableToApplySortOrder,
        UnableToApplyGrouping,
        UnableToApplyParameter
    }

    /// <summary>
    /// An error of the Reporting component.
    /// </summary>
    public class ReportingException : BaseException
    {
        public ReportingException(Exception innerException)
            : base(innerException)
        {
        }

        /// <summary>
        /// Passes null as the inner exception to the base constructor.
        /// </summary>
        public ReportingException(ErrorCode code, params object[] arguments)
            : base(null, code, arguments)
        {
        }

        public ReportingException(Exception innerException, ErrorCode code, params object[] arguments)
            : base(innerException, code, arguments)
        {
        }

        /// <summary>
        /// The ReportingErrorCode overloads let callers pass a component code directly.
        /// </summary>
        public ReportingException(ReportingErrorCode code, params object[] arguments)
            : base(null, code, arguments)
        {
        }

        public ReportingException(Exception innerException, ReportingErrorCode code, params object[] arguments)
            : base(innerException, code, arguments)
        {
        }
    }

    /// <summary>
    /// A report object or report file that the component cannot use.
    /// </summary>
    public class InvalidReportException : ReportingException
    {
        /// <summary>
        /// Wraps another exception without a code.
        /// </summary>
        public InvalidReportException(Exception innerException)
            : base(innerException)
        {
        }

        /// <summary>
        /// InvalidReportException has no overload that combines an inner exception with a code.
        /// </summary>
        public InvalidReportException(ErrorCode code, params object[] arguments)
            : base(code, arguments)
        {
        }

        public InvalidReportException(ReportingErrorCode code, params object[] arguments)
            : base(code, arguments)
        {
        }
    }

    /// <summary>
    /// A report document that could not be set up as its configuration asks.
    /// </summary>
    public class ReportInitializationException : ReportingException
    {
        /// <summary>
        /// Takes a general ErrorCode without an inner exception.
        /// </summary>
        public ReportInitializationException(ErrorCode code, params object[] arguments)
            : base(code, arguments)
        {
        }

        /// <summary>
        /// Takes a ReportingErrorCode together with the exception that caused the failure.
        /// </summary>
        public ReportInitializationException(Exception innerException, ReportingErrorCode code, params object[] arguments)
            : base(innerException, code, arguments)
        {
        }
    }
}
