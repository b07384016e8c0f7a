/*
 * Holds two independent flags, Force and Splatting, both false by default.
 */
namespace Evmeto.RunbookStudio.Shared.Models
{
    public sealed class FinalizeOptions
    {
        public bool Force { get; set; }
        public bool Splatting { get; set; }
    }
}
