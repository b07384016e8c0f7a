/*
 * Ensures the main database exists once, when the factory is constructed, then returns a new
 * MainDbContext on every call.
 */
using Evmeto.RunbookStudio.Database;
using Microsoft.EntityFrameworkCore;

namespace Evmeto.RunbookStudio.Database;

public sealed class MainDbContextFactory : IDbContextFactory<MainDbContext>
{
    public MainDbContextFactory()
    {
        using var context = new MainDbContext();
        context.Database.EnsureCreated();
    }

    public MainDbContext CreateDbContext()
    {
        return new MainDbContext();
    }
}
