namespace Evmeto.RunbookStudio.Models
{
    /// <summary>
    /// A value of a smart connection field, found by the field's name.
    /// </summary>
    public sealed class SmartConnectionFieldValue
    {
        public string Name { get; set; } = string.Empty;
    }
}
