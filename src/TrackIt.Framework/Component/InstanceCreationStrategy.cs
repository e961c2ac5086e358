using System;
using System.Collections.Generic;

namespace TrackIt.Framework.Component
{
    /// <summary>
    /// Obtains an instance of an implementation class, named by its assembly-qualified name.
    /// </summary>
    public interface IInstanceCreationStrategy
    {
        object GetInstance(string className);
    }

    /// <summary>
    /// Shares one instance per implementation class.
    /// </summary>
    public class SingletonInstanceCreationStrategy : IInstanceCreationStrategy
    {
        private readonly Dictionary<string, object> _instances = new Dictionary<string, object>();

        public object GetInstance(string className)
        {
            lock (_instances)
            {
                object instance;
                if (!_instances.TryGetValue(className, out instance))
                {
                    instance = AlwaysCreateInstanceCreationStrategy.CreateInstance(className);
                    _instances[className] = instance;
                }
                return instance;
            }
        }
    }

    /// <summary>
    /// Creates a new instance of the implementation class on each call.
    /// </summary>
    public class AlwaysCreateInstanceCreationStrategy : IInstanceCreationStrategy
    {
        public object GetInstance(string className)
        {
            return CreateInstance(className);
        }

        internal static object CreateInstance(string className)
        {
            return Activator.CreateInstance(Type.GetType(className, true));
        }
    }

    /// <summary>
    /// How a component is deployed: its implementation class, how instances of it are obtained,
    /// and the interceptor class in front of it (empty for the component's own interceptor).
    /// </summary>
    public sealed class DeploymentSpec
    {
        public string ImplementationClass { get; set; }
        public InstanceCreationStrategyType InstanceCreationStrategy { get; set; }
        public string InterceptorClass { get; set; }
    }
}
