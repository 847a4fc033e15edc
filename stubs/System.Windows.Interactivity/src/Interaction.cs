// Stand-in for System.Windows.Interactivity.Interaction: the attached collection of behaviors.
namespace System.Windows.Interactivity
{
    /// <summary>
    /// Holds the attached property <c>Interaction.Behaviors</c>. XAML reads the collection through
    /// <see cref="GetBehaviors"/> and adds its items to it; the collection is made on first read and
    /// is bound to the element it belongs to, so every behavior added is attached to that element.
    /// </summary>
    public static class Interaction
    {
        // Registered under another name than "Behaviors" so that XAML always goes through GetBehaviors
        // (get the collection, then add to it) and never tries to set the property.
        private static readonly DependencyProperty BehaviorsStoreProperty =
            DependencyProperty.RegisterAttached("BehaviorsStore", typeof(BehaviorCollection), typeof(Interaction),
                new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Gets the behaviors of an element, making an empty collection attached to it on first use.
        /// </summary>
        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            if (obj == null)
                throw new ArgumentNullException("obj");
            var behaviors = (BehaviorCollection)obj.GetValue(BehaviorsStoreProperty);
            if (behaviors == null)
            {
                behaviors = new BehaviorCollection();
                obj.SetValue(BehaviorsStoreProperty, behaviors);
                behaviors.Attach(obj);
            }
            return behaviors;
        }
    }
}
