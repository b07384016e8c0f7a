/*
 * Maps git repositories with a 128-character name and a 260-character path. The name is indexed
 * for lookups, but the index is not unique, so two repositories may share a name.
 */
using Evmeto.RunbookStudio.Models.Team;

namespace Evmeto.RunbookStudio.Database.Configuration;

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

public sealed class GitRepositoryConfiguration : IEntityTypeConfiguration<GitRepository>
{
    public void Configure(EntityTypeBuilder<GitRepository> builder)
    {
        builder.HasKey(gr => gr.Id);

        builder.Property(gr => gr.Name).HasMaxLength(128);
        builder.Property(gr => gr.Path).HasMaxLength(260);
        builder.HasIndex(gr => gr.Name);
    }
}
