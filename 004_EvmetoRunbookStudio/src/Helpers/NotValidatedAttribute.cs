using System;

namespace Evmeto.RunbookStudio.Helpers
{
    /// <summary>
    /// Attribute for declaring that the property will not be validated
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class NotValidatedAttribute : Attribute { }
}
