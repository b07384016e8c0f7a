/*
 * Link style choice; RightAngle is 0 and therefore the default.
 */
namespace Evmeto.RunbookStudio.Shared.Models
{
    public enum LinkStyle
    {
        RightAngle,
        Straight,
    }
}
