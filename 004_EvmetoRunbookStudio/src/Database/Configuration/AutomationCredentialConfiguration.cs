/*
 * Maps AutomationCredential on the shared automation entity rules, adding a required UserName of
 * at most 256 chars and a required Password of at most 1024 chars.
 */
using Microsoft.EntityFrameworkCore.Metadata.Builders;

using Evmeto.RunbookStudio.Models.Automation;

namespace Evmeto.RunbookStudio.Database.Configuration;

public sealed class AutomationCredentialConfiguration : AutomationEntityConfiguration<AutomationCredential>
{
    public override void Configure(EntityTypeBuilder<AutomationCredential> builder)
    {
        base.Configure(builder);

        builder.Property(ac => ac.UserName)
               .HasMaxLength(256)
               .IsRequired();

        builder.Property(ac => ac.Password)
               .HasMaxLength(1024)
               .IsRequired();
    }
}
