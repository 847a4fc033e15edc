// Stand-in for the Ninject library: the kernel that holds the bindings and builds the services by
// reflection, with constructor injection.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Ninject.Modules;
using Ninject.Planning.Bindings;
using Ninject.Syntax;

namespace Ninject
{
    /// <summary>
    /// Resolves a service from its binding (Bind&lt;T&gt;().To&lt;U&gt;()); a concrete class with no
    /// binding is built as it is. The constructor used is the one with the most parameters whose
    /// parameters can all be resolved (a bound or self-bindable type, or a parameter with a default
    /// value). A singleton binding is built once per kernel; other bindings build a new object on
    /// each request.
    /// </summary>
    public class StandardKernel : BindingRoot
    {
        private readonly List<Binding> bindings = new List<Binding>();

        public StandardKernel(params NinjectModule[] modules)
        {
            this.Load(modules);
        }

        /// <summary>
        /// Loads the modules: each one's Load() runs and its bindings go into this kernel.
        /// </summary>
        public void Load(params NinjectModule[] modules)
        {
            this.Load((IEnumerable<NinjectModule>)modules);
        }

        public void Load(IEnumerable<NinjectModule> modules)
        {
            if (modules == null)
                throw new ArgumentNullException(nameof(modules));
            foreach (var module in modules)
            {
                if (module == null)
                    throw new ArgumentNullException(nameof(modules), "A module to load is null.");
                module.OnLoad(this);
            }
        }

        /// <summary>
        /// Returns the instance for T, building it (and what its constructor needs) as required.
        /// Throws ActivationException when T cannot be resolved.
        /// </summary>
        public T Get<T>()
        {
            return (T)this.Resolve(typeof(T), new List<Type>());
        }

        /// <summary>
        /// The bindings registered for the service type, without building anything.
        /// </summary>
        public IEnumerable<IBinding> GetBindings(Type service)
        {
            if (service == null)
                throw new ArgumentNullException(nameof(service));
            return this.BindingsOf(service).Cast<IBinding>().ToList();
        }

        protected override void AddBinding(Binding binding)
        {
            this.AddBindingCore(binding);
        }

        protected override void RemoveBindings(Type service)
        {
            this.RemoveBindingsCore(service);
        }

        internal void AddBindingCore(Binding binding)
        {
            lock (this.bindings)
                this.bindings.Add(binding);
        }

        internal void RemoveBindingsCore(Type service)
        {
            lock (this.bindings)
                this.bindings.RemoveAll(b => b.Service == service);
        }

        private List<Binding> BindingsOf(Type service)
        {
            lock (this.bindings)
                return this.bindings.Where(b => b.Service == service).ToList();
        }

        /// <param name="path">The implementation types being built on this request, outermost first.</param>
        private object Resolve(Type service, List<Type> path)
        {
            var matches = this.BindingsOf(service);
            if (matches.Count > 1)
                throw new ActivationException(Describe(service, path,
                    "more than one matching binding is available (" +
                    string.Join(", ", matches.Select(b => b.Implementation.FullName)) + ")."));
            if (matches.Count == 1)
                return this.Activate(matches[0], path);
            if (IsSelfBindable(service))
                return this.Build(service, service, path);
            throw new ActivationException(Describe(service, path,
                "no matching bindings are available, and the type is not self-bindable."));
        }

        private object Activate(Binding binding, List<Type> path)
        {
            if (!binding.IsSingleton)
                return this.Build(binding.Service, binding.Implementation, path);
            lock (binding)
            {
                if (binding.Instance == null)
                    binding.Instance = this.Build(binding.Service, binding.Implementation, path);
                return binding.Instance;
            }
        }

        private object Build(Type service, Type implementation, List<Type> path)
        {
            if (!IsSelfBindable(implementation))
                throw new ActivationException(Describe(service, path,
                    "it is bound to " + implementation.FullName + ", which cannot be instantiated."));
            if (path.Contains(implementation))
                throw new ActivationException(Describe(service, path,
                    "a cyclical dependency was detected between the constructors of " + implementation.FullName + " and its dependencies."));

            var constructors = implementation.GetConstructors(BindingFlags.Public | BindingFlags.Instance)
                .OrderByDescending(c => c.GetParameters().Length);
            foreach (var constructor in constructors)
            {
                var parameters = constructor.GetParameters();
                if (!parameters.All(this.CanResolve))
                    continue;

                path.Add(implementation);
                try
                {
                    var arguments = parameters
                        .Select(p => this.CanResolveType(p.ParameterType) ? this.Resolve(p.ParameterType, path) : p.DefaultValue)
                        .ToArray();
                    return constructor.Invoke(arguments);
                }
                catch (TargetInvocationException ex) when (ex.InnerException != null)
                {
                    // An exception thrown by the constructor itself reaches the caller as it is.
                    ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                    throw;
                }
                finally
                {
                    path.RemoveAt(path.Count - 1);
                }
            }
            throw new ActivationException(Describe(service, path,
                "no public constructor of " + implementation.FullName + " has parameters that can all be resolved."));
        }

        private bool CanResolve(ParameterInfo parameter)
        {
            return this.CanResolveType(parameter.ParameterType) || parameter.HasDefaultValue;
        }

        private bool CanResolveType(Type type)
        {
            return this.BindingsOf(type).Count > 0 || IsSelfBindable(type);
        }

        /// <summary>
        /// A concrete class with a public constructor can be built without a binding.
        /// </summary>
        private static bool IsSelfBindable(Type type)
        {
            return type.IsClass && !type.IsAbstract && !type.ContainsGenericParameters
                && type != typeof(string) && !type.IsArray && !typeof(Delegate).IsAssignableFrom(type)
                && type.GetConstructors(BindingFlags.Public | BindingFlags.Instance).Length > 0;
        }

        private static string Describe(Type service, List<Type> path, string reason)
        {
            var message = "Error activating " + service.FullName + ": " + reason;
            if (path.Count > 0)
                message += " Activation path: " + string.Join(" -> ", path.Select(t => t.FullName)) + " -> " + service.FullName + ".";
            return message;
        }
    }
}
