/*
 * Choice of browse target; None is 0 and therefore the default.
 */
namespace Evmeto.RunbookStudio.Shared.Models
{
    public enum BrowserType
    {
        None,
        File,
        Folder,
    }
}
