using System;
using System.Security.Cryptography;
using System.Text;

namespace TrackIt.Utility.Encryption
{
    /// <summary>
    /// Passwords with which TrackIt components authenticate themselves.
    /// </summary>
    public static class ComponentEncryption
    {
        // The secret key of the password hash, made anew in each process: a component's name alone gives no password.
        private static readonly byte[] PasswordKey = RandomNumberGenerator.GetBytes(32);

        /// <summary>
        /// The password of a component: a hash of its name, keyed with this process's secret.
        /// </summary>
        public static string CreateComponentPassword(string componentName)
        {
            // The 32-byte HMAC-SHA256 becomes a 44-character Base64 password. The key is made anew
            // in each process, so passwords made by another process do not match.
            return Convert.ToBase64String(HMACSHA256.HashData(PasswordKey, Encoding.UTF8.GetBytes(componentName)));
        }
    }
}
