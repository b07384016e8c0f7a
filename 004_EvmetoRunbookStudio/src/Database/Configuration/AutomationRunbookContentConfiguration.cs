/*
 * Maps runbook content as a required one-to-one child of a runbook, with the foreign key on the
 * content row. Deleting the runbook deletes its content, and loading content always loads its
 * runbook too.
 */
using Evmeto.RunbookStudio.Models.Automation;

namespace Evmeto.RunbookStudio.Database.Configuration;

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

public sealed class AutomationRunbookContentConfiguration : IEntityTypeConfiguration<AutomationRunbookContent>
{
    public void Configure(EntityTypeBuilder<AutomationRunbookContent> builder)
    {
        builder.HasKey(rc => rc.Id);
        builder.HasOne(rc => rc.Runbook).WithOne(rb => rb.Content).HasForeignKey<AutomationRunbookContent>(rc => rc.RunbookId).OnDelete(DeleteBehavior.Cascade).IsRequired();
        builder.Navigation(rc => rc.Runbook).AutoInclude();
    }
}
