// Stand-in for System.Windows.Interactivity.BehaviorCollection.
using System.Collections.ObjectModel;

namespace System.Windows.Interactivity
{
    /// <summary>
    /// The behaviors of one element. Each behavior added is attached to that element, each one removed
    /// is detached from it.
    /// </summary>
    public sealed class BehaviorCollection : Collection<Behavior>
    {
        /// <summary>
        /// This stub's collection derives from Collection&lt;Behavior&gt;. The library's collection
        /// is a FreezableCollection, so the freezing and cloning of the real collection do not
        /// exist here.
        /// </summary>
        internal BehaviorCollection()
        {
        }

        /// <summary>The element the behaviors are attached to.</summary>
        public DependencyObject AssociatedObject { get; private set; }

        internal void Attach(DependencyObject obj)
        {
            if (this.AssociatedObject == obj)
                return;
            if (this.AssociatedObject != null)
                throw new InvalidOperationException("The behavior collection is already attached to another element.");
            this.AssociatedObject = obj;
            foreach (var behavior in this)
                behavior.Attach(obj);
        }

        internal void Detach()
        {
            foreach (var behavior in this)
                behavior.Detach();
            this.AssociatedObject = null;
        }

        protected override void InsertItem(int index, Behavior item)
        {
            if (item == null)
                throw new ArgumentNullException("item");
            if (this.Contains(item))
                throw new InvalidOperationException("The behavior is already in the collection.");
            base.InsertItem(index, item);
            if (this.AssociatedObject != null)
                item.Attach(this.AssociatedObject);
        }

        protected override void SetItem(int index, Behavior item)
        {
            if (item == null)
                throw new ArgumentNullException("item");
            var old = this[index];
            if (ReferenceEquals(old, item))
                return;
            if (this.Contains(item))
                throw new InvalidOperationException("The behavior is already in the collection.");
            old.Detach();
            base.SetItem(index, item);
            if (this.AssociatedObject != null)
                item.Attach(this.AssociatedObject);
        }

        protected override void RemoveItem(int index)
        {
            var old = this[index];
            base.RemoveItem(index);
            old.Detach();
        }

        protected override void ClearItems()
        {
            foreach (var behavior in this)
                behavior.Detach();
            base.ClearItems();
        }
    }
}
