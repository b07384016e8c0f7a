/*
 * Turns a member-access chain into a dotted path by walking from the outermost member inward and
 * prepending names, so the body of x => x.Account.Name gives "Account.Name".
 */
using System.Linq.Expressions;
using System.Text;

namespace Evmeto.RunbookStudio.Extensions
{
    internal static class ExpressionExtensions
    {
        public static string GetPropertyPath(this Expression expression)
        {
            var sb = new StringBuilder();
            while (expression is MemberExpression member)
            {
                if (sb.Length > 0)
                {
                    sb.Insert(0, '.');
                }

                sb.Insert(0, member.Member.Name);
                // A static member has no parent expression, so it ends the walk with an
                // ArgumentException.
                expression = (member.Expression ?? throw new ArgumentException("Unable to obtain parent expression of " + member.Member.Name, nameof(expression)));
            }

            return sb.ToString();
        }
    }
}
