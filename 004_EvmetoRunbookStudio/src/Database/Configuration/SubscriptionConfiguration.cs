/*
 * Maps subscriptions with a required tenant, name and resource identifier. The list of managing
 * tenants is stored as JSON, and ResourceId is indexed for lookups.
 */
using Evmeto.RunbookStudio.Models.Automation;

namespace Evmeto.RunbookStudio.Database.Configuration;

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

public sealed class SubscriptionConfiguration : IEntityTypeConfiguration<Subscription>
{
    public void Configure(EntityTypeBuilder<Subscription> builder)
    {
        builder.HasKey(x => x.Id);

        builder.Property(x => x.TenantId)
            .IsRequired();

        builder.Property(x => x.Name)
            .HasMaxLength(256)
            .IsRequired();

        builder.Property(x => x.ResourceId)
            .HasMaxLength(1024)
            .IsRequired();

        builder.Property(x => x.ManagedByTenants)
            .HasJsonConversion();

        builder.HasIndex(x => x.ResourceId);

        // Uniqueness is per tenant: the same name may appear under two tenants, but a second
        // subscription with the same TenantId and Name fails on insert.
        builder.HasIndex(s => new
        {
            s.TenantId,
            s.Name
        }).IsUnique();
    }
}
