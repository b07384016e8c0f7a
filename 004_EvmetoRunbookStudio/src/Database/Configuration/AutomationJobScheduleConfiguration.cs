/*
 * Maps job schedules, which link one account, one runbook and one schedule, with cascading deletes
 * from each of the three parents. Parameters are stored as a JSON column through
 * HasJsonConversion. Every query for a job schedule also loads its account, runbook and schedule.
 */
using Evmeto.RunbookStudio.Models.Automation;

namespace Evmeto.RunbookStudio.Database.Configuration;

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

public sealed class AutomationJobScheduleConfiguration : IEntityTypeConfiguration<AutomationJobSchedule>
{
    public void Configure(EntityTypeBuilder<AutomationJobSchedule> builder)
    {
        builder.HasKey(js => js.Id);
        builder.Property(js => js.Parameters).HasJsonConversion();

        builder.Property(js => js.Name).HasMaxLength(128).IsRequired();
        builder.Property(js => js.ResourceId).HasMaxLength(1024).IsRequired();

        // Both external identifiers are unique, so the database rejects an insert whose ResourceId
        // or JobScheduleId already exists.
        builder.HasIndex(js => js.ResourceId).IsUnique();
        builder.HasIndex(js => js.JobScheduleId).IsUnique();

        builder.HasOne(js => js.Account).WithMany().HasForeignKey(js => js.AccountId).OnDelete(DeleteBehavior.Cascade).IsRequired();
        builder.HasOne(js => js.Runbook).WithMany().HasForeignKey(js => js.RunbookId).OnDelete(DeleteBehavior.Cascade).IsRequired();
        builder.HasOne(js => js.Schedule).WithMany().HasForeignKey(js => js.ScheduleId).OnDelete(DeleteBehavior.Cascade).IsRequired();

        builder.Navigation(js => js.Account).AutoInclude();
        builder.Navigation(js => js.Runbook).AutoInclude();
        builder.Navigation(js => js.Schedule).AutoInclude();
    }
}
