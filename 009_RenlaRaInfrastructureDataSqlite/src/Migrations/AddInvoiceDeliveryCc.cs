/*
 * Adds a nullable CcEmail text column, capped at 1000 characters, to both the
 * ScheduledInvoiceSends and RecurringInvoices tables, and reverting the migration drops both
 * columns again.
 */
#nullable disable
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
namespace RenlaRa.Infrastructure.Data.Sqlite.Migrations;
/// <summary>AddInvoiceDeliveryCc.</summary>
[DbContext(typeof(RenlaRaDbContext))]
[Migration("20260827003718_AddInvoiceDeliveryCc")]
public partial class AddInvoiceDeliveryCc : Migration
{
    /// <inheritdoc />
    protected override void Up(MigrationBuilder migrationBuilder)
    {
        // Being nullable lets rows already in either table stay valid without a value.
        migrationBuilder.AddColumn<string>(name: "CcEmail", table: "ScheduledInvoiceSends", type: "TEXT", maxLength: 1000, nullable: true);
        migrationBuilder.AddColumn<string>(name: "CcEmail", table: "RecurringInvoices", type: "TEXT", maxLength: 1000, nullable: true);
    }
    /// <inheritdoc />
    protected override void Down(MigrationBuilder migrationBuilder)
    {
        // Dropping the columns discards any CC addresses stored in them.
        migrationBuilder.DropColumn(name: "CcEmail", table: "ScheduledInvoiceSends");
        migrationBuilder.DropColumn(name: "CcEmail", table: "RecurringInvoices");
    }
}
