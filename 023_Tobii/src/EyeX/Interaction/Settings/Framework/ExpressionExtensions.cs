/*
 * Extracts the MemberInfo that a lambda such as x => x.Name refers to; the argument must be a
 * LambdaExpression whose body is a member access.
 */
using System.Linq.Expressions;
using System.Reflection;

namespace Tobii.EyeX.Interaction.Settings.Framework
{
    public static class ExpressionExtensions
    {
        public static MemberInfo GetMemberInfo(this Expression expression)
        {
            var lambda = (LambdaExpression) expression;

            MemberExpression memberExpression;

            // A body such as x => (object)x.Count arrives as a Convert UnaryExpression, so the
            // member access is found in its operand.
            if (lambda.Body is UnaryExpression)
            {
                var unaryExpression = (UnaryExpression) lambda.Body;
                memberExpression = (MemberExpression) unaryExpression.Operand;
            }
            else
            {
                memberExpression = (MemberExpression) lambda.Body;
            }

            return memberExpression.Member;
        }
    }
}
