namespace Evmeto.RunbookStudio.Models.Automation
{
    /// <summary>
    /// A variable asset. Value holds the JSON text Azure keeps, such as "\"text\"" or 42.
    /// </summary>
    public sealed class AutomationVariable : AutomationEntity
    {
        public AutomationVariable(string name)
            : base(name)
        {
        }

        public bool IsEncrypted { get; set; }

        public string? Value { get; set; }
    }
}
