    using System;
    using System.ComponentModel;

namespace PageLift7.ViewModel
{
    /// <summary>
    /// Base of the view models: stores a property's value and tells the bindings it changed.
    /// </summary>
    public class ViewModelPropertyHandler : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Stores value and raises PropertyChanged with the name given, even when the value is the
        /// same. A null name tells the bindings that every property changed.
        /// </summary>
        protected void SetProperty<T>(ref T storage, T value, String propertyName)
        {
            storage = value;

            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
