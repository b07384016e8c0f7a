/*
 * Sets the primary key and the maximum lengths of the text columns for git host profiles. The
 * limits shape the generated schema, from 128 characters for user and profile names up to 2056 for
 * the avatar.
 */
using Evmeto.RunbookStudio.Models.Team;

namespace Evmeto.RunbookStudio.Database.Configuration;

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

public sealed class GitHostProfileConfiguration : IEntityTypeConfiguration<GitHostProfile>
{
    public void Configure(EntityTypeBuilder<GitHostProfile> builder)
    {
        builder.HasKey(hp => hp.Id);

        builder.Property(hp => hp.Avatar).HasMaxLength(2056);
        builder.Property(hp => hp.Email).HasMaxLength(256);
        builder.Property(hp => hp.UserName).HasMaxLength(128);
        builder.Property(hp => hp.Password).HasMaxLength(256);
        builder.Property(hp => hp.HostDomain).HasMaxLength(256);
        builder.Property(hp => hp.ProfileName).HasMaxLength(128);
        builder.Property(hp => hp.PersonalAccessToken).HasMaxLength(256);
    }
}
