/*
 * Trace levels carry the explicit values 0, 9 and 15, not 0 to 2.
 */
namespace Evmeto.RunbookStudio.Shared.Models
{
    public enum LogActivityTrace
    {
        None = 0,
        Basic = 9,
        Detailed = 15,
    }
}
