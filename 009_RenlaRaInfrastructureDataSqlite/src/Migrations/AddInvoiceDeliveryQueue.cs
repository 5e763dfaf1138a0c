/*
 * Reshapes the recurring invoice schema for EF Core on SQLite. Up replaces the boolean AutoSend
 * flag on RecurringInvoices with integer SendMode and SendOffsetDays columns, carrying existing
 * flags across, and creates the ScheduledInvoiceSends table with its indexes. Down drops that
 * table and rebuilds AutoSend from SendMode before removing the new columns. In both methods the
 * new column is added first, the data is copied with raw SQL, and only then is the old column
 * dropped, so no flag is lost in between.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace RenlaRa.Infrastructure.Data.Sqlite.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(RenlaRaDbContext))]
    [Migration("20260826010114_AddInvoiceDeliveryQueue")]
    public partial class AddInvoiceDeliveryQueue : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Existing rows get 0 here; the UPDATE below then raises the rows that had AutoSend
            // set.
            migrationBuilder.AddColumn<int>(
                name: "SendMode",
                table: "RecurringInvoices",
                type: "INTEGER",
                nullable: false,
                defaultValue: 0);

            // Every existing row starts with an offset of 0 days; nothing from the old schema is
            // copied into it.
            migrationBuilder.AddColumn<int>(
                name: "SendOffsetDays",
                table: "RecurringInvoices",
                type: "INTEGER",
                nullable: false,
                defaultValue: 0);

            // Must run after SendMode exists and before AutoSend is dropped. Example: a row with
            // AutoSend = 1 ends with SendMode = 1, and a row with AutoSend = 0 keeps SendMode = 0.
            migrationBuilder.Sql(
                "UPDATE RecurringInvoices SET SendMode = 1 WHERE AutoSend = 1;");

            migrationBuilder.DropColumn(
                name: "AutoSend",
                table: "RecurringInvoices");

            // Guid, DateOnly and DateTime values are stored as TEXT, because SQLite has no native
            // column types for them.
            migrationBuilder.CreateTable(
                name: "ScheduledInvoiceSends",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    RecurringInvoiceId = table.Column<Guid>(type: "TEXT", nullable: false),
                    InvoiceId = table.Column<Guid>(type: "TEXT", nullable: false),
                    RecipientsSnapshot = table.Column<string>(type: "TEXT", maxLength: 320, nullable: false),
                    DueDate = table.Column<DateOnly>(type: "TEXT", nullable: false),
                    Status = table.Column<int>(type: "INTEGER", nullable: false, defaultValue: 0),
                    GenerationAttempts = table.Column<int>(type: "INTEGER", nullable: false, defaultValue: 0),
                    SnapshotTakenAtUtc = table.Column<DateTime>(type: "TEXT", nullable: true),
                    CustomMessageSnapshot = table.Column<string>(type: "TEXT", maxLength: 1000, nullable: true),
                    ReadyAtUtc = table.Column<DateTime>(type: "TEXT", nullable: true),
                    CreatedAtUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    UpdatedAtUtc = table.Column<DateTime>(type: "TEXT", nullable: false),
                    SendAttempts = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ScheduledInvoiceSends", x => x.Id);
                });

            migrationBuilder.CreateIndex(
                name: "IX_ScheduledInvoiceSends_InvoiceId",
                table: "ScheduledInvoiceSends",
                column: "InvoiceId");

            migrationBuilder.CreateIndex(
                name: "IX_ScheduledInvoiceSends_RecurringInvoiceId",
                table: "ScheduledInvoiceSends",
                column: "RecurringInvoiceId");

            // Column order matters: the index serves lookups that match Status and then filter or
            // sort on DueDate, but not lookups on DueDate alone.
            migrationBuilder.CreateIndex(
                name: "IX_ScheduledInvoiceSends_Status_DueDate",
                table: "ScheduledInvoiceSends",
                columns: new[] { "Status", "DueDate" });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Every queued send row is lost when the table is dropped.
            migrationBuilder.DropTable(
                name: "ScheduledInvoiceSends");

            migrationBuilder.AddColumn<bool>(
                name: "AutoSend",
                table: "RecurringInvoices",
                type: "INTEGER",
                nullable: false,
                defaultValue: false);

            // Any nonzero SendMode becomes AutoSend = 1, so a SendMode of 2 comes back as 1 if Up
            // runs again.
            migrationBuilder.Sql(
                "UPDATE RecurringInvoices SET AutoSend = 1 WHERE SendMode <> 0;");

            migrationBuilder.DropColumn(
                name: "SendMode",
                table: "RecurringInvoices");

            // Offsets are discarded because the old schema has no column to hold them.
            migrationBuilder.DropColumn(
                name: "SendOffsetDays",
                table: "RecurringInvoices");
        }
    }
}
