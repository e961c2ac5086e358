/*
 * Holds a fixed description of a running component instance. The constructor stores each of its
 * string arguments unchanged, and the private setters keep the object from changing after
 * creation.
 */
namespace TrackIt.Framework.Component
{
    /// <summary>
    /// Describes a running component instance.
    /// </summary>
    public sealed class InstanceInformation
    {
        /// <summary>
        /// All ten parameters are strings passed by position, so swapping two arguments still
        /// compiles; keep call sites in this order.
        /// </summary>
        public InstanceInformation(string instanceId, string componentName, string componentType, string productVersion,
            string host, string port, string concurrencyType, string implementationClassName,
            string implementationInstanceType, string implementationAssemblyVersion)
        {
            InstanceId = instanceId;
            ComponentName = componentName;
            ComponentType = componentType;
            ProductVersion = productVersion;
            Host = host;
            Port = port;
            ConcurrencyType = concurrencyType;
            ImplementationClassName = implementationClassName;
            ImplementationInstanceType = implementationInstanceType;
            ImplementationAssemblyVersion = implementationAssemblyVersion;
        }

        public string InstanceId { get; private set; }
        public string ComponentName { get; private set; }
        public string ComponentType { get; private set; }
        public string ProductVersion { get; private set; }
        public string Host { get; private set; }
        /// <summary>
        /// Kept as text, with no parsing or range check of the port number.
        /// </summary>
        public string Port { get; private set; }
        public string ConcurrencyType { get; private set; }
        public string ImplementationClassName { get; private set; }
        public string ImplementationInstanceType { get; private set; }
        public string ImplementationAssemblyVersion { get; private set; }
    }
}
