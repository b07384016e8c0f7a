using Evmeto.RunbookStudio.Database;
using Microsoft.EntityFrameworkCore;

namespace Evmeto.RunbookStudio.Database;

/// <summary>
/// Creates an instance of the database on demand.
/// </summary>
public sealed class AutomationDbContextFactory : IDbContextFactory<AutomationDbContext>
{
    /// <summary>
    /// Creating the factory builds the database when it is missing. This needs the context's own
    /// configuration, because no options are passed in.
    /// </summary>
    public AutomationDbContextFactory()
    {
        using var context = new AutomationDbContext();
        // EnsureCreated does nothing when the database already exists. It does not apply
        // migrations.
        context.Database.EnsureCreated();
    }

    /// <summary>
    /// Every call returns a new context, and the caller owns and disposes it.
    /// </summary>
    public AutomationDbContext CreateDbContext()
    {
        return new AutomationDbContext();
    }
}
