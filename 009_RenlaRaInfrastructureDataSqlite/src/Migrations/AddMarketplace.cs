/*
 * Rolls back the marketplace schema by dropping four tables when EF Core migrates the database to
 * an earlier migration.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using RenlaRa.Infrastructure.Data;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace RenlaRa.Infrastructure.Data.Sqlite.Migrations;

/// <inheritdoc />
public partial class AddMarketplace : Migration
{
    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // EF Core runs these drops in the order they are written, so reordering them changes which
        // table is removed first.
        migrationBuilder.DropTable(
            name: "FeeMappings");

        migrationBuilder.DropTable(
            name: "MarketplaceAccounts");

        migrationBuilder.DropTable(
            name: "SettlementLines");

        migrationBuilder.DropTable(
            name: "Settlements");
    }
}
