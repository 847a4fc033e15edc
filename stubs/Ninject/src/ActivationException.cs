// Stand-in for the Ninject library: the exception thrown when a service cannot be resolved.
using System;

namespace Ninject
{
    /// <summary>
    /// Thrown by the kernel when it cannot build the requested service: no binding and not
    /// self-bindable, several bindings, no constructor it can satisfy, or a cyclical dependency.
    /// </summary>
    public class ActivationException : Exception
    {
        public ActivationException(string message) : base(message)
        {
        }

        public ActivationException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
