/*
 * EF Core migration that adds a three-column index on the Transactions table when applied and
 * drops it again when rolled back.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace RenlaRa.Infrastructure.Data.Sqlite.Migrations;

/// <summary>
/// Adds a composite index on Transactions (AccountId, Status, CategoryId).
/// </summary>
[DbContext(typeof(RenlaRa.Infrastructure.Data.RenlaRaDbContext))]
[Migration("20260225015504_AddUncategorizedCoveringIndex")]
public partial class AddUncategorizedCoveringIndex : Migration
{
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // Column order matters: the index helps filters that start with AccountId, then add Status
        // and CategoryId, but not queries lacking AccountId.
        migrationBuilder.CreateIndex(
            name: "IX_Transactions_AccountId_Status_CategoryId",
            table: "Transactions",
            columns: new[] { "AccountId", "Status", "CategoryId" });
    }

    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // The index is dropped by name, so this name must match the one created in Up.
        migrationBuilder.DropIndex(
            name: "IX_Transactions_AccountId_Status_CategoryId",
            table: "Transactions");
    }
}
