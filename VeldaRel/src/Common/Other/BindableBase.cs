using System;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace VeldaRel.Common.Other
{
    /// <summary>
    /// A class that provides a bindable base implementation.
    /// </summary>
    public abstract class BindableBase : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Sets the value of a property and notify of the change.
        /// </summary>
        /// <typeparam name="T">The type of property which value is to be set.</typeparam>
        /// <param name="storage">The reference to the property's back storage.</param>
        /// <param name="value">The value to be assigned to the propert.</param>
        /// <param name="propertyName">The name of the property. If it's not explicitly provided it
        /// will be set by the compiler with the property's name.</param>
        /// <returns>True if the property value was changed, otherwise false.</returns>
        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName]string propertyName = null)
        {
            // object.Equals treats two nulls as equal and otherwise uses the type's Equals. An
            // unchanged value raises no event and returns false.
            if (object.Equals(storage, value)) return false;
            // Storage is assigned before the event so handlers read the new value.
            storage = value;
            // When omitted, propertyName is filled in by CallerMemberName with the calling
            // property's name.
            OnPropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// Raises the <see cref="PropertyChanged"/> event.
        /// </summary>
        /// <param name="propertyName">The name of the property that changed and
        /// raised the event. If it's not provided explicitly, it will be set by the
        /// compiler with the property name.</param>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // The event is read once, so a handler removed at the same moment cannot cause a null
            // call.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raises the <see cref="PropertyChanged"/> event.
        /// </summary>
        /// <typeparam name="T">The type of the property that changed and
        /// raised the event. This is used to avoid providing the property name in a string format.
        /// Instead the compiler will infer it from the provided expression.</typeparam>
        /// <param name="propertyExpression">The property expression that identifies the property
        /// that changed and raised the event.</param>
        protected virtual void OnPropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            // The lambda body must be a plain member access, or the cast throws
            // InvalidCastException.
            this.OnPropertyChanged(((MemberExpression)propertyExpression.Body).Member.Name);
        }
    }
}
