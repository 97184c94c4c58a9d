// Stand-in for the host program's NotifyPropertyChangedBase: the SetProperty overload that names
// the property by an expression.
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace Aurora.View
{
    public partial class NotifyPropertyChangedBase
    {
        protected bool SetProperty<T>(ref T field, T value, Expression<Func<T>> property)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }
            field = value;
            NotifyPropertyChanged(((MemberExpression)property.Body).Member.Name);
            return true;
        }
    }
}
