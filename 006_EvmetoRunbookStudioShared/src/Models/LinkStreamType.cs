/*
 * Link stream choice; Output is 0 and therefore the default.
 */
namespace Evmeto.RunbookStudio.Shared.Models
{
    public enum LinkStreamType
    {
        Output,
        Error,
    }
}
