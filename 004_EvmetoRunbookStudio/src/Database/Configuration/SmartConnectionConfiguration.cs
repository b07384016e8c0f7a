/*
 * Maps saved connections: the name, module, tenant name and connection type get length limits, and
 * the Values collection is stored as a JSON column. Name is indexed without a uniqueness
 * constraint, so duplicate names are allowed.
 */
using Evmeto.RunbookStudio.Models;

namespace Evmeto.RunbookStudio.Database.Configuration;

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

public sealed class SmartConnectionConfiguration : IEntityTypeConfiguration<SmartConnection>
{
    public void Configure(EntityTypeBuilder<SmartConnection> builder)
    {
        builder.HasKey(sc => sc.Id);
        builder.Property(sc => sc.Name).HasMaxLength(128);
        builder.Property(sc => sc.Module).HasMaxLength(256);
        builder.Property(sc => sc.TenantName).HasMaxLength(128);
        builder.Property(sc => sc.ConnectionType).HasMaxLength(256);
        builder.Property(sc => sc.Values).HasJsonConversion();
        builder.HasIndex(sc => sc.Name);
    }
}
