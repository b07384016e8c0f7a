/*
 * Invocation activity for a command; its command type is kept in the base class's invocation type.
 */
using Newtonsoft.Json;

namespace Evmeto.Azure.GraphRunbook.Model
{
    /// <summary>
    /// Runs a PowerShell command.
    /// </summary>
    public sealed class CommandActivity : InvocationActivity
    {
        public CommandActivity(string name, CommandActivityType commandType, string entityId)
            : base(name, commandType, entityId)
        {
        }

        /// <summary>
        /// Only a cast view of InvocationActivityType, so it is not serialized itself.
        /// </summary>
        [JsonIgnore]
        public CommandActivityType CommandType => (CommandActivityType)InvocationActivityType;
    }
}
