/*
 * Base for the view models. SetProperty compares old and new values with the type's default
 * equality comparer. Only when they differ does it store the value and raise PropertyChanged under
 * the given name, returning whether it did.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace DorreLin
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Sets the field and notifies only when the value really changes.
        /// </summary>
        protected bool SetProperty<T>(ref T field, T value, string propertyName)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
