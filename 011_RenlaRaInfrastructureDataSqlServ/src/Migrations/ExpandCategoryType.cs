/*
 * Renumbers the Type column of every Categories row with raw SQL. Up moves old values 0, 1 and 2
 * onto 0, 2 and 5, and Down maps nine new values back onto 0, 1 and 2. Each direction first adds
 * 100 to every row, then rewrites that shifted range one value at a time, so the statements must
 * run in the order written.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using RenlaRa.Infrastructure.Data;

#nullable disable

namespace RenlaRa.Infrastructure.Data.SqlServer.Migrations;

[DbContext(typeof(RenlaRaDbContext))]
[Migration("20260312213132_ExpandCategoryType")]
public partial class ExpandCategoryType : Migration
{
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // Phase 1: shift every existing value into a temp range (+100) to prevent intermediate
        // collisions with the new numbering scheme.
        migrationBuilder.Sql("UPDATE Categories SET Type = Type + 100;", suppressTransaction: false);

        // Phase 2: map old values to their new equivalents.
        migrationBuilder.Sql("UPDATE Categories SET Type = 0 WHERE Type = 100;", suppressTransaction: false);
        // Example: an old 1 becomes 101 in phase 1, then 2 here. Without the shift, a later rule
        // matching 2 could rewrite it again.
        migrationBuilder.Sql("UPDATE Categories SET Type = 2 WHERE Type = 101;", suppressTransaction: false);
        migrationBuilder.Sql("UPDATE Categories SET Type = 5 WHERE Type = 102;", suppressTransaction: false);
    }

    /// <summary>
    /// Several new values fold onto 1, so running Down and then Up does not restore them
    /// distinctly.
    /// </summary>
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Phase 1: shift to temp range.
        migrationBuilder.Sql("UPDATE Categories SET Type = Type + 100;", suppressTransaction: false);

        // Phase 2: reverse map new -> old.
        migrationBuilder.Sql("UPDATE Categories SET Type = 0 WHERE Type = 100;", suppressTransaction: false);
        // A new 1 and a new 2 both end as 1.
        migrationBuilder.Sql("UPDATE Categories SET Type = 1 WHERE Type = 101;", suppressTransaction: false);
        migrationBuilder.Sql("UPDATE Categories SET Type = 1 WHERE Type = 102;", suppressTransaction: false);
        migrationBuilder.Sql("UPDATE Categories SET Type = 0 WHERE Type = 103;", suppressTransaction: false);
        migrationBuilder.Sql("UPDATE Categories SET Type = 1 WHERE Type = 104;", suppressTransaction: false);
        // Reverses Up's 2 to 5: a new 5 becomes 105, then 2 here.
        migrationBuilder.Sql("UPDATE Categories SET Type = 2 WHERE Type = 105;", suppressTransaction: false);
        migrationBuilder.Sql("UPDATE Categories SET Type = 1 WHERE Type = 106;", suppressTransaction: false);
        migrationBuilder.Sql("UPDATE Categories SET Type = 1 WHERE Type = 107;", suppressTransaction: false);
        migrationBuilder.Sql("UPDATE Categories SET Type = 1 WHERE Type = 108;", suppressTransaction: false);
    }
}
