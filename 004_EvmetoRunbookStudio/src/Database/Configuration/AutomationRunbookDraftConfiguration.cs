/*
 * Maps a runbook draft as a required one-to-one child of its runbook, with the key on the draft
 * side, so a runbook has at most one draft. Deleting the runbook deletes its draft, parameters and
 * output types go into JSON columns, and loading a draft loads its runbook.
 */
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Shared.Models;

namespace Evmeto.RunbookStudio.Database.Configuration;

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

public sealed class AutomationRunbookDraftConfiguration : IEntityTypeConfiguration<AutomationRunbookDraft>
{
    public void Configure(EntityTypeBuilder<AutomationRunbookDraft> builder)
    {
        builder.HasKey(rd => rd.Id);
        builder.Property(x => x.Parameters).HasJsonConversion();
        builder.Property(x => x.OutputTypes).HasJsonConversion();
        builder.HasOne(rc => rc.Runbook).WithOne(rb => rb.Draft).HasForeignKey<AutomationRunbookDraft>(rc => rc.RunbookId).OnDelete(DeleteBehavior.Cascade).IsRequired();
        builder.Navigation(rd => rd.Runbook).AutoInclude();
    }
}
