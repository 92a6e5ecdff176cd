/*
 * Base class for view models that stores property values in a dictionary keyed by property name.
 * It raises PropertyChanged only when a stored value actually changes. Derived properties call Get
 * and Set without naming themselves, because CallerMemberName supplies the key.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace TorvaNia.Base.Models
{
    public class Bindable : INotifyPropertyChanged
    {
        Dictionary<string, object> _properties = new Dictionary<string, object>();

        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <returns>The value.</returns>
        /// <param name="name">Name.</param>
        /// <typeparam name="T">The 1st type parameter.</typeparam>
        protected T Get<T>([CallerMemberName] string name = null)
        {
            object value = null;
            // A missing key and a stored null both yield default(T), so an unset bool reads false
            // and an unset int reads 0.
            if (_properties.TryGetValue(name, out value))
                return value != null ? (T)value : default(T);
            return default(T);
        }

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="value">Value.</param>
        /// <param name="name">Name.</param>
        /// <typeparam name="T">The 1st type parameter.</typeparam>
        protected void Set<T>(T value, [CallerMemberName] string name = null)
        {
            // Comparing with the current value suppresses the event for repeated assignments. An
            // unset int counts as equal to 0, so setting 0 first raises nothing.
            if (object.Equals(value, Get<T>(name)))
                return;

            _properties[name] = value;
            OnPropertyChanged(name);
        }



        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Copying the delegate to a local first keeps a subscriber that detaches between the
            // null check and the call from causing a null invocation.
            var handler = PropertyChanged;
            if (null != handler)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
