/*
 * Base class for INotifyPropertyChanged. Derived setters call OnPropertyChanged, which stores the
 * value and then notifies listeners, using the caller's member name as the property name.
 */
using System.Runtime.CompilerServices;

namespace TorvoTo._1000baseT1.Api.Misc
{
    /// <summary>
    /// Simple ViewModel, 
    /// </summary>
    public class ModelBase : System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

        public void InvokePropertyChanged([CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Assigns and notifies every time, so setting an equal value still raises PropertyChanged.
        /// </summary>
        public void OnPropertyChanged<T>(ref T storage, T value, [CallerMemberName] string? propertyName = null)
        {
            storage = value;
            InvokePropertyChanged(propertyName);
        }
    }
}
