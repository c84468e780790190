/*
 * Turns property-selector lambdas into reflection metadata. ToLambda unwraps a cast conversion so
 * that ToPropertyInfo, which needs a bare member access, can read the PropertyInfo.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace TordeRia
{
    public static class ExpressionExtensions
    {
        public static LambdaExpression ToLambda(this Expression expression)
        {
            var func = expression as LambdaExpression;
            if (func == null)
            {
                throw new ArgumentException("Unsupported Expression", nameof(expression));
            }

            // For x => (object)x.Age the body is Convert(x.Age), so the lambda is rebuilt from the
            // operand with the same parameters as x => x.Age.
            var body = func.Body as UnaryExpression;
            if (body?.NodeType == ExpressionType.Convert)
            {
                func = Expression.Lambda(body.Operand, func.Parameters.ToArray());
            }

            return func;
        }

        public static PropertyInfo ToPropertyInfo(this LambdaExpression expression)
        {
            Ensure.ArgumentNotNull(expression, nameof(expression));

            // Only a direct member access to a property succeeds. Fields, method calls and
            // conversions that were not unwrapped all reach the exception.
            var member = expression.Body as MemberExpression;
            if (member != null)
            {
                var propertyInfo = member.Member as PropertyInfo;
                if (propertyInfo != null)
                {
                    return propertyInfo;
                }
            }

            throw new ArgumentException(string.Format(CultureInfo.CurrentCulture, "The expression '{0}' does not represent a property", expression.Body), nameof(expression));
        }
    }
}
