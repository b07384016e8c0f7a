/*
 * Builds on the shared automation entity mapping for runbooks, storing tags, parameters and output
 * types as JSON columns and capping location and last-modified-by at 128 characters.
 */
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Shared.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace Evmeto.RunbookStudio.Database.Configuration;

public sealed class AutomationRunbookConfiguration : AutomationEntityConfiguration<AutomationRunbook>
{
    public override void Configure(EntityTypeBuilder<AutomationRunbook> builder)
    {
        // Runs the shared mapping first, so the settings below are applied after it.
        base.Configure(builder);

        builder.Property(rb => rb.Tags).HasJsonConversion();

        builder.Property(rb => rb.Location).HasMaxLength(128);
        builder.Property(rb => rb.Parameters).HasJsonConversion();
        builder.Property(rb => rb.OutputTypes).HasJsonConversion();
        builder.Property(rb => rb.LastModifiedBy).HasMaxLength(128);
    }
}
