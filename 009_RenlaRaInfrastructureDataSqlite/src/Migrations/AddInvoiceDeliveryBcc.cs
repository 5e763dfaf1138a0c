/*
 * Adds a nullable BccEmail text column, capped at 1000 characters, to both the
 * ScheduledInvoiceSends and RecurringInvoices tables. Entity Framework Core runs Up when applying
 * the migration and Down when reverting it, which removes both columns again.
 */
#pragma warning disable CA1861
namespace RenlaRa.Infrastructure.Data.Sqlite.Migrations
{
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Migrations;

    [DbContext(typeof(RenlaRaDbContext))]
    [Migration("20260827023831_AddInvoiceDeliveryBcc")]
    public partial class AddInvoiceDeliveryBcc : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is nullable, so existing rows simply get NULL and need no default value.
            migrationBuilder.AddColumn<string>(
                name: "BccEmail",
                table: "ScheduledInvoiceSends",
                type: "TEXT",
                maxLength: 1000,
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "BccEmail",
                table: "RecurringInvoices",
                type: "TEXT",
                maxLength: 1000,
                nullable: true);
        }

        /// <summary>
        /// Dropping the columns discards any BCC addresses already stored in them.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "BccEmail",
                table: "ScheduledInvoiceSends");

            migrationBuilder.DropColumn(
                name: "BccEmail",
                table: "RecurringInvoices");
        }
    }
}
#pragma warning restore CA1861
