/*
 * Sealed RunbookStudioException subtype with only parameterless and message constructors, so no
 * inner exception can be attached.
 */
namespace Evmeto.RunbookStudio.Shared.Exceptions
{
    public sealed class CommandNotFoundException : RunbookStudioException
    {
        public CommandNotFoundException()
        {
        }

        public CommandNotFoundException(string message)
            : base(message)
        {
        }
    }
}
