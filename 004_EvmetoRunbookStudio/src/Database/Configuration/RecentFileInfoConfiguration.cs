/*
 * Maps recently opened file entries with an Id key, capping the stored file path at 260 characters
 * and the name at 128.
 */
using Evmeto.RunbookStudio.Models;

namespace Evmeto.RunbookStudio.Database.Configuration;

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

public sealed class RecentFileInfoConfiguration : IEntityTypeConfiguration<RecentFileInfo>
{
    public void Configure(EntityTypeBuilder<RecentFileInfo> builder)
    {
        builder.HasKey(rf => rf.Id);
        builder.Property(rf => rf.FilePath).HasMaxLength(260);
        builder.Property(rf => rf.Name).HasMaxLength(128);
    }
}
