namespace Evmeto.RunbookStudio.Models.Team
{
    /// <summary>
    /// The one status a working-tree file is shown with. Unaltered is zero, the default. Index
    /// (staged) states come before working-directory (unstaged) states.
    /// </summary>
    public enum GitFileStatus
    {
        Unaltered,
        Nonexistent,
        NewInIndex,
        ModifiedInIndex,
        DeletedFromIndex,
        RenamedInIndex,
        TypeChangeInIndex,
        NewInWorkdir,
        ModifiedInWorkdir,
        DeletedFromWorkdir,
        TypeChangeInWorkdir,
        RenamedInWorkdir,
        Unreadable,
        Ignored,
        Conflicted,
    }
}
