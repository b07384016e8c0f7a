namespace Evmeto.RunbookStudio.Shared
{
    /// <summary>
    /// Names shared by the program and its Discovery process.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// A module's discovery manifest sits beside the module as "&lt;module name&gt;-Automation.json".
        /// </summary>
        public const string DiscoveryFileNameSuffix = "-Automation.json";
    }
}
