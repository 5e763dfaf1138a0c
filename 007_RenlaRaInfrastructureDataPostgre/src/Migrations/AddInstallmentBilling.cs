/*
 * Adds installment-billing columns to the recurring and issued invoice line item tables and
 * indexes the run id on issued items, while Down drops the index and then every added column,
 * discarding their data. Every new column except InstallmentWarningDismissed is nullable, so
 * existing rows get NULL and need no backfill.
 */
#nullable disable
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using RenlaRa.Infrastructure.Data;

#nullable enable

namespace RenlaRa.Infrastructure.Data.PostgreSql.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(RenlaRaDbContext))]
    [Migration("20261021154342_AddInstallmentBilling")]
    public partial class AddInstallmentBilling : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.AddColumn<bool>(
                name: "InstallmentAppendCounter",
                table: "RecurringInvoiceLineItems",
                type: "boolean",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "InstallmentCount",
                table: "RecurringInvoiceLineItems",
                type: "integer",
                nullable: true);

            migrationBuilder.AddColumn<Guid>(
                name: "InstallmentRunId",
                table: "RecurringInvoiceLineItems",
                type: "uuid",
                nullable: true);

            // numeric(18,2) keeps up to 16 digits before the point and 2 after, and PostgreSQL
            // rounds any extra fraction digits, so 12.345 is stored as 12.35.
            migrationBuilder.AddColumn<decimal>(
                name: "InstallmentTotal",
                table: "RecurringInvoiceLineItems",
                type: "numeric(18,2)",
                precision: 18,
                scale: 2,
                nullable: true);

            // This is the one non-nullable column added, and the false default lets existing rows
            // satisfy NOT NULL when the column is created.
            migrationBuilder.AddColumn<bool>(
                name: "InstallmentWarningDismissed",
                table: "RecurringInvoiceLineItems",
                type: "boolean",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<int>(
                name: "InstallmentNumber",
                table: "InvoiceLineItems",
                type: "integer",
                nullable: true);

            // This column has the same name and uuid type as the one on RecurringInvoiceLineItems,
            // and it is the only added column that gets an index.
            migrationBuilder.AddColumn<Guid>(
                name: "InstallmentRunId",
                table: "InvoiceLineItems",
                type: "uuid",
                nullable: true);

            // The index is non-unique, so many invoice line items may share one run id, and it
            // serves lookups that filter on that id.
            migrationBuilder.CreateIndex(
                name: "IX_InvoiceLineItems_InstallmentRunId",
                table: "InvoiceLineItems",
                column: "InstallmentRunId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The index goes before the column drops, reversing Up, where it was created after its
            // column.
            migrationBuilder.DropIndex(
                name: "IX_InvoiceLineItems_InstallmentRunId",
                table: "InvoiceLineItems");

            // Running Up again recreates these columns without their old values: NULL, or false
            // for InstallmentWarningDismissed.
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
