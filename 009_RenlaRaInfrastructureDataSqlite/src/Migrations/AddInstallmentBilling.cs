/*
 * Adds installment-billing columns to two line-item tables in the SQLite schema, and Down removes
 * them again. Up gives recurring invoice line items a nullable count, total, run id and counter
 * flag, plus a non-null dismissal flag. It gives invoice line items a nullable number and run id,
 * with an index on that run id. Down drops the index first, then the columns. Every added column
 * except the dismissal flag is nullable, so existing rows need no value for them.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using RenlaRa.Infrastructure.Data;

#nullable disable

namespace RenlaRa.Infrastructure.Data.Sqlite.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(RenlaRaDbContext))]
    [Migration("20261021154317_AddInstallmentBilling")]
    public partial class AddInstallmentBilling : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Booleans map to SQLite INTEGER; because this column is nullable, existing rows hold
            // NULL rather than a stored false.
            migrationBuilder.AddColumn<bool>(
                name: "InstallmentAppendCounter",
                table: "RecurringInvoiceLineItems",
                type: "INTEGER",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "InstallmentCount",
                table: "RecurringInvoiceLineItems",
                type: "INTEGER",
                nullable: true);

            migrationBuilder.AddColumn<Guid>(
                name: "InstallmentRunId",
                table: "RecurringInvoiceLineItems",
                type: "TEXT",
                nullable: true);

            // The decimal is stored as TEXT; precision 18 and scale 2 are recorded for the
            // provider, but SQLite column types do not enforce them.
            migrationBuilder.AddColumn<decimal>(
                name: "InstallmentTotal",
                table: "RecurringInvoiceLineItems",
                type: "TEXT",
                precision: 18,
                scale: 2,
                nullable: true);

            // This column is non-null, so the false default is written into every existing row
            // when it is added.
            migrationBuilder.AddColumn<bool>(
                name: "InstallmentWarningDismissed",
                table: "RecurringInvoiceLineItems",
                type: "INTEGER",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<int>(
                name: "InstallmentNumber",
                table: "InvoiceLineItems",
                type: "INTEGER",
                nullable: true);

            migrationBuilder.AddColumn<Guid>(
                name: "InstallmentRunId",
                table: "InvoiceLineItems",
                type: "TEXT",
                nullable: true);

            // Only the invoice line items' InstallmentRunId is indexed; the recurring table's run
            // id column gets no index.
            migrationBuilder.CreateIndex(
                name: "IX_InvoiceLineItems_InstallmentRunId",
                table: "InvoiceLineItems",
                column: "InstallmentRunId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The index is dropped before its column, so nothing still references InstallmentRunId
            // when that column is removed.
            migrationBuilder.DropIndex(
                name: "IX_InvoiceLineItems_InstallmentRunId",
                table: "InvoiceLineItems");

            migrationBuilder.DropColumn(
                name: "InstallmentAppendCounter",
                table: "RecurringInvoiceLineItems");

            migrationBuilder.DropColumn(
                name: "InstallmentCount",
                table: "RecurringInvoiceLineItems");

            migrationBuilder.DropColumn(
                name: "InstallmentRunId",
                table: "RecurringInvoiceLineItems");

            migrationBuilder.DropColumn(
                name: "InstallmentTotal",
                table: "RecurringInvoiceLineItems");

            migrationBuilder.DropColumn(
                name: "InstallmentWarningDismissed",
                table: "RecurringInvoiceLineItems");

            migrationBuilder.DropColumn(
                name: "InstallmentNumber",
                table: "InvoiceLineItems");

            migrationBuilder.DropColumn(
                name: "InstallmentRunId",
                table: "InvoiceLineItems");
        }
    }
}
