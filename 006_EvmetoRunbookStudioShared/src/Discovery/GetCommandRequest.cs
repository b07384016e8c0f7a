/*
 * Request naming a module and a command within it; both start null.
 */
namespace Evmeto.RunbookStudio.Shared.Discovery
{
    public sealed class GetCommandRequest
    {
        public string ModuleName { get; set; }
        public string CommandName { get; set; }
    }
}
