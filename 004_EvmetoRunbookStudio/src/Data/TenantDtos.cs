namespace Evmeto.RunbookStudio.Data;

/// <summary>
/// DTO for Tenant information.
/// </summary>
public class TenantDto
{
    public Guid? ApplicationId { get; set; }

    public Guid? DirectoryId { get; set; }

    public string Name { get; set; } = string.Empty;

    public Guid? TenantId { get; set; }

    public override string ToString() => $"{Name} ({TenantId})";
}

/// <summary>
/// Extensions for mapping TenantDto.
/// </summary>
public static class TenantMappingExtensions
{
    /// <summary>
    /// Maps a <see cref="TenantDto"/> to a legacy <see cref="Models.Automation.Tenant"/> model.
    /// </summary>
    public static Models.Automation.Tenant ToModel(this TenantDto dto)
    {
        // The tenant id falls back to the directory id, then to Guid.Empty. The redirect URI is
        // built from the raw application id, so a missing id leaves the segment after the final
        // slash empty.
        return new Models.Automation.Tenant(dto.Name)
        {
            ApplicationId = dto.ApplicationId ?? Guid.Empty,
            TenantId = dto.TenantId ?? dto.DirectoryId ?? Guid.Empty,
            RedirectUri = $"ms-appx-web://Microsoft.AAD.BrokerPlugin/{dto.ApplicationId}",
        };
    }

    /// <summary>
    /// Converts a <see cref="Models.Automation.Tenant"/> to a <see cref="TenantDto"/>.
    /// </summary>
    public static TenantDto ToDto(this Models.Automation.Tenant tenant)
    {
        // Only name, application id and tenant id are written. DirectoryId stays null, so on
        // re-import the tenant id alone is used.
        return new TenantDto
        {
            Name = tenant.Name,
            ApplicationId = tenant.ApplicationId,
            TenantId = tenant.TenantId,
        };
    }
}
