namespace Evmeto.RunbookStudio.Models.Team
{
    /// <summary>
    /// One side of a conflicted file in the index: the blob SHA and the file's path in the
    /// repository.
    /// </summary>
    public sealed class GitIndexEntry
    {
        public GitIndexEntry(string id, string path)
        {
            Id = id;
            Path = path;
        }

        public string Id { get; }

        public string Path { get; }
    }
}
