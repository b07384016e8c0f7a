/*
 * Pair of optional commit counts describing how far history is ahead of and behind another.
 */
namespace Evmeto.RunbookStudio.VersionControl;

public sealed class GitHistoryDivergence
{
    public GitHistoryDivergence(
        int? aheadBy,
        int? behindBy)
    {
        AheadBy = aheadBy;
        BehindBy = behindBy;
    }

    /// <summary>
    /// Leaves both counts null.
    /// </summary>
    public GitHistoryDivergence()
    {
    }

    public int? AheadBy { get; }

    public int? BehindBy { get; }
}
