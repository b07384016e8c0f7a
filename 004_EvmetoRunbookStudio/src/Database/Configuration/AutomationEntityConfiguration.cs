/*
 * Shared mapping for AutomationEntity types: an Id key, a required Name of up to 128 chars, a
 * required ResourceId of up to 1024 chars with a unique index, and a required Account.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

using Evmeto.RunbookStudio.Models.Automation;

namespace Evmeto.RunbookStudio.Database.Configuration;

public abstract class AutomationEntityConfiguration<T> : IEntityTypeConfiguration<T> where T : AutomationEntity
{
    #pragma warning disable IDE0290 // Cannot use primary constructor syntax here because abstract.

    protected AutomationEntityConfiguration()
    {
        // No implementation required.

    }

    /// <summary>
    /// Overrides should call base.Configure first, as the subclasses shown do, so these shared
    /// rules stay in place.
    /// </summary>
    public virtual void Configure(EntityTypeBuilder<T> builder)
    {
        builder.HasKey(e => e.Id);

        builder.Property(e => e.Name)
               .HasMaxLength(128)
               .IsRequired();

        builder.Property(e => e.ResourceId)
               .HasMaxLength(1024)
               .IsRequired();

        // Deleting an account cascades to these entities; WithMany() adds no collection on the
        // account side, and Account is auto-included.
        builder.HasOne(e => e.Account)
               .WithMany()
               .HasForeignKey(e => e.AccountId)
               .IsRequired()
               .OnDelete(DeleteBehavior.Cascade);

        builder.HasIndex(e => e.ResourceId)
               .IsUnique();

        builder.Navigation(e => e.Account).AutoInclude();
    }
}
