namespace Evmeto.RunbookStudio.Models
{
    /// <summary>
    /// A path into an activity's output and the type of the value found there.
    /// </summary>
    public sealed class OutputPathInfo
    {
        public OutputPathInfo(string path, string typeName)
        {
            Path = path;
            TypeName = typeName;
        }

        public string Path { get; }

        public string TypeName { get; }
    }
}
