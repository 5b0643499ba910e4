/*
 * Base class for view models: a subclass calls OnPropertyChanged with a property name after it
 * changes a value, so WPF bindings read it again; nothing is raised when no handler is attached.
 */
using System.ComponentModel;

namespace wellevia.Common
{
    /// <summary>
    /// Provides support for INotifyPropertyChanged for properties
    /// </summary>
    public class BasePropertyChanged : INotifyPropertyChanged
    {
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
