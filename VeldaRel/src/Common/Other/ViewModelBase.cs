using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Threading;

namespace VeldaRel.Common.Other
{
    /// <summary>
    /// Base view model that raises PropertyChanged by name or by property expression. Dispose calls
    /// the virtual Dispose(true) so derived classes can release their resources.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged, IDisposable
    {
        #region Public

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Calls to this method, including evaluation of their arguments, are removed from builds
        /// without DEBUG.
        /// </summary>
        [Conditional("DEBUG")]
        [DebuggerStepThrough]
        protected void VerifyPropertyName(string propertyName)
        {
            var propertyMissing = GetType().GetProperty(propertyName) == null;
        }

        #endregion

        #region Public Static

        /// <summary>
        /// Uses the application's UI dispatcher, or the calling thread's dispatcher (created if that
        /// thread has none) when no application exists.
        /// </summary>
        public static void InvokeOnUIThread(Action action)
        {
            Dispatcher dispatchObject = Application.Current != null ? Application.Current.Dispatcher : Dispatcher.CurrentDispatcher;
            if (dispatchObject.CheckAccess())
                action();
            else
                dispatchObject.BeginInvoke(action);
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// Invoked when this object is being removed from the application
        /// and will be subject to garbage collection.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            // This class has no finalizer; the call only matters for derived classes that add one.
            GC.SuppressFinalize(this);
        }

        #endregion

        internal void RaisePropertyChanged(string propertyName)
        {
            this.OnPropertyChanged(propertyName);
        }

        #region Protected Members

        /// <summary>
        /// Raises this object's PropertyChanged event.
        /// </summary>
        /// <param name="propertyName">The property that has a new value.</param>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            this.VerifyPropertyName(propertyName);

            // Copying the delegate to a local means a handler removed between the check and the
            // call cannot cause a null invocation.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                var e = new PropertyChangedEventArgs(propertyName);
                handler(this, e);
            }
        }

        /// <summary>
        /// Raises this object's PropertyChanged event.
        /// </summary>
        /// <typeparam name="T">The type of the property that has a new value.</typeparam>
        /// <param name="propertyExpression">A Lambda expression representing the property that has a new value.</param>
        protected virtual void OnPropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            // The body must be a direct member access such as () => Name; any other expression
            // throws InvalidCastException.
            this.OnPropertyChanged(((MemberExpression)propertyExpression.Body).Member.Name);
        }

        /// <summary>
        /// Releases resources held by derived classes.
        /// </summary>
        /// <param name="disposing">Whether or not the object is disposing.</param>
        protected virtual void Dispose(bool disposing)
        {
        }

        #endregion // Protected Members
    }
}
