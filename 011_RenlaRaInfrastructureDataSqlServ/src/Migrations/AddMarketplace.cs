/*
 * Rolls back the marketplace migration by dropping the four tables it manages, in the order
 * listed, when the database is migrated below this step.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace RenlaRa.Infrastructure.Data.SqlServer.Migrations
{
    /// <inheritdoc />
    public partial class AddMarketplace : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping a table deletes all of its rows, so rolling back permanently discards
            // stored marketplace and settlement data.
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
}
