namespace ZalreRia.SharedComponents.ViewModel
{
    using System;
    using System.ComponentModel;
    using System.Linq.Expressions;

    /// <summary>
    /// Base class for view models: property changes are announced by name or by a property lambda
    /// such as () =&gt; Name.
    /// </summary>
    public abstract class PropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void NotifyPropertyChanged<T>(Expression<Func<T>> property)
        {
            var body = property.Body as UnaryExpression;
            var member = (MemberExpression)(body != null ? body.Operand : property.Body);
            NotifyPropertyChanged(member.Member.Name);
        }
    }
}
