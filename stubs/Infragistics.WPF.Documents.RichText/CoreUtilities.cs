// Stand-in for the control library's CoreUtilities (argument checks), as far as 001's Range uses it.
using System;

namespace Infragistics
{
    internal static class CoreUtilities
    {
        internal static void ValidateNotNull(object value, string paramName)
        {
            if (value == null)
                throw new ArgumentNullException(paramName);
        }
    }
}
