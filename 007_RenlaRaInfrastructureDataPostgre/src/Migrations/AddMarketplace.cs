/*
 * Reverts the marketplace schema by dropping four tables; dropping a table deletes its rows too,
 * so running Down discards all stored marketplace and settlement data.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace RenlaRa.Infrastructure.Data.PostgreSql.Migrations
{
    /// <inheritdoc />
    public partial class AddMarketplace : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "FeeMappings");

            migrationBuilder.DropTable(
                name: "MarketplaceAccounts");

            // SettlementLines is dropped before Settlements, so any reference from lines to
            // settlements is removed first.
            migrationBuilder.DropTable(
                name: "SettlementLines");

            migrationBuilder.DropTable(
                name: "Settlements");
        }
    }
}
