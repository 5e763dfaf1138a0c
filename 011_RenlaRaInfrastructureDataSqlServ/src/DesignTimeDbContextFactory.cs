using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;

namespace RenlaRa.Infrastructure.Data.SqlServer;

/// <summary>
/// Design-time factory for EF Core migrations.
/// Used by 'dotnet ef database update' and 'dotnet ef migrations add'.
/// IMPORTANT: This connection string is ONLY used at design-time.
/// Runtime connection strings are provided via connectionIdentifier parameter.
/// </summary>
public class DesignTimeDbContextFactory : IDesignTimeDbContextFactory<RenlaRaDbContext>
{
    public RenlaRaDbContext CreateDbContext(string[] args)
    {
        var optionsBuilder = new DbContextOptionsBuilder<RenlaRaDbContext>();

        // The migrations assembly is named explicitly because migrations live in this provider
        // project, not in the assembly that defines the context.
        optionsBuilder.UseSqlServer(
            "Server=(localdb)\\mssqllocaldb;Database=RenlaRa_Design;Trusted_Connection=True;",
            b => b.MigrationsAssembly("RenlaRa.Infrastructure.Data.SqlServer"));

        // Builds the context directly from options, so no dependency-injection container or
        // runtime configuration is needed when the EF tools run.
        return new RenlaRaDbContext(optionsBuilder.Options);
    }
}
