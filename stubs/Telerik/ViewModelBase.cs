// Stand-in for Telerik's ViewModelBase (not served by any package registry): only the members VeldaRel uses.
using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace Telerik.Windows.Controls
{
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the property the expression names, e.g. OnPropertyChanged(() => Name).
        /// </summary>
        protected void OnPropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            var member = (MemberExpression)propertyExpression.Body;
            var handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(member.Member.Name));
        }
    }
}
