/*
 * Maps AutomationAccount with an Id key, a required Name of up to 128 chars and a required
 * ResourceId of up to 1024 chars. ResourceId has a unique index, so saving two accounts with the
 * same resource id fails.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

using Evmeto.RunbookStudio.Models.Automation;

namespace Evmeto.RunbookStudio.Database.Configuration;

public sealed class AutomationAccountConfiguration : IEntityTypeConfiguration<AutomationAccount>
{
    public void Configure(EntityTypeBuilder<AutomationAccount> builder)
    {
        builder.HasKey(aa => aa.Id);

        builder.Property(aa => aa.Name)
               .HasMaxLength(128)
               .IsRequired();

        builder.Property(aa => aa.ResourceId)
               .HasMaxLength(1024)
               .IsRequired();

        // Every account needs a subscription, and deleting the subscription deletes its accounts;
        // queries load Subscription automatically.
        builder.HasOne(aa => aa.Subscription)
               .WithMany(s => s.AutomationAccounts)
               .HasForeignKey(aa => aa.SubscriptionId)
               .IsRequired()
               .OnDelete(DeleteBehavior.Cascade);

        builder.HasIndex(aa => aa.ResourceId)
               .IsUnique();

        builder.Navigation(aa => aa.Subscription).AutoInclude();
    }
}
