/*
 * Duplicate policies whose Description labels differ from their names; for example, Skip shows as
 * Ignore.
 */
using System.ComponentModel;

namespace Evmeto.RunbookStudio.Shared.Models
{
    public enum DuplicateHandling
    {
        [Description("Ignore")]
        Skip,
        [Description("Overwrite")]
        Overwrite,
        [Description("New name")]
        NewName,
    }
}
