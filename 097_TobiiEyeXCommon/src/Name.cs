/*
 * Returns the name of the member or method at the top of a lambda body. For example, () =>
 * obj.Count gives "Count" and () => obj.ToString() gives "ToString". Any other body, such as a
 * constant, throws ArgumentException.
 */
using System;
using System.Linq.Expressions;

namespace Tobii.EyeX.Common
{
    public static class Name
    {
        public static string Of<TProp>(Expression<Func<TProp>> expression)
        {
            var memberExpression = expression.Body as MemberExpression;
            if (memberExpression != null)
            {
                return memberExpression.Member.Name;
            }

            var methodCallExpression = expression.Body as MethodCallExpression;
            if(methodCallExpression != null)
            {
                return methodCallExpression.Method.Name;
            }

            throw new ArgumentException("'expression' should be a member expression or a method call expression.", "expression");
        }
    }
}
