namespace Evmeto.RunbookStudio.Data;

/// <summary>
/// Root DTO for smart connection export files.
/// </summary>
public sealed class SmartConnectionExport
{
    /// <summary>
    /// An export file with no connections list still reads as an empty list.
    /// </summary>
    public List<SmartConnectionDto> Connections { get; set; } = [];
}

/// <summary>
/// Mapping between domain model and DTO for smart connections.
/// </summary>
public static class SmartConnectionMappingExtensions
{
    /// <summary>
    /// Converts a SmartConnection domain model to a DTO with plain field name keys.
    /// </summary>
    public static SmartConnectionDto ToDto(this Models.SmartConnection connection)
    {
        // Field values are copied into a new dictionary, so later changes to the model do not
        // reach the DTO.
        return new SmartConnectionDto
        {
            ConnectionType = connection.ConnectionType,
            CreationTime = connection.CreationTime,
            Description = connection.Description,
            LastModifiedTime = connection.LastModifiedTime,
            Module = connection.Module,
            Name = connection.Name,
            TenantId = connection.TenantId,
            TenantName = connection.TenantName,
            FieldValues = connection.Values.ToDictionary(kv => kv.Key, kv => kv.Value),
        };
    }

    /// <summary>
    /// Converts a SmartConnectionDto back to the domain model.
    /// </summary>
    public static Models.SmartConnection ToModel(this SmartConnectionDto dto)
    {
        // Missing timestamps fall back to the current UTC time at import.
        Models.SmartConnection model = new()
        {
            ConnectionType = dto.ConnectionType,
            CreationTime = dto.CreationTime ?? DateTimeOffset.UtcNow,
            Description = dto.Description,
            LastModifiedTime = dto.LastModifiedTime ?? DateTimeOffset.UtcNow,
            Module = dto.Module,
            Name = dto.Name,
            TenantId = dto.TenantId,
            TenantName = dto.TenantName,
            Values = dto.FieldValues.ToDictionary(kv => kv.Key, kv => kv.Value),
        };

        // Handle backwards compatibility with the old field ID format
        foreach (KeyValuePair<string, SmartConnectionValueDto> kv in dto.FieldValuesOldFormat.Where(kv => !model.Values.ContainsKey(kv.Value.Name)))
        {
            // A null old-format value becomes an empty string. Each value is stored under its
            // plain field name, only when no new-format entry already has it.
            model.Values[kv.Value.Name] = kv.Value.Value ?? string.Empty;
        }

        return model;
    }
}
