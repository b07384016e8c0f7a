/*
 * Maps AutomationConnectionFieldDefinition with an Id key and a required Name of at most 128
 * chars; its ConnectionTypeId foreign key and cascade delete are set in
 * AutomationConnectionTypeConfiguration.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

using Evmeto.RunbookStudio.Models.Automation;

namespace Evmeto.RunbookStudio.Database.Configuration;

public sealed class AutomationConnectionFieldDefinitionConfiguration : IEntityTypeConfiguration<AutomationConnectionFieldDefinition>
{
    public void Configure(EntityTypeBuilder<AutomationConnectionFieldDefinition> builder)
    {
        builder.HasKey(fd => fd.Id);

        builder.Property(fd => fd.Name)
               .HasMaxLength(128)
               .IsRequired();
    }
}
