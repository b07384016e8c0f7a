/*
 * Maps AutomationConnectionType on the shared automation entity rules and makes the type own its
 * field definitions.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

using Evmeto.RunbookStudio.Models.Automation;

namespace Evmeto.RunbookStudio.Database.Configuration;

public sealed class AutomationConnectionTypeConfiguration : AutomationEntityConfiguration<AutomationConnectionType>
{
    public override void Configure(EntityTypeBuilder<AutomationConnectionType> builder)
    {
        base.Configure(builder);

        // Field definitions need a type, have no navigation back to it, are deleted with it, and
        // load whenever the type loads.
        builder.HasMany(ct => ct.FieldDefinitions)
               .WithOne()
               .HasForeignKey(fd => fd.ConnectionTypeId)
               .IsRequired()
               .OnDelete(DeleteBehavior.Cascade);

        builder.Navigation(ct => ct.FieldDefinitions).AutoInclude();
    }
}
