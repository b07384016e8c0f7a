/*
 * Produces code text, synchronously or as a task, optionally using splatting.
 */
using System.Threading.Tasks;

namespace Evmeto.RunbookStudio.Helpers
{
    public interface ICodeGenerator
    {
        string GenerateCode(bool splatting = false);
        Task<string> GenerateCodeAsync(bool splatting = false);
    }
}
