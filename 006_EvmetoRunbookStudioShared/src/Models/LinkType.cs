/*
 * Link kind: Pipeline, which is 0 and the default, or Sequence.
 */
namespace Evmeto.RunbookStudio.Shared.Models
{
    public enum LinkType
    {
        Pipeline,
        Sequence,
    }
}
