/*
 * Rolls back an EF Core migration by dropping its two tables.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace RenlaRa.Infrastructure.Data.PostgreSql.Migrations;

/// <inheritdoc />
public partial class AddInstanceSettings : Migration
{
    /// <summary>
    /// Runs when the database is migrated back below this migration, and every row in both tables
    /// is lost.
    /// </summary>
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        migrationBuilder.DropTable(
            name: "InstanceSecretMeta");

        migrationBuilder.DropTable(
            name: "InstanceSettings");
    }
}
