using Evmeto.RunbookStudio.Shared.Discovery;
using System;

namespace Evmeto.RunbookStudio.Discovery
{
    /// <summary>
    /// A class that indicates a command that can be executed from the discovery module
    /// </summary>
    public abstract class DiscoveryCommand
    {
        /// <summary>
        /// Returns the text payload of a successful response; any exception thrown here becomes an
        /// error response.
        /// </summary>
        protected abstract string DoRun();

        /// <summary>
        /// Executes the command, returning the execution result
        /// </summary>
        /// <returns>The <see cref="DiscoveryResponse"/> of the command</returns>
        public DiscoveryResponse Run()
        {
            try
            {
                string response = DoRun();

                return DiscoveryResponse.CreateSuccess(response);
            }
            catch (Exception ex)
            {
                // Written to stderr so diagnostics stay apart from the response written to stdout.
                Console.Error.WriteLine($"Command failed: {ex.Message}");
                // Only the message is returned, so commands put their context into the exception
                // message.
                return DiscoveryResponse.CreateError(ex.Message);
            }
        }
    }
}
