/*
 * Maps webhooks on top of the shared automation entity mapping. Parameters become a JSON column,
 * and each webhook requires a runbook. Deleting that runbook deletes its webhooks, and queries
 * load the runbook automatically.
 */
using Evmeto.RunbookStudio.Models.Automation;

namespace Evmeto.RunbookStudio.Database.Configuration;

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

public sealed class AutomationWebhookConfiguration : AutomationEntityConfiguration<AutomationWebhook>
{
    public override void Configure(EntityTypeBuilder<AutomationWebhook> builder)
    {
        base.Configure(builder);

        builder.Property(wh => wh.Parameters).HasJsonConversion();
        builder.HasOne(wh => wh.Runbook).WithMany().HasForeignKey(wh => wh.RunbookId).OnDelete(DeleteBehavior.Cascade).IsRequired();
        builder.Navigation(wh => wh.Runbook).AutoInclude();
    }
}
