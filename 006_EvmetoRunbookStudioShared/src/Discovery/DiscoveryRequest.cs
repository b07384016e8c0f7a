/*
 * Request carrying a command name and a string of request data. Both are empty strings unless set.
 */
namespace Evmeto.RunbookStudio.Shared.Discovery
{
    public sealed class DiscoveryRequest
    {
        public string CommandName { get; set; } = string.Empty;
        public string RequestData { get; set; } = string.Empty;

        /// <summary>
        /// Chains to the parameterless constructor before setting the name.
        /// </summary>
        public DiscoveryRequest(string commandName) : this()
        {
            this.CommandName = commandName;
        }

        public DiscoveryRequest() { }
    }
}
