/*
 * Retry measures with Description labels; NumberOfAttempts is 0 and therefore the default.
 */
using System.ComponentModel;

namespace Evmeto.RunbookStudio.Shared.Models
{
    public enum RetryDataType
    {
        [Description("Number of attempts")]
        NumberOfAttempts,
        [Description("Total Duration")]
        TotalDuration,
        [Description("Output Count")]
        OutputCount,
    }
}
