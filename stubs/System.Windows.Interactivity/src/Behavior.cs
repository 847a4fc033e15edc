// Stand-in for System.Windows.Interactivity.Behavior and Behavior<T>.
namespace System.Windows.Interactivity
{
    /// <summary>
    /// A piece of behavior attached to one element through <see cref="Interaction.GetBehaviors"/>.
    /// </summary>
    public abstract class Behavior : DependencyObject
    {
        private readonly Type associatedType;

        internal Behavior(Type associatedType)
        {
            this.associatedType = associatedType;
        }

        /// <summary>The element this behavior is attached to, or null.</summary>
        protected DependencyObject AssociatedObject { get; private set; }

        /// <summary>The type of element this behavior can be attached to.</summary>
        protected Type AssociatedType
        {
            get { return this.associatedType; }
        }

        /// <summary>Attaches this behavior to an element (once; again to the same element does nothing).</summary>
        public void Attach(DependencyObject dependencyObject)
        {
            if (dependencyObject == this.AssociatedObject)
                return;
            if (this.AssociatedObject != null)
                throw new InvalidOperationException("The behavior is already attached to another element.");
            if (dependencyObject != null && !this.associatedType.IsInstanceOfType(dependencyObject))
                throw new InvalidOperationException(string.Format("{0} can only be attached to a {1}, not to a {2}.",
                    this.GetType().Name, this.associatedType.Name, dependencyObject.GetType().Name));
            this.AssociatedObject = dependencyObject;
            if (dependencyObject != null)
                this.OnAttached();
        }

        /// <summary>Detaches this behavior from its element.</summary>
        public void Detach()
        {
            if (this.AssociatedObject == null)
                return;
            this.OnDetaching();
            this.AssociatedObject = null;
        }

        /// <summary>Called after the behavior is attached; AssociatedObject is set.</summary>
        protected virtual void OnAttached()
        {
        }

        /// <summary>Called before the behavior is detached; AssociatedObject is still set.</summary>
        protected virtual void OnDetaching()
        {
        }
    }

    /// <summary>
    /// A behavior for elements of type <typeparamref name="T"/>.
    /// </summary>
    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected Behavior()
            : base(typeof(T))
        {
        }

        /// <summary>The element this behavior is attached to, or null.</summary>
        protected new T AssociatedObject
        {
            get { return (T)base.AssociatedObject; }
        }
    }
}
