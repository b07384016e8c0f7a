namespace Evmeto.RunbookStudio.Models.Team
{
    /// <summary>
    /// A file of the working tree with its status. Path is relative to the repository root.
    /// </summary>
    public sealed class FileStatusEntry
    {
        public FileStatusEntry(string path, GitFileStatus status)
        {
            ArgumentNullException.ThrowIfNull(path);

            Path = path;
            Status = status;
        }

        public string Path { get; }

        public GitFileStatus Status { get; }
    }
}
