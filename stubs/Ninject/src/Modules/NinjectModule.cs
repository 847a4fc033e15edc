// Stand-in for the Ninject library: a module groups bindings and adds them to a kernel on load.
using System;
using Ninject.Planning.Bindings;
using Ninject.Syntax;

namespace Ninject.Modules
{
    /// <summary>
    /// Subclasses declare their bindings in Load(). The kernel calls Load() when the module is
    /// loaded, and every Bind/Rebind made there goes into that kernel.
    /// </summary>
    public abstract class NinjectModule : BindingRoot
    {
        /// <summary>The kernel the module is loaded into; null before it is loaded.</summary>
        public StandardKernel Kernel { get; private set; }

        public abstract void Load();

        internal void OnLoad(StandardKernel kernel)
        {
            this.Kernel = kernel;
            this.Load();
        }

        protected override void AddBinding(Binding binding)
        {
            this.KernelOrThrow().AddBindingCore(binding);
        }

        protected override void RemoveBindings(Type service)
        {
            this.KernelOrThrow().RemoveBindingsCore(service);
        }

        private StandardKernel KernelOrThrow()
        {
            if (this.Kernel == null)
                throw new InvalidOperationException("Module " + this.GetType().FullName + " is not loaded into a kernel; bindings can only be added from Load().");
            return this.Kernel;
        }
    }
}
