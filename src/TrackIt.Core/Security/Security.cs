// Stand-in for TrackIt's sign-in service, which is not part of the Reporting component:
// it accepts a component whose password is ComponentEncryption.CreateComponentPassword(name),
// refuses any other, and gives the accepted one credentials with a new session token.
using System;
using TrackIt.Core.Credential;
using TrackIt.Utility.Encryption;

namespace TrackIt.Core.Security
{
    /// <summary>
    /// The name and password with which a component authenticates itself.
    /// </summary>
    public sealed class ComponentName
    {
        public ComponentName(string name, string password)
        {
            Name = name;
            Password = password;
        }

        public string Name { get; private set; }
        public string Password { get; private set; }
    }

    /// <summary>
    /// Authenticates callers.
    /// </summary>
    public class Security : IDisposable
    {
        public SecurityCredentials Authenticate(ComponentName component)
        {
            if (component.Password != ComponentEncryption.CreateComponentPassword(component.Name))
            {
                throw new UnauthorizedAccessException("Authentication refused for " + component.Name);
            }
            return new SecurityCredentials(Guid.NewGuid().ToString());
        }

        public void Dispose()
        {
        }
    }

    public static class SecurityFactory
    {
        public static Security GetInstance()
        {
            return new Security();
        }
    }
}
