using System;

namespace TrackIt.Framework.ErrorHandling
{
    /// <summary>
    /// Base of all TrackIt exceptions: keeps the number of its error code and the arguments of the error.
    /// </summary>
    public abstract class BaseException : Exception
    {
        private readonly int _code;
        private readonly object[] _arguments;

        /// <summary>
        /// Wraps an unexpected exception that has no error code of its own.
        /// </summary>
        protected BaseException(Exception innerException)
            : base(innerException.Message, innerException)
        {
            _arguments = new object[0];
        }

        /// <summary>
        /// Creates an exception for an error code (of any of the TrackIt error code enumerations) and its arguments.
        /// </summary>
        protected BaseException(Exception innerException, Enum code, object[] arguments)
            : base(string.Format("{0} ({1}): {2}", code, Convert.ToInt32(code), string.Join(", ", arguments ?? new object[0])), innerException)
        {
            _code = Convert.ToInt32(code);
            _arguments = arguments ?? new object[0];
        }

        /// <summary>
        /// The number of the error code; 0 for a wrapped exception.
        /// </summary>
        public int Code
        {
            get { return _code; }
        }

        /// <summary>
        /// The arguments of the error.
        /// </summary>
        public object[] Arguments
        {
            get { return _arguments; }
        }
    }
}
