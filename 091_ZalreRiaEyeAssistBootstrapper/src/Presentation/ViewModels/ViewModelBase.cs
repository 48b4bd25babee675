/*
 * Implements INotifyPropertyChanged with a string overload and an expression overload that takes
 * the member name from a lambda such as () => Current. MemberExpressionToString does the same
 * lookup but rejects anything other than a plain member access.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace ZalreRia.EyeAssist.Bootstrapper.Presentation.ViewModels
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        protected void NotifyPropertyChanged<TProperty>(Expression<Func<TProperty>> property)
        {
            var lambda = (LambdaExpression)property;

            MemberExpression memberExpression;
            // When the lambda's return type forces a conversion, for example a bool property in a
            // lambda typed to return object, the body is a UnaryExpression around the member
            // access. Any other body shape throws InvalidCastException.
            if (lambda.Body is UnaryExpression)
            {
                var unaryExpression = (UnaryExpression)lambda.Body;
                memberExpression = (MemberExpression)unaryExpression.Operand;
            }
            else
            {
                memberExpression = (MemberExpression)lambda.Body;
            }

            NotifyPropertyChanged(memberExpression.Member.Name);
        }

        protected string MemberExpressionToString<T>(Expression<Func<T>> propertyLambda)
        {
            var me = propertyLambda.Body as MemberExpression;

            // Unlike the overload above, a converted or non-member body fails here with a
            // descriptive ArgumentException.
            if (me == null)
            {
                throw new ArgumentException("You must pass a lambda of the form: '() => Class.Property' or '() => object.Property'");
            }

            return me.Member.Name;
        }
    }
}
