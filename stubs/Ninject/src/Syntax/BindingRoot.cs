// Stand-in for the Ninject library: Bind<T>() / Rebind<T>() and the fluent To<U>() /
// InSingletonScope() syntax, shared by the kernel and the modules.
using System;
using Ninject.Planning.Bindings;

namespace Ninject.Syntax
{
    /// <summary>
    /// Something bindings can be added to: the kernel itself or a module while it is loaded.
    /// </summary>
    public abstract class BindingRoot
    {
        /// <summary>
        /// Adds a binding for T. A second binding of the same T makes Get&lt;T&gt;() fail with two
        /// matching bindings; use Rebind&lt;T&gt;() to replace one.
        /// </summary>
        public BindingBuilder<T> Bind<T>()
        {
            var binding = new Binding(typeof(T));
            this.AddBinding(binding);
            return new BindingBuilder<T>(binding);
        }

        /// <summary>
        /// Removes every binding of T (and any singleton built for it), then adds a new one.
        /// </summary>
        public BindingBuilder<T> Rebind<T>()
        {
            this.RemoveBindings(typeof(T));
            return this.Bind<T>();
        }

        protected abstract void AddBinding(Binding binding);

        protected abstract void RemoveBindings(Type service);
    }

    /// <summary>
    /// The syntax returned by Bind&lt;T&gt;(): To&lt;U&gt;() then optionally InSingletonScope().
    /// </summary>
    public sealed class BindingBuilder<T>
    {
        private readonly Binding binding;

        internal BindingBuilder(Binding binding)
        {
            this.binding = binding;
        }

        /// <summary>
        /// Builds U whenever T is requested. Transient unless InSingletonScope() follows.
        /// </summary>
        public BindingBuilder<T> To<TImplementation>() where TImplementation : T
        {
            this.binding.Implementation = typeof(TImplementation);
            return this;
        }

        /// <summary>
        /// Builds the implementation once per kernel and answers every request with that instance.
        /// </summary>
        public BindingBuilder<T> InSingletonScope()
        {
            this.binding.IsSingleton = true;
            return this;
        }
    }
}
