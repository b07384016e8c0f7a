using Newtonsoft.Json;

namespace Evmeto.RunbookStudio.Data;

/// <summary>
/// Flat DTO for smart connection export/import. Field values are stored as
/// plain key-value pairs without module-qualified field ID prefixes.
/// </summary>
public sealed class SmartConnectionDto
{
    /// <summary>
    /// Non-nullable strings default to empty so a file that lacks a field still maps to a non-null
    /// value.
    /// </summary>
    public string ConnectionType { get; set; } = string.Empty;

    public DateTimeOffset? CreationTime { get; set; }

    public string Description { get; set; } = string.Empty;

    public DateTimeOffset? LastModifiedTime { get; set; }

    public string Module { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;

    public Guid? TenantId { get; set; }

    public string TenantName { get; set; } = string.Empty;

    /// <summary>
    /// Plain field names map to values. This dictionary wins over the old format on import.
    /// </summary>
    public Dictionary<string, string> FieldValues { get; set; } = [];

    /// <summary>
    /// Support for the old, module-qualified field format for backwards compatibility on import
    /// </summary>
    [JsonProperty("Values")]
    public Dictionary<string, SmartConnectionValueDto> FieldValuesOldFormat { get; set; } = [];

    /// <summary>
    /// Display text is the name only.
    /// </summary>
    public override string ToString() => Name;
}

/// <summary>
/// DTO for smart connection value
/// </summary>
public sealed class SmartConnectionValueDto
{
    public string Name { get; set; } = string.Empty;

    public string? Value { get; set; }
}
