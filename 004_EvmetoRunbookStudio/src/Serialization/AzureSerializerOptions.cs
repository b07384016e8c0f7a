/*
 * Holds the colours applied to activities and links when Azure runbooks are loaded, and the Force
 * flag passed on when saving.
 */
namespace Evmeto.RunbookStudio.Serialization;

public sealed class AzureSerializerOptions
{
    /// <summary>
    /// Used for both colours unless a caller overrides them.
    /// </summary>
    private const string DefaultStrokeColor = "#FF0070C0";

    public bool Force { get; set; }
    public string ActivityStrokeColor { get; set; } = DefaultStrokeColor;
    public string LinkStrokeColor { get; set; } = DefaultStrokeColor;
}
