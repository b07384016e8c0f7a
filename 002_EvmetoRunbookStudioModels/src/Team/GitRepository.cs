namespace Evmeto.RunbookStudio.Models.Team
{
    /// <summary>
    /// A local repository the user has opened, kept in the recent list. Path is the working-tree
    /// folder.
    /// </summary>
    public sealed class GitRepository
    {
        public GitRepository(string name, string path)
        {
            Name = name;
            Path = path;
        }

        public int Id { get; set; }

        public bool IsPinned { get; set; }

        public DateTimeOffset? LastOpened { get; set; }

        public string Name { get; set; }

        public string Path { get; set; }

        public override string ToString() => Name;
    }
}
