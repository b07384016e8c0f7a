/*
 * Asks whether the member carries attribute T, by default also counting attributes inherited from
 * base declarations.
 */
using System;
using System.Reflection;

namespace Evmeto.RunbookStudio.Shared.Extensions
{
    public static class MemberInfoExtensions
    {
        public static bool IsAttributeDefined<T>(this MemberInfo member, bool inherit = true) where T : Attribute
        {
            return Attribute.IsDefined(member, typeof(T), inherit);
        }
    }
}
