/*
 * Maps AutomationConnection on the shared automation entity rules, stores FieldValues through
 * HasJsonConversion, and links each connection to an optional connection type.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

using Evmeto.RunbookStudio.Models.Automation;

namespace Evmeto.RunbookStudio.Database.Configuration;

public sealed class AutomationConnectionConfiguration : AutomationEntityConfiguration<AutomationConnection>
{
    public override void Configure(EntityTypeBuilder<AutomationConnection> builder)
    {
        base.Configure(builder);

        builder.Property(ac => ac.FieldValues).HasJsonConversion();

        // Restrict blocks deleting a connection type while any connection still references it; the
        // type is loaded with every connection.
        builder.HasOne(ac => ac.ConnectionType)
               .WithMany()
               .HasForeignKey(ac => ac.ConnectionTypeId)
               .OnDelete(DeleteBehavior.Restrict);

        builder.Navigation(ac => ac.ConnectionType).AutoInclude();
    }
}
