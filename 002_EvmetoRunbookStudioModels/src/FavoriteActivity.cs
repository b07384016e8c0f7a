namespace Evmeto.RunbookStudio.Models
{
    /// <summary>
    /// A command the user marked as favourite (or used recently), with the module it comes from.
    /// Saved as JSON.
    /// </summary>
    public sealed class FavoriteActivity
    {
        public FavoriteActivity(string moduleName, string commandName)
        {
            ModuleName = moduleName;
            CommandName = commandName;
        }

        public string CommandName { get; }

        public string ModuleName { get; }
    }
}
