/*
 * Builds the context that the EF Core design-time tools use, pointing SQLite at a fixed local file
 * and naming this assembly as the one that holds migrations.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;

namespace RenlaRa.Infrastructure.Data.Sqlite
{
	public class DesignTimeDbContextFactory : IDesignTimeDbContextFactory<RenlaRaDbContext>
	{
		public RenlaRaDbContext CreateDbContext(string[] args)
		{
			var optionsBuilder = new DbContextOptionsBuilder<RenlaRaDbContext>();
			optionsBuilder.UseSqlite("Data Source=renlara_design.db", b =>
				b.MigrationsAssembly("RenlaRa.Infrastructure.Data.Sqlite"));

			return new RenlaRaDbContext(optionsBuilder.Options);
		}
	}
}
