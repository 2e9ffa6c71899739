#region using declarations
using System.Linq;
using System.Linq.Expressions;
#endregion

namespace Dalravia.Charts.Design
{
    internal static class Extensions
    {
        /// <summary>
        /// Gets the name of the member from an expression.
        /// </summary>
        /// <param name="expr">The expr.</param>
        public static string GetMemberName<T>(this Expression<System.Func<T, object>> expr)
        {
            Expression e = expr.Body;
            MemberExpression m = e as MemberExpression;
            if (m == null)
            {
                // Value-type members are boxed to object, so the body is a Convert node wrapping
                // the member access; other bodies throw.
                m = (MemberExpression)(((UnaryExpression)e).Operand);
            }
            return m.Member.Name;
        }
    }
}
