/*
 * Sets the primary key and maximum text lengths for git profiles: 256 characters for the email and
 * 128 for the name and profile name, with no index or relationship.
 */
using Evmeto.RunbookStudio.Models.Team;

namespace Evmeto.RunbookStudio.Database.Configuration;

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

public sealed class GitProfileConfiguration : IEntityTypeConfiguration<GitProfile>
{
    public void Configure(EntityTypeBuilder<GitProfile> builder)
    {
        builder.HasKey(p => p.Id);
        builder.Property(p => p.Email).HasMaxLength(256);
        builder.Property(p => p.Name).HasMaxLength(128);
        builder.Property(p => p.ProfileName).HasMaxLength(128);
    }
}
