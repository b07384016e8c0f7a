namespace Evmeto.RunbookStudio.Discovery.Core
{
    /// <summary>
    /// Specifies options when the <see cref="CommandDiscoveryProcessor"/> attempts to finalize a finalize command. 
    /// </summary>
    public sealed class FinalizeOptions
    {
        /// <summary>
        /// Gets or sets a value indicating whether the <see cref="CommandDiscoveryProcessor"/> should use splatting to call the command.
        /// </summary>
        public bool Splatting { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the <see cref="CommandDiscoveryProcessor"/> should ignore any discovery errors when resolving the input.
        /// </summary>
        public bool Force { get; set; }
    }
}
