/*
 * Kinds of output stream a job produces, with an extra Any value at the end.
 */
namespace Evmeto.RunbookStudio.Models.Automation
{

    public enum JobStreamType
    {
        Progress,
        Output,
        Warning,
        Error,
        Debug,
        Verbose,
        Any
    }
}
