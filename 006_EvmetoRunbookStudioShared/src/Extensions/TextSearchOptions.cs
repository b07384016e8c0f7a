/*
 * Bit flags that can be combined; for example, MatchCase | UseRegex gives 5.
 */
using System;

namespace Evmeto.RunbookStudio.Shared.Extensions
{
    [Flags]
    public enum TextSearchOptions
    {
        None = 0x000,
        MatchCase = 0x001,
        MatchWholeWord = 0x002,
        UseRegex = 0x004,
    }
}
