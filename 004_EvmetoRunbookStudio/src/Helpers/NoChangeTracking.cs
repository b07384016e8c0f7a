using System;

namespace Evmeto.RunbookStudio.Helpers
{
    /// <summary>
    /// Attribute for declaring that changes to the attributed property are not tracked
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class NoChangeTracking : Attribute { }
}
