// Stand-in for the Ninject library: a binding of a service type to the type that implements it.
using System;

namespace Ninject.Planning.Bindings
{
    /// <summary>
    /// What the kernel knows of one binding, readable without building anything
    /// (kernel.GetBindings(typeof(IService))).
    /// </summary>
    public interface IBinding
    {
        /// <summary>The bound service type (the T of Bind&lt;T&gt;()).</summary>
        Type Service { get; }

        /// <summary>The type that is built for the service (the U of To&lt;U&gt;()).</summary>
        Type Implementation { get; }

        /// <summary>True after InSingletonScope(): one instance per kernel.</summary>
        bool IsSingleton { get; }
    }

    /// <summary>
    /// A binding as the kernel keeps it; it also holds the singleton instance once built.
    /// </summary>
    public class Binding : IBinding
    {
        public Binding(Type service)
        {
            this.Service = service;
            // Until To<U>() is called, the service is bound to itself.
            this.Implementation = service;
        }

        public Type Service { get; }

        public Type Implementation { get; internal set; }

        public bool IsSingleton { get; internal set; }

        /// <summary>The instance built for a singleton binding, null until the first request.</summary>
        internal object Instance { get; set; }
    }
}
