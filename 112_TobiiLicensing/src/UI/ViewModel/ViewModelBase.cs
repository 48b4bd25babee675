/*
 * Base class for view models that raise property change notifications, either by property name or
 * by a lambda naming the property, so that renames are checked by the compiler.
 */
namespace Tobii.Licensing.UI.ViewModel
{
    using System;
    using System.Linq.Expressions;
    using System.Runtime.Serialization;

    [DataContract]
    public class ViewModelBase : System.ComponentModel.INotifyPropertyChanged
    {
        #region INotifyPropertyChanged Members

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        protected void NotifyPropertyChanged<TProperty>(Expression<Func<TProperty>> property)
        {
            if (property == null)
                throw new ArgumentNullException("property");
            var lambda = (LambdaExpression)property;

            MemberExpression memberExpression;
            // A conversion in the lambda wraps the member access in a unary node, for example when
            // TProperty is object and the property is a value type. The member is taken from
            // inside that node, so () => Count still yields "Count".
            var unaryExpression = lambda.Body as UnaryExpression;

            if (unaryExpression != null)
                memberExpression = (MemberExpression)unaryExpression.Operand;
            else
                memberExpression = (MemberExpression)lambda.Body;

            NotifyPropertyChanged(memberExpression.Member.Name);
        }

        #endregion
    }
}
