/*
 * Contract for models that hold a settable ExceptionsToErrors flag.
 */
namespace Evmeto.RunbookStudio.Shared.Models
{
    public interface IExceptionHandling
    {
        bool ExceptionsToErrors { get; set; }
    }
}
