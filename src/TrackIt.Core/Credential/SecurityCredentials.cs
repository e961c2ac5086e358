using System;
using TrackIt.Framework.ErrorHandling;

namespace TrackIt.Core.Credential
{
    /// <summary>
    /// The credentials that an authenticated caller passes to the components.
    /// </summary>
    public sealed class SecurityCredentials
    {
        public SecurityCredentials(string token)
        {
            Token = token;
        }

        /// <summary>
        /// The session token of the caller.
        /// </summary>
        public string Token { get; private set; }
    }

    /// <summary>
    /// Error codes of the credentials handling.
    /// </summary>
    public enum CredentialsErrorCode
    {
        NoCredentialsInContext = 2001
    }

    /// <summary>
    /// Thrown when a component is called with no credentials in its context.
    /// </summary>
    public class CredentialsNotInContextException : BaseException
    {
        public CredentialsNotInContextException(CredentialsErrorCode code, params object[] arguments)
            : base(null, code, arguments)
        {
        }
    }
}
