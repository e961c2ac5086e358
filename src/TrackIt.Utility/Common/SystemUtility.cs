using System;

namespace TrackIt.Utility.Common
{
    /// <summary>
    /// Facts about the running process.
    /// </summary>
    public static class SystemUtility
    {
        public static int CurrentThreadId
        {
            get { return Environment.CurrentManagedThreadId; }
        }

        /// <summary>
        /// The version of the assembly that defines the type of the given object.
        /// </summary>
        public static string GetAssemblyVersionAsString(object instance)
        {
            return instance.GetType().Assembly.GetName().Version.ToString();
        }
    }
}
