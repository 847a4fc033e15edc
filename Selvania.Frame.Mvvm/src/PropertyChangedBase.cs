/*
 * Raises property-change notifications for data binding; subclasses call OnPropertyChanged with a
 * property's name after changing its value.
 */
using System.ComponentModel;

namespace Selvania.Frame.Mvvm
{
    public class PropertyChangedBase : INotifyPropertyChanged
    {
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string PropertyName)
        {
            // The event is null when no handler is subscribed, so the call is skipped; otherwise
            // handlers receive this object as sender.
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(PropertyName));

        }
        #endregion
    }
}
