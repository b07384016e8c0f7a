/*
 * Builds on the shared automation entity mapping for schedules by storing the monthly occurrence
 * list as JSON text in a jsonb column.
 */
using Evmeto.RunbookStudio.Models.Automation;

namespace Evmeto.RunbookStudio.Database.Configuration;

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

public sealed class AutomationScheduleConfiguration : AutomationEntityConfiguration<AutomationSchedule>
{
    public override void Configure(EntityTypeBuilder<AutomationSchedule> builder)
    {
        base.Configure(builder);
        builder.Property(s => s.MonthlyOccurrences).HasJsonConversion();
    }
}
