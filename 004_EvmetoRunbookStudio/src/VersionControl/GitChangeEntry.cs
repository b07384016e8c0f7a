/*
 * Property bag for one changed path in a Git change list, holding current and previous path and id
 * plus its change kind.
 */
namespace Evmeto.RunbookStudio.VersionControl;

public sealed class GitChangeEntry
{
    public bool Exists { get; set; }

    public string Id { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;

    public string OldId { get; set; } = string.Empty;

    public string OldPath { get; set; } = string.Empty;

    public string Path { get; set; } = string.Empty;

    public GitChangeKind Status { get; set; }
}
